/*
 * Edits the target media settings held in Settings.Instance.Target. The constructor copies them
 * into the controls, and Ok writes every field back and closes with OK, while Cancel closes
 * without writing. Each change handler sets a dirty flag that callers read through IsDirty. An
 * empty temporary path means the temporary-file option is off, both when loading and when saving.
 * A check button looks up a drive by the entered name and shows the result beside it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Management;

namespace TaskBAR.Forms
{
	/// <summary>
	/// Dialog for the target media settings.
	/// </summary>
	public class frmTarget : Form
	{
		/// <summary>
		/// Every change handler sets this, even for a toggle that is later undone, and only the end
		/// of the constructor clears it.
		/// </summary>
		private bool dirty;

		private System.Windows.Forms.GroupBox grpPath;
		private System.Windows.Forms.Button cmdOk;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.TextBox txtDir;
		private System.Windows.Forms.TextBox txtMedia;
		private System.Windows.Forms.Button cmdDir;
		private System.Windows.Forms.GroupBox grpTempFile;
		private System.Windows.Forms.Label lblTempDir;
		private System.Windows.Forms.CheckBox chkTemp;
		private System.Windows.Forms.TextBox txtTemp;
		private System.Windows.Forms.Button cmdTempDir;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.CheckBox chkUseMediaName;
		private System.Windows.Forms.Button cmdCheckDrive;
		private System.Windows.Forms.Label lblCheckStatus;
		private System.ComponentModel.Container components = null;

		public frmTarget()
		{
			InitializeComponent( );
			txtDir.Text = Settings.Instance.Target.absPath;
			txtMedia.Text = Settings.Instance.Target.mediaName;
			chkUseMediaName.Checked = Settings.Instance.Target.useMediaName;
			txtMedia.Enabled = Settings.Instance.Target.useMediaName;
			cmdCheckDrive.Enabled = txtMedia.Enabled;

			if ( Settings.Instance.Target.tempPath != "" )
			{
				txtTemp.Text = Settings.Instance.Target.tempPath;
				// Checking the box fires chkTemp_CheckedChanged, which enables the path controls.
				// The else branch disables them directly because a checkbox that stays unchecked
				// fires no event.
				chkTemp.Checked = true;
			}
			else
			{
				txtTemp.Enabled = false;
				cmdTempDir.Enabled = false;
			}

			// Filling the controls above fires the TextChanged and CheckedChanged handlers, which
			// set dirty. It is reset here so that IsDirty reports only the user's edits.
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
			this.grpPath = new System.Windows.Forms.GroupBox();
			this.lblCheckStatus = new System.Windows.Forms.Label();
			this.cmdCheckDrive = new System.Windows.Forms.Button();
			this.chkUseMediaName = new System.Windows.Forms.CheckBox();
			this.cmdDir = new System.Windows.Forms.Button();
			this.txtMedia = new System.Windows.Forms.TextBox();
			this.txtDir = new System.Windows.Forms.TextBox();
			this.cmdOk = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.grpTempFile = new System.Windows.Forms.GroupBox();
			this.cmdTempDir = new System.Windows.Forms.Button();
			this.txtTemp = new System.Windows.Forms.TextBox();
			this.lblTempDir = new System.Windows.Forms.Label();
			this.chkTemp = new System.Windows.Forms.CheckBox();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.grpPath.SuspendLayout();
			this.grpTempFile.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpPath
			// 
			this.grpPath.Controls.Add(this.lblCheckStatus);
			this.grpPath.Controls.Add(this.cmdCheckDrive);
			this.grpPath.Controls.Add(this.chkUseMediaName);
			this.grpPath.Controls.Add(this.cmdDir);
			this.grpPath.Controls.Add(this.txtMedia);
			this.grpPath.Controls.Add(this.txtDir);
			this.grpPath.Location = new System.Drawing.Point(8, 8);
			this.grpPath.Name = "grpPath";
			this.grpPath.Size = new System.Drawing.Size(352, 128);
			this.grpPath.TabIndex = 2;
			this.grpPath.TabStop = false;
			this.grpPath.Text = "Target path:";
			// 
			// lblCheckStatus
			// 
			this.lblCheckStatus.AutoSize = true;
			this.lblCheckStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCheckStatus.Location = new System.Drawing.Point(199, 99);
			this.lblCheckStatus.Name = "lblCheckStatus";
			this.lblCheckStatus.Size = new System.Drawing.Size(0, 13);
			this.lblCheckStatus.TabIndex = 7;
			// 
			// cmdCheckDrive
			// 
			this.cmdCheckDrive.Location = new System.Drawing.Point(142, 94);
			this.cmdCheckDrive.Name = "cmdCheckDrive";
			this.cmdCheckDrive.Size = new System.Drawing.Size(51, 23);
			this.cmdCheckDrive.TabIndex = 6;
			this.cmdCheckDrive.Text = "check";
			this.cmdCheckDrive.UseVisualStyleBackColor = true;
			this.cmdCheckDrive.Click += new System.EventHandler(this.cmdCheckDrive_Click);
			// 
			// chkUseMediaName
			// 
			this.chkUseMediaName.Location = new System.Drawing.Point(24, 72);
			this.chkUseMediaName.Name = "chkUseMediaName";
			this.chkUseMediaName.Size = new System.Drawing.Size(152, 16);
			this.chkUseMediaName.TabIndex = 5;
			this.chkUseMediaName.Text = "Recognize drive by name";
			this.chkUseMediaName.CheckedChanged += new System.EventHandler(this.chkUseMediaName_CheckedChanged);
			// 
			// cmdDir
			// 
			this.cmdDir.Location = new System.Drawing.Point(320, 32);
			this.cmdDir.Name = "cmdDir";
			this.cmdDir.Size = new System.Drawing.Size(24, 20);
			this.cmdDir.TabIndex = 4;
			this.cmdDir.Text = "...";
			this.cmdDir.Click += new System.EventHandler(this.cmdDir_Click);
			// 
			// txtMedia
			// 
			this.txtMedia.Location = new System.Drawing.Point(24, 96);
			this.txtMedia.Name = "txtMedia";
			this.txtMedia.Size = new System.Drawing.Size(112, 20);
			this.txtMedia.TabIndex = 3;
			this.txtMedia.TextChanged += new System.EventHandler(this.txtMedia_TextChanged);
			// 
			// txtDir
			// 
			this.txtDir.Location = new System.Drawing.Point(24, 32);
			this.txtDir.Name = "txtDir";
			this.txtDir.Size = new System.Drawing.Size(280, 20);
			this.txtDir.TabIndex = 2;
			this.txtDir.TextChanged += new System.EventHandler(this.txtDir_TextChanged);
			// 
			// cmdOk
			// 
			this.cmdOk.Location = new System.Drawing.Point(192, 232);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(80, 24);
			this.cmdOk.TabIndex = 3;
			this.cmdOk.Text = "Ok";
			this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(280, 232);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(80, 24);
			this.cmdCancel.TabIndex = 4;
			this.cmdCancel.Text = "Cancel";
			// 
			// grpTempFile
			// 
			this.grpTempFile.Controls.Add(this.cmdTempDir);
			this.grpTempFile.Controls.Add(this.txtTemp);
			this.grpTempFile.Controls.Add(this.lblTempDir);
			this.grpTempFile.Controls.Add(this.chkTemp);
			this.grpTempFile.Location = new System.Drawing.Point(8, 144);
			this.grpTempFile.Name = "grpTempFile";
			this.grpTempFile.Size = new System.Drawing.Size(352, 80);
			this.grpTempFile.TabIndex = 5;
			this.grpTempFile.TabStop = false;
			this.grpTempFile.Text = "Temporary file:";
			// 
			// cmdTempDir
			// 
			this.cmdTempDir.Location = new System.Drawing.Point(320, 48);
			this.cmdTempDir.Name = "cmdTempDir";
			this.cmdTempDir.Size = new System.Drawing.Size(24, 20);
			this.cmdTempDir.TabIndex = 5;
			this.cmdTempDir.Text = "...";
			this.cmdTempDir.Click += new System.EventHandler(this.cmdTempDir_Click);
			// 
			// txtTemp
			// 
			this.txtTemp.Location = new System.Drawing.Point(88, 48);
			this.txtTemp.Name = "txtTemp";
			this.txtTemp.Size = new System.Drawing.Size(224, 20);
			this.txtTemp.TabIndex = 2;
			this.txtTemp.TextChanged += new System.EventHandler(this.txtTemp_TextChanged);
			// 
			// lblTempDir
			// 
			this.lblTempDir.Location = new System.Drawing.Point(32, 48);
			this.lblTempDir.Name = "lblTempDir";
			this.lblTempDir.Size = new System.Drawing.Size(56, 16);
			this.lblTempDir.TabIndex = 1;
			this.lblTempDir.Text = "Directory:";
			// 
			// chkTemp
			// 
			this.chkTemp.Location = new System.Drawing.Point(24, 24);
			this.chkTemp.Name = "chkTemp";
			this.chkTemp.Size = new System.Drawing.Size(272, 16);
			this.chkTemp.TabIndex = 0;
			this.chkTemp.Text = "Write temporary file before copying to target";
			this.chkTemp.CheckedChanged += new System.EventHandler(this.chkTemp_CheckedChanged);
			// 
			// frmTarget
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(368, 264);
			this.Controls.Add(this.grpTempFile);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.grpPath);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmTarget";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Target media";
			this.grpPath.ResumeLayout(false);
			this.grpPath.PerformLayout();
			this.grpTempFile.ResumeLayout(false);
			this.grpTempFile.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		private void chkTemp_CheckedChanged(object sender, System.EventArgs e)
		{
			txtTemp.Enabled = chkTemp.Checked;
			cmdTempDir.Enabled = txtTemp.Enabled;
			dirty = true;
		}

		/// <summary>
		/// Writes all fields whether or not the dirty flag is set.
		/// </summary>
		private void cmdOk_Click(object sender, System.EventArgs e)
		{
			// Save settings
			Settings.Instance.Target.absPath = txtDir.Text;
			Settings.Instance.Target.mediaName = txtMedia.Text;
			Settings.Instance.Target.useMediaName = chkUseMediaName.Checked;

			// When the box is unchecked, a path still typed in the textbox is dropped and an empty
			// path is stored instead.
			if ( chkTemp.Checked )
			{
				Settings.Instance.Target.tempPath = txtTemp.Text;
			}
			else
			{
				Settings.Instance.Target.tempPath = "";
			}
			DialogResult = DialogResult.OK;
		}

		private void cmdDir_Click(object sender, System.EventArgs e)
		{
			folderBrowserDialog.SelectedPath = txtDir.Text;
			// A cancelled browse leaves the text as it was. An accepted one replaces it, which
			// also marks the form dirty through txtDir_TextChanged.
			if ( folderBrowserDialog.ShowDialog( ) == DialogResult.OK )
			{
				txtDir.Text = folderBrowserDialog.SelectedPath;
			}
		}

		private void cmdTempDir_Click(object sender, System.EventArgs e)
		{
			folderBrowserDialog.SelectedPath = txtTemp.Text;
			if ( folderBrowserDialog.ShowDialog( ) == DialogResult.OK )
			{
				txtTemp.Text = folderBrowserDialog.SelectedPath;
			}
		}

		private void chkUseMediaName_CheckedChanged(object sender, System.EventArgs e)
		{
			txtMedia.Enabled = chkUseMediaName.Checked;
			cmdCheckDrive.Enabled = txtMedia.Enabled;
			dirty = true;
		}

		private void cmdCheckDrive_Click(object sender, System.EventArgs e)
		{
			TargetDescriptor tempDesc = new TargetDescriptor( );
			Cursor = Cursors.WaitCursor;
			// The button stays disabled and the wait cursor is shown while the lookup runs on the
			// UI thread. An empty result from GetDriveByName is shown as "Failed!", and any other
			// result is shown as the drive in parentheses.
			cmdCheckDrive.Enabled = false;
			string drive = tempDesc.GetDriveByName( txtMedia.Text );
			if ( drive != "" )
			{
				lblCheckStatus.Text = "Ok. (" + drive + ")";
				lblCheckStatus.ForeColor = Color.LimeGreen;
			}
			else
			{
				lblCheckStatus.Text = "Failed!";
				lblCheckStatus.ForeColor = Color.Red;
			}
			Cursor = Cursors.Default;
			cmdCheckDrive.Enabled = true;
		}

		private void txtDir_TextChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void txtMedia_TextChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void txtTemp_TextChanged(object sender, System.EventArgs e)
		{
			dirty = true;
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
