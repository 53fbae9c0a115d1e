/*
 * Edits the default key settings and two ordered lists of behaviour ids in Settings.Instance, one
 * list for decryption and one for encryption. The constructor maps each stored id to a display
 * name through behaviourNames. The Up and Down buttons reorder a list through MoveSelected. OK
 * maps the names back to ids with GetBehaviourIds and writes every field back to
 * Settings.Instance. Cancel writes nothing, and the dirty flag records edits for IsDirty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TaskBAR.Forms
{
	/// <summary>
	/// Dialog for the default key and the order in which the key behaviours are tried.
	/// </summary>
	public class frmEncryptionSettings : Form
	{
		/// <summary>
		/// Names of the behaviours, by their id (Behaviours' constants) less one.
		/// </summary>
		private static readonly string[] behaviourNames = {
			"Load default key", "Prompt for password", "Open key file", "Show error", "Plaintext", "Use current key" };

		/// <summary>
		/// The change handlers and MoveSelected set this flag, and the end of the constructor
		/// clears it. Neither OK nor Cancel resets it.
		/// </summary>
		private bool dirty;

		private System.Windows.Forms.GroupBox grpKey;
		private System.Windows.Forms.Label lblKeyFile;
		private System.Windows.Forms.TextBox txtKeyFile;
		private System.Windows.Forms.Button cmdKeyFile;
		private System.Windows.Forms.CheckBox chkKeyUseMediaName;
		private System.Windows.Forms.TextBox txtKeyMediaName;
		private System.Windows.Forms.CheckBox chkKeyPromptIfMissing;
		private System.Windows.Forms.GroupBox grpDec;
		private System.Windows.Forms.ListBox lstDec;
		private System.Windows.Forms.Button cmdDecUp;
		private System.Windows.Forms.Button cmdDecDown;
		private System.Windows.Forms.GroupBox grpEnc;
		private System.Windows.Forms.ListBox lstEnc;
		private System.Windows.Forms.Button cmdEncUp;
		private System.Windows.Forms.Button cmdEncDown;
		private System.Windows.Forms.Button cmdOk;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.ComponentModel.Container components = null;

		public frmEncryptionSettings()
		{
			InitializeComponent( );
			this.txtKeyFile.Text = Settings.Instance.DefaultKeyFile;
			this.chkKeyUseMediaName.Checked = Settings.Instance.KeyUseMediaName;
			this.txtKeyMediaName.Text = Settings.Instance.KeyMediaName;
			// The box starts unchecked, so loading false raises no CheckedChanged event. Enabled
			// is therefore set here directly, which keeps the text box disabled while the box is
			// unticked.
			this.txtKeyMediaName.Enabled = this.chkKeyUseMediaName.Checked;
			this.chkKeyPromptIfMissing.Checked = Settings.Instance.KeyPromptIfMissing;
			// Ids are 1-based: id 1 shows behaviourNames[0], "Load default key". An id of 0 or
			// above 6 would throw IndexOutOfRangeException.
			foreach(int id in Settings.Instance.BehaviourDec)
				this.lstDec.Items.Add(behaviourNames[id - 1]);
			foreach(int id in Settings.Instance.BehaviourEnc)
				this.lstEnc.Items.Add(behaviourNames[id - 1]);
			// Filling the controls above raises their change events, so dirty is reset here.
			dirty = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.grpKey = new System.Windows.Forms.GroupBox();
			this.lblKeyFile = new System.Windows.Forms.Label();
			this.txtKeyFile = new System.Windows.Forms.TextBox();
			this.cmdKeyFile = new System.Windows.Forms.Button();
			this.chkKeyUseMediaName = new System.Windows.Forms.CheckBox();
			this.txtKeyMediaName = new System.Windows.Forms.TextBox();
			this.chkKeyPromptIfMissing = new System.Windows.Forms.CheckBox();
			this.grpDec = new System.Windows.Forms.GroupBox();
			this.lstDec = new System.Windows.Forms.ListBox();
			this.cmdDecUp = new System.Windows.Forms.Button();
			this.cmdDecDown = new System.Windows.Forms.Button();
			this.grpEnc = new System.Windows.Forms.GroupBox();
			this.lstEnc = new System.Windows.Forms.ListBox();
			this.cmdEncUp = new System.Windows.Forms.Button();
			this.cmdEncDown = new System.Windows.Forms.Button();
			this.cmdOk = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.grpKey.SuspendLayout();
			this.grpDec.SuspendLayout();
			this.grpEnc.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpKey
			// 
			this.grpKey.Controls.Add(this.chkKeyPromptIfMissing);
			this.grpKey.Controls.Add(this.txtKeyMediaName);
			this.grpKey.Controls.Add(this.chkKeyUseMediaName);
			this.grpKey.Controls.Add(this.cmdKeyFile);
			this.grpKey.Controls.Add(this.txtKeyFile);
			this.grpKey.Controls.Add(this.lblKeyFile);
			this.grpKey.Location = new System.Drawing.Point(8, 8);
			this.grpKey.Name = "grpKey";
			this.grpKey.Size = new System.Drawing.Size(384, 104);
			this.grpKey.TabIndex = 0;
			this.grpKey.TabStop = false;
			this.grpKey.Text = "Default key:";
			// 
			// lblKeyFile
			// 
			this.lblKeyFile.Location = new System.Drawing.Point(8, 24);
			this.lblKeyFile.Name = "lblKeyFile";
			this.lblKeyFile.Size = new System.Drawing.Size(56, 16);
			this.lblKeyFile.TabIndex = 0;
			this.lblKeyFile.Text = "Key file:";
			// 
			// txtKeyFile
			// 
			this.txtKeyFile.Location = new System.Drawing.Point(64, 22);
			this.txtKeyFile.Name = "txtKeyFile";
			this.txtKeyFile.Size = new System.Drawing.Size(280, 20);
			this.txtKeyFile.TabIndex = 1;
			this.txtKeyFile.TextChanged += new System.EventHandler(this.Changed);
			// 
			// cmdKeyFile
			// 
			this.cmdKeyFile.Location = new System.Drawing.Point(352, 22);
			this.cmdKeyFile.Name = "cmdKeyFile";
			this.cmdKeyFile.Size = new System.Drawing.Size(24, 20);
			this.cmdKeyFile.TabIndex = 2;
			this.cmdKeyFile.Text = "...";
			this.cmdKeyFile.Click += new System.EventHandler(this.cmdKeyFile_Click);
			// 
			// chkKeyUseMediaName
			// 
			this.chkKeyUseMediaName.Location = new System.Drawing.Point(8, 52);
			this.chkKeyUseMediaName.Name = "chkKeyUseMediaName";
			this.chkKeyUseMediaName.Size = new System.Drawing.Size(200, 16);
			this.chkKeyUseMediaName.TabIndex = 3;
			this.chkKeyUseMediaName.Text = "Recognize key drive by name:";
			this.chkKeyUseMediaName.CheckedChanged += new System.EventHandler(this.chkKeyUseMediaName_CheckedChanged);
			// 
			// txtKeyMediaName
			// 
			this.txtKeyMediaName.Location = new System.Drawing.Point(208, 50);
			this.txtKeyMediaName.Name = "txtKeyMediaName";
			this.txtKeyMediaName.Size = new System.Drawing.Size(168, 20);
			this.txtKeyMediaName.TabIndex = 4;
			this.txtKeyMediaName.TextChanged += new System.EventHandler(this.Changed);
			// 
			// chkKeyPromptIfMissing
			// 
			this.chkKeyPromptIfMissing.Location = new System.Drawing.Point(8, 78);
			this.chkKeyPromptIfMissing.Name = "chkKeyPromptIfMissing";
			this.chkKeyPromptIfMissing.Size = new System.Drawing.Size(368, 16);
			this.chkKeyPromptIfMissing.TabIndex = 5;
			this.chkKeyPromptIfMissing.Text = "Ask again if the drive is missing";
			this.chkKeyPromptIfMissing.CheckedChanged += new System.EventHandler(this.Changed);
			// 
			// grpDec
			// 
			this.grpDec.Controls.Add(this.cmdDecDown);
			this.grpDec.Controls.Add(this.cmdDecUp);
			this.grpDec.Controls.Add(this.lstDec);
			this.grpDec.Location = new System.Drawing.Point(8, 120);
			this.grpDec.Name = "grpDec";
			this.grpDec.Size = new System.Drawing.Size(384, 120);
			this.grpDec.TabIndex = 1;
			this.grpDec.TabStop = false;
			this.grpDec.Text = "Decryption: when an archive is read, try in this order:";
			// 
			// lstDec
			// 
			this.lstDec.Location = new System.Drawing.Point(8, 20);
			this.lstDec.Name = "lstDec";
			this.lstDec.Size = new System.Drawing.Size(272, 95);
			this.lstDec.TabIndex = 0;
			// 
			// cmdDecUp
			// 
			this.cmdDecUp.Location = new System.Drawing.Point(288, 20);
			this.cmdDecUp.Name = "cmdDecUp";
			this.cmdDecUp.Size = new System.Drawing.Size(88, 24);
			this.cmdDecUp.TabIndex = 1;
			this.cmdDecUp.Text = "Up";
			this.cmdDecUp.Click += new System.EventHandler(this.cmdDecUp_Click);
			// 
			// cmdDecDown
			// 
			this.cmdDecDown.Location = new System.Drawing.Point(288, 52);
			this.cmdDecDown.Name = "cmdDecDown";
			this.cmdDecDown.Size = new System.Drawing.Size(88, 24);
			this.cmdDecDown.TabIndex = 2;
			this.cmdDecDown.Text = "Down";
			this.cmdDecDown.Click += new System.EventHandler(this.cmdDecDown_Click);
			// 
			// grpEnc
			// 
			this.grpEnc.Controls.Add(this.cmdEncDown);
			this.grpEnc.Controls.Add(this.cmdEncUp);
			this.grpEnc.Controls.Add(this.lstEnc);
			this.grpEnc.Location = new System.Drawing.Point(8, 248);
			this.grpEnc.Name = "grpEnc";
			this.grpEnc.Size = new System.Drawing.Size(384, 120);
			this.grpEnc.TabIndex = 2;
			this.grpEnc.TabStop = false;
			this.grpEnc.Text = "Encryption: when a backup is written, try in this order:";
			// 
			// lstEnc
			// 
			this.lstEnc.Location = new System.Drawing.Point(8, 20);
			this.lstEnc.Name = "lstEnc";
			this.lstEnc.Size = new System.Drawing.Size(272, 95);
			this.lstEnc.TabIndex = 0;
			// 
			// cmdEncUp
			// 
			this.cmdEncUp.Location = new System.Drawing.Point(288, 20);
			this.cmdEncUp.Name = "cmdEncUp";
			this.cmdEncUp.Size = new System.Drawing.Size(88, 24);
			this.cmdEncUp.TabIndex = 1;
			this.cmdEncUp.Text = "Up";
			this.cmdEncUp.Click += new System.EventHandler(this.cmdEncUp_Click);
			// 
			// cmdEncDown
			// 
			this.cmdEncDown.Location = new System.Drawing.Point(288, 52);
			this.cmdEncDown.Name = "cmdEncDown";
			this.cmdEncDown.Size = new System.Drawing.Size(88, 24);
			this.cmdEncDown.TabIndex = 2;
			this.cmdEncDown.Text = "Down";
			this.cmdEncDown.Click += new System.EventHandler(this.cmdEncDown_Click);
			// 
			// cmdOk
			// 
			this.cmdOk.Location = new System.Drawing.Point(224, 376);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(80, 24);
			this.cmdOk.TabIndex = 3;
			this.cmdOk.Text = "Ok";
			this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(312, 376);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(80, 24);
			this.cmdCancel.TabIndex = 4;
			this.cmdCancel.Text = "Cancel";
			// 
			// openFileDialog
			// 
			this.openFileDialog.DefaultExt = "key";
			this.openFileDialog.Filter = "Key files (*.key)|*.key|All files (*.*)|*.*";
			this.openFileDialog.Title = "Default key file";
			// 
			// frmEncryptionSettings
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(400, 408);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.grpEnc);
			this.Controls.Add(this.grpDec);
			this.Controls.Add(this.grpKey);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmEncryptionSettings";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Encryption settings";
			this.grpKey.ResumeLayout(false);
			this.grpKey.PerformLayout();
			this.grpDec.ResumeLayout(false);
			this.grpEnc.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Moves the selected behaviour one place up (-1) or down (1) in its list.
		/// </summary>
		private void MoveSelected(ListBox list, int step)
		{
			int idx = list.SelectedIndex;
			// Nothing happens when no item is selected or the move would pass either end. For
			// example, index 0 with step -1 gives -1, and the last item with step 1 gives Count.
			if(idx == -1 || idx + step < 0 || idx + step >= list.Items.Count)
				return;
			object item = list.Items[idx];
			// Removing the item and inserting it at idx + step swaps it with its neighbour. With
			// A,B,C and B selected (idx 1), step -1 gives B,A,C.
			list.Items.RemoveAt(idx);
			list.Items.Insert(idx + step, item);
			// The moved item is selected again, so repeated clicks keep moving the same item.
			list.SelectedIndex = idx + step;
			dirty = true;
		}

		/// <summary>
		/// Turns displayed names back into 1-based ids by their position in behaviourNames, keeping
		/// the list order. For example, "Open key file" at index 2 becomes 3. Every item was added
		/// from behaviourNames, so IndexOf finds each one.
		/// </summary>
		private int[] GetBehaviourIds(ListBox list)
		{
			int[] ids = new int[list.Items.Count];
			for(int i = 0; i < ids.Length; i++)
				ids[i] = Array.IndexOf(behaviourNames, list.Items[i]) + 1;
			return ids;
		}

		private void cmdDecUp_Click(object sender, System.EventArgs e)
		{
			MoveSelected(lstDec, -1);
		}

		private void cmdDecDown_Click(object sender, System.EventArgs e)
		{
			MoveSelected(lstDec, 1);
		}

		private void cmdEncUp_Click(object sender, System.EventArgs e)
		{
			MoveSelected(lstEnc, -1);
		}

		private void cmdEncDown_Click(object sender, System.EventArgs e)
		{
			MoveSelected(lstEnc, 1);
		}

		private void cmdKeyFile_Click(object sender, System.EventArgs e)
		{
			// The file dialog starts at the current text. Only an OK choice replaces it, and that
			// change marks the form dirty through the TextChanged handler.
			openFileDialog.FileName = txtKeyFile.Text;
			if(openFileDialog.ShowDialog(this) == DialogResult.OK)
				txtKeyFile.Text = openFileDialog.FileName;
		}

		private void chkKeyUseMediaName_CheckedChanged(object sender, System.EventArgs e)
		{
			txtKeyMediaName.Enabled = chkKeyUseMediaName.Checked;
			dirty = true;
		}

		/// <summary>
		/// A shared handler for the key file text, the media name text and the prompt checkbox.
		/// </summary>
		private void Changed(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		/// <summary>
		/// Every field is written back, whether or not anything was edited. cmdOk has no designer
		/// DialogResult, so setting DialogResult here is what closes the modal dialog.
		/// </summary>
		private void cmdOk_Click(object sender, System.EventArgs e)
		{
			Settings.Instance.DefaultKeyFile = txtKeyFile.Text;
			Settings.Instance.KeyUseMediaName = chkKeyUseMediaName.Checked;
			Settings.Instance.KeyMediaName = txtKeyMediaName.Text;
			Settings.Instance.KeyPromptIfMissing = chkKeyPromptIfMissing.Checked;
			Settings.Instance.BehaviourDec = GetBehaviourIds(lstDec);
			Settings.Instance.BehaviourEnc = GetBehaviourIds(lstEnc);
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Returns true if the components have been edited by the user.
		/// </summary>
		public bool IsDirty
		{
			get { return dirty; }
		}
	}
}
