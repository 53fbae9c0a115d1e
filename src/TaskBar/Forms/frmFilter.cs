/*
 * Filter settings dialog that copies Settings.Instance into its controls when built and writes
 * them back only when Ok is pressed. Cancel closes through its DialogResult without saving. Each
 * change handler sets a dirty flag that callers can read through IsDirty. The General filters tab
 * holds the excluded extensions, the size limit and the attribute options, and the Excluded files
 * tab holds a list of file paths.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TaskBAR.Forms
{
	/// <summary>
	/// Summary description for frmFilter.
	/// </summary>
	public class frmFilter : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cmdOk;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.GroupBox grpAttributes;
		private System.Windows.Forms.CheckBox chkHidden;
		private System.Windows.Forms.CheckBox chkSystem;
		private System.Windows.Forms.TabControl tabFilter;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.GroupBox grpSize;
		private System.Windows.Forms.TextBox txtSize;
		private System.Windows.Forms.CheckBox chkSize;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.GroupBox grpExtensions;
		private System.Windows.Forms.TextBox txtExt;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button cmdRemove;
		private System.Windows.Forms.Button cmdAdd;
		private System.Windows.Forms.ListBox lstExcluded;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		/// <summary>
		/// Set by every change handler and by add or remove in the list. Read through IsDirty.
		/// </summary>
		private bool dirty = false;

	 	private System.ComponentModel.Container components = null;

		public bool IsDirty
		{
			get { return dirty; }
 		}

		public frmFilter()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The stored list is separated by semicolons with no spaces. A space is added after
			// each one for display, so "tmp;bak;" shows as "tmp; bak; ". cmdOk_Click strips the
			// spaces again.
			txtExt.Text = Settings.Instance.ExcludedExtensions.Replace(";", "; ");
			chkSize.Checked = Settings.Instance.FilterSize;
			txtSize.Text = Settings.Instance.MaxAllowedSize.ToString();
			// The size box can only be edited while the size filter is checked.
			// chkSize_CheckedChanged keeps the two in step.
			txtSize.Enabled = chkSize.Checked;
			chkHidden.Checked = Settings.Instance.HiddenFiles;
			chkSystem.Checked = Settings.Instance.SystemFiles;

			foreach(string file in Settings.Instance.ExcludedFiles)
			{
				lstExcluded.Items.Add(file);
			}

			cmdRemove.Enabled = lstExcluded.SelectedIndex >= 0;
			// Assigning Text and Checked above raises the change handlers, which set dirty. It is
			// cleared here so that a freshly opened dialog counts as unchanged.
			dirty = false;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.cmdOk = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.grpAttributes = new System.Windows.Forms.GroupBox();
            this.chkSystem = new System.Windows.Forms.CheckBox();
            this.chkHidden = new System.Windows.Forms.CheckBox();
            this.tabFilter = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.grpSize = new System.Windows.Forms.GroupBox();
            this.txtSize = new System.Windows.Forms.TextBox();
            this.chkSize = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.grpExtensions = new System.Windows.Forms.GroupBox();
            this.txtExt = new System.Windows.Forms.TextBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.cmdRemove = new System.Windows.Forms.Button();
            this.cmdAdd = new System.Windows.Forms.Button();
            this.lstExcluded = new System.Windows.Forms.ListBox();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.grpAttributes.SuspendLayout();
            this.tabFilter.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.grpSize.SuspendLayout();
            this.grpExtensions.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdOk
            // 
            this.cmdOk.Location = new System.Drawing.Point(164, 320);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new System.Drawing.Size(88, 24);
            this.cmdOk.TabIndex = 0;
            this.cmdOk.Text = "Ok";
            this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Location = new System.Drawing.Point(258, 320);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(88, 24);
            this.cmdCancel.TabIndex = 1;
            this.cmdCancel.Text = "Cancel";
            // 
            // grpAttributes
            // 
            this.grpAttributes.Controls.Add(this.chkSystem);
            this.grpAttributes.Controls.Add(this.chkHidden);
            this.grpAttributes.Location = new System.Drawing.Point(6, 186);
            this.grpAttributes.Name = "grpAttributes";
            this.grpAttributes.Size = new System.Drawing.Size(316, 80);
            this.grpAttributes.TabIndex = 4;
            this.grpAttributes.TabStop = false;
            this.grpAttributes.Text = "File attributes:";
            // 
            // chkSystem
            // 
            this.chkSystem.Location = new System.Drawing.Point(16, 48);
            this.chkSystem.Name = "chkSystem";
            this.chkSystem.Size = new System.Drawing.Size(192, 16);
            this.chkSystem.TabIndex = 1;
            this.chkSystem.Text = "Backup system files";
            this.chkSystem.CheckedChanged += new System.EventHandler(this.chkSystem_CheckedChanged);
            // 
            // chkHidden
            // 
            this.chkHidden.Location = new System.Drawing.Point(16, 24);
            this.chkHidden.Name = "chkHidden";
            this.chkHidden.Size = new System.Drawing.Size(192, 16);
            this.chkHidden.TabIndex = 0;
            this.chkHidden.Text = "Backup hidden files";
            this.chkHidden.CheckedChanged += new System.EventHandler(this.chkHidden_CheckedChanged);
            // 
            // tabFilter
            // 
            this.tabFilter.Controls.Add(this.tabPage1);
            this.tabFilter.Controls.Add(this.tabPage2);
            this.tabFilter.Location = new System.Drawing.Point(12, 12);
            this.tabFilter.Name = "tabFilter";
            this.tabFilter.SelectedIndex = 0;
            this.tabFilter.Size = new System.Drawing.Size(336, 306);
            this.tabFilter.TabIndex = 5;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.grpSize);
            this.tabPage1.Controls.Add(this.grpAttributes);
            this.tabPage1.Controls.Add(this.grpExtensions);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(328, 280);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General filters";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // grpSize
            // 
            this.grpSize.Controls.Add(this.txtSize);
            this.grpSize.Controls.Add(this.chkSize);
            this.grpSize.Controls.Add(this.label2);
            this.grpSize.Location = new System.Drawing.Point(6, 124);
            this.grpSize.Name = "grpSize";
            this.grpSize.Size = new System.Drawing.Size(316, 56);
            this.grpSize.TabIndex = 4;
            this.grpSize.TabStop = false;
            this.grpSize.Text = "File size:";
            // 
            // txtSize
            // 
            this.txtSize.Location = new System.Drawing.Point(152, 22);
            this.txtSize.MaxLength = 5;
            this.txtSize.Name = "txtSize";
            this.txtSize.Size = new System.Drawing.Size(48, 20);
            this.txtSize.TabIndex = 1;
            this.txtSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtSize.TextChanged += new System.EventHandler(this.txtSize_TextChanged);
            this.txtSize.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtSize_KeyPress);
            // 
            // chkSize
            // 
            this.chkSize.Location = new System.Drawing.Point(16, 24);
            this.chkSize.Name = "chkSize";
            this.chkSize.Size = new System.Drawing.Size(144, 16);
            this.chkSize.TabIndex = 3;
            this.chkSize.Text = "Exclude files larger than";
            this.chkSize.CheckedChanged += new System.EventHandler(this.chkSize_CheckedChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(206, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(24, 16);
            this.label2.TabIndex = 2;
            this.label2.Text = "MB";
            // 
            // grpExtensions
            // 
            this.grpExtensions.Controls.Add(this.txtExt);
            this.grpExtensions.Location = new System.Drawing.Point(6, 14);
            this.grpExtensions.Name = "grpExtensions";
            this.grpExtensions.Size = new System.Drawing.Size(316, 104);
            this.grpExtensions.TabIndex = 3;
            this.grpExtensions.TabStop = false;
            this.grpExtensions.Text = "Extensions to exclude:";
            // 
            // txtExt
            // 
            this.txtExt.Location = new System.Drawing.Point(16, 24);
            this.txtExt.Multiline = true;
            this.txtExt.Name = "txtExt";
            this.txtExt.Size = new System.Drawing.Size(280, 64);
            this.txtExt.TabIndex = 0;
            this.txtExt.TextChanged += new System.EventHandler(this.txtExt_TextChanged);
            this.txtExt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtExt_KeyPress);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.cmdRemove);
            this.tabPage2.Controls.Add(this.cmdAdd);
            this.tabPage2.Controls.Add(this.lstExcluded);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(328, 280);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Excluded files";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // cmdRemove
            // 
            this.cmdRemove.Location = new System.Drawing.Point(87, 251);
            this.cmdRemove.Name = "cmdRemove";
            this.cmdRemove.Size = new System.Drawing.Size(75, 23);
            this.cmdRemove.TabIndex = 2;
            this.cmdRemove.Text = "remove";
            this.cmdRemove.UseVisualStyleBackColor = true;
            this.cmdRemove.Click += new System.EventHandler(this.cmdRemove_Click);
            // 
            // cmdAdd
            // 
            this.cmdAdd.Location = new System.Drawing.Point(6, 251);
            this.cmdAdd.Name = "cmdAdd";
            this.cmdAdd.Size = new System.Drawing.Size(75, 23);
            this.cmdAdd.TabIndex = 1;
            this.cmdAdd.Text = "add...";
            this.cmdAdd.UseVisualStyleBackColor = true;
            this.cmdAdd.Click += new System.EventHandler(this.cmdAdd_Click);
            // 
            // lstExcluded
            // 
            this.lstExcluded.FormattingEnabled = true;
            this.lstExcluded.Location = new System.Drawing.Point(6, 8);
            this.lstExcluded.Name = "lstExcluded";
            this.lstExcluded.Size = new System.Drawing.Size(316, 238);
            this.lstExcluded.TabIndex = 0;
            this.lstExcluded.SelectedIndexChanged += new System.EventHandler(this.lstExcluded_SelectedIndexChanged);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "all files (*.*)|*.*";
            this.openFileDialog.Multiselect = true;
            this.openFileDialog.Title = "Select file(s) to exclude";
            // 
            // frmFilter
            // 
            this.AcceptButton = this.cmdOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(359, 352);
            this.Controls.Add(this.tabFilter);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOk);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFilter";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Filter";
            this.grpAttributes.ResumeLayout(false);
            this.tabFilter.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.grpSize.ResumeLayout(false);
            this.grpSize.PerformLayout();
            this.grpExtensions.ResumeLayout(false);
            this.grpExtensions.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Writes every control back into Settings.Instance. Extensions are stripped of spaces and
		/// lowercased, and the excluded file list is rebuilt from the list box.
		/// </summary>
		private void cmdOk_Click(object sender, System.EventArgs e)
		{
			// Extensions
			Settings.Instance.ExcludedExtensions = txtExt.Text.Replace(" ", "").ToLower();

			// Ensures a trailing separator, so "Tmp; bak" is stored as "tmp;bak;". Empty text is
			// stored as ";".
			if(!Settings.Instance.ExcludedExtensions.EndsWith(";"))
			{
				Settings.Instance.ExcludedExtensions += ";";
			}

			// Size
			Settings.Instance.FilterSize = chkSize.Checked;
			// If parsing fails, for example on empty text, the exception is swallowed and
			// MaxAllowedSize keeps its previous value.
			try
			{
				Settings.Instance.MaxAllowedSize = Int32.Parse(txtSize.Text);
			}
			catch(Exception){}

			// Attributes
			Settings.Instance.HiddenFiles = chkHidden.Checked;
			Settings.Instance.SystemFiles = chkSystem.Checked;

			// Excluded files
			Settings.Instance.ExcludedFiles.Clear();
			foreach(object file in lstExcluded.Items)
			{
				Settings.Instance.ExcludedFiles.Add(file.ToString());
			}

			// cmdOk sets no DialogResult in the designer, so this assignment is what closes the
			// dialog with OK.
			DialogResult = DialogResult.OK;
		}

		#region Method / control events

		/// <summary>
		/// Lets through only the digits 0–9 and backspace. Setting Handled drops any other key.
		/// </summary>
		private void txtSize_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if((e.KeyChar >= '0' && e.KeyChar <= '9') == false && e.KeyChar != '\b')
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Blocks the characters that Windows does not allow in file names. Semicolons and spaces
		/// still pass, so separators can be typed.
		/// </summary>
		private void txtExt_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if("\\/:*?\"<>|".IndexOf(e.KeyChar) != -1)
			{
				e.Handled = true;
			}
		}

		private void chkSize_CheckedChanged(object sender, System.EventArgs e)
		{
			txtSize.Enabled = chkSize.Checked;
			this.dirty = true;
		}

		private void txtExt_TextChanged(object sender, System.EventArgs e)
		{
			this.dirty = true;
		}

		private void txtSize_TextChanged(object sender, System.EventArgs e)
		{
			this.dirty = true;
		}

		private void chkHidden_CheckedChanged(object sender, System.EventArgs e)
		{
			this.dirty = true;
		}

		private void chkSystem_CheckedChanged(object sender, System.EventArgs e)
		{
			this.dirty = true;
		}

		/// <summary>
		/// Adds each chosen file unless it is already listed, comparing case-insensitively. The
		/// dialog is marked dirty only when something is actually added.
		/// </summary>
		private void cmdAdd_Click(object sender, System.EventArgs e)
		{
			if(openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				foreach(string sFile in openFileDialog.FileNames)
				{
					bool bFound = false;
					foreach(object oItem in lstExcluded.Items)
					{
						if(oItem.ToString().ToLower() == sFile.ToLower())
						{
							bFound = true;
							break;
						}
					}

					if(!bFound)
					{
						lstExcluded.Items.Add(sFile);
						this.dirty = true;
					}
				}
			}
		}

		private void cmdRemove_Click(object sender, System.EventArgs e)
		{
			if(lstExcluded.SelectedIndex >= 0)
			{
				lstExcluded.Items.RemoveAt(lstExcluded.SelectedIndex);
				dirty = true;
			}

			// Re-evaluated after removal because the list's selection may have changed.
			cmdRemove.Enabled = lstExcluded.SelectedIndex >= 0;	
		}

		private void lstExcluded_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			cmdRemove.Enabled = lstExcluded.SelectedIndex >= 0;	
		}
        #endregion

    }
}
