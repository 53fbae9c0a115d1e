/*
 * Confirmation dialog shown before a backup. It shows how many of the job's prepared files are
 * included and their total size, lets the user toggle encryption and verification, and opens
 * frmFiles to change which files are included. The constructor counts files through
 * BackupJob.CountIncludedFiles and then calls UpdateControls, and cmdFiles_Click repeats both
 * after frmFiles returns OK. Checkbox changes set the flag exposed as IsDirty, and closing the
 * form writes both checkbox states back to Settings.Instance.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;


namespace TaskBAR.Forms
{
	public class frmBackupStatus : Form
	{
		private Label lblFilesCap;
		private Label lblSizeCap;
		private Label lblFiles;
		private Label lblSize;
		private Button cmdBackup;
		private Button cmdCancel;
		private BackupJob backupJob;
		private GroupBox grpEncryption;
		private CheckBox chkEncryption;
		private Label lblKey;
		private Button cmdFiles;
		private int totalFiles;
		private int preparedFiles;
		private PictureBox picWarning;
		private long preparedSize;
		private IContainer components;
		private ToolTip toolTip;
		private PictureBox picSizeWarning;
		private CheckBox chkVerify;
		private GroupBox groupBox1;
		private bool dirty;

		private void UpdateControls() {
			// When some files are excluded the label shows "included (total)", so 1,200 of 1,250
			// gives "1,200 (1,250)".
			if (this.preparedFiles == this.totalFiles)
				this.lblFiles.Text = this.preparedFiles.ToString("#,0");
			else
				this.lblFiles.Text = this.preparedFiles.ToString("#,0")+" ("+this.totalFiles.ToString("#,0") +")";
			// Keeps the warning icon 16 pixels to the right of the auto-sized count label,
			// wherever its text ends.
			this.picSizeWarning.Left = this.lblFiles.Left + this.lblFiles.Width + 16;
			this.picSizeWarning.Visible = this.backupJob.FilesOver4GB || !(this.preparedFiles == this.totalFiles);
			string sToolTip = "";
			if (this.backupJob.FilesOver4GB)
				sToolTip = "Some files are larger than 4GB will not be backed up!";
			if (this.preparedFiles != this.totalFiles ) {
				if (sToolTip != string.Empty)
					sToolTip += "\r\n";
				sToolTip += "Some files have been manually excluded from the backup. Click on \"Files...\" to view them.";
			}
			toolTip.SetToolTip(this.picSizeWarning, sToolTip );
			string unit = "Bytes";
			long factor= 1;
			// Sizes over 10,000,000 bytes show as decimal MB and sizes over 1,000,000 as KB, so
			// 25,000,000 becomes "25 MB". The division overwrites preparedSize until the next
			// CountIncludedFiles call.
			if (this.preparedSize > 10000000) {
				unit = "MB";
				factor = 1000000;
			} else if (this.preparedSize > 1000000) {
				unit = "KB";
				factor = 1000;
			}
			this.preparedSize /= factor;
			this.lblSize.Text = this.preparedSize.ToString("#,0")+" "+unit;

			// With no files included, Enter maps to Cancel and the Backup button is disabled.
			if (this.preparedFiles == 0) {
				this.AcceptButton = this.cmdCancel;
			} else {
				this.AcceptButton = this.cmdBackup;
			}
			this.cmdBackup.Enabled = (this.preparedFiles != 0);
			this.cmdFiles.Enabled = ( this.totalFiles != 0 );
		}

		public frmBackupStatus(BackupJob backupJob, Key key ) {
			InitializeComponent();
			this.backupJob = backupJob;
			this.backupJob.CountIncludedFiles(out this.preparedFiles, out this.preparedSize);
			this.totalFiles = backupJob.PreparedFiles.Count;
			this.UpdateControls();
			this.chkVerify.Checked = Settings.Instance.Verify;
			this.chkEncryption.Checked = Settings.Instance.UseEncryption;
			// Encryption can be enabled only with a non-null, valid key; otherwise the label reads
			// "Key: None".
			if (key != null) {
				if (key.IsValid) {
					this.chkEncryption.Enabled = true;
					this.lblKey.Text = "Key: "+(key.IsFromPassword ? "Password" : "File") + (key.IsDefault ? " (Default)" : "" );
				} else {
					this.chkEncryption.Enabled = false;
					this.lblKey.Text = "Key: None";
				}
			} else {
				this.chkEncryption.Enabled = false;
				this.lblKey.Text = "Key: None";
			}
			this.picWarning.Visible = (!this.chkEncryption.Checked) || (!this.chkEncryption.Enabled);
			// Reset after the checkbox assignments above, because they can raise the
			// CheckedChanged handlers that set dirty.
			this.dirty = false;
		}

		public bool Encryption {
			get { return this.chkEncryption.Checked; }
		}

		public bool Verify {
			get { return this.chkVerify.Checked; }
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if (components != null)
					components.Dispose();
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
			this.components = new System.ComponentModel.Container();
			this.lblFilesCap = new System.Windows.Forms.Label();
			this.lblSizeCap = new System.Windows.Forms.Label();
			this.lblFiles = new System.Windows.Forms.Label();
			this.lblSize = new System.Windows.Forms.Label();
			this.cmdBackup = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.grpEncryption = new System.Windows.Forms.GroupBox();
			this.picWarning = new System.Windows.Forms.PictureBox();
			this.lblKey = new System.Windows.Forms.Label();
			this.chkEncryption = new System.Windows.Forms.CheckBox();
			this.cmdFiles = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.picSizeWarning = new System.Windows.Forms.PictureBox();
			this.chkVerify = new System.Windows.Forms.CheckBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.grpEncryption.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picWarning)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.picSizeWarning)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblFilesCap
			// 
			this.lblFilesCap.AutoSize = true;
			this.lblFilesCap.Location = new System.Drawing.Point(16, 16);
			this.lblFilesCap.Name = "lblFilesCap";
			this.lblFilesCap.Size = new System.Drawing.Size(31, 13);
			this.lblFilesCap.TabIndex = 0;
			this.lblFilesCap.Text = "Files:";
			// 
			// lblSizeCap
			// 
			this.lblSizeCap.AutoSize = true;
			this.lblSizeCap.Location = new System.Drawing.Point(16, 40);
			this.lblSizeCap.Name = "lblSizeCap";
			this.lblSizeCap.Size = new System.Drawing.Size(30, 13);
			this.lblSizeCap.TabIndex = 1;
			this.lblSizeCap.Text = "Size:";
			// 
			// lblFiles
			// 
			this.lblFiles.AutoSize = true;
			this.lblFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblFiles.Location = new System.Drawing.Point(64, 16);
			this.lblFiles.Name = "lblFiles";
			this.lblFiles.Size = new System.Drawing.Size(14, 13);
			this.lblFiles.TabIndex = 2;
			this.lblFiles.Text = "0";
			// 
			// lblSize
			// 
			this.lblSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblSize.Location = new System.Drawing.Point(64, 40);
			this.lblSize.Name = "lblSize";
			this.lblSize.Size = new System.Drawing.Size(104, 16);
			this.lblSize.TabIndex = 3;
			this.lblSize.Text = "0";
			// 
			// cmdBackup
			// 
			this.cmdBackup.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdBackup.Location = new System.Drawing.Point(12, 121);
			this.cmdBackup.Name = "cmdBackup";
			this.cmdBackup.Size = new System.Drawing.Size(80, 24);
			this.cmdBackup.TabIndex = 4;
			this.cmdBackup.Text = "Backup";
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(98, 121);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(80, 24);
			this.cmdCancel.TabIndex = 5;
			this.cmdCancel.Text = "Cancel";
			// 
			// grpEncryption
			// 
			this.grpEncryption.Controls.Add(this.picWarning);
			this.grpEncryption.Controls.Add(this.lblKey);
			this.grpEncryption.Controls.Add(this.chkEncryption);
			this.grpEncryption.Location = new System.Drawing.Point(295, 8);
			this.grpEncryption.Name = "grpEncryption";
			this.grpEncryption.Size = new System.Drawing.Size(144, 88);
			this.grpEncryption.TabIndex = 6;
			this.grpEncryption.TabStop = false;
			this.grpEncryption.Text = "Encryption";
			// 
			// picWarning
			// 
			this.picWarning.Image = global::TaskBAR.Properties.Resources.WarningHS;
			this.picWarning.Location = new System.Drawing.Point(121, 66);
			this.picWarning.Name = "picWarning";
			this.picWarning.Size = new System.Drawing.Size(17, 20);
			this.picWarning.TabIndex = 2;
			this.picWarning.TabStop = false;
			this.toolTip.SetToolTip(this.picWarning, "Backup files will not be encrypted and can be read by anyone that has access to t" +
					"he target media.");
			// 
			// lblKey
			// 
			this.lblKey.Location = new System.Drawing.Point(16, 56);
			this.lblKey.Name = "lblKey";
			this.lblKey.Size = new System.Drawing.Size(100, 23);
			this.lblKey.TabIndex = 1;
			this.lblKey.Text = "Key:";
			// 
			// chkEncryption
			// 
			this.chkEncryption.Location = new System.Drawing.Point(16, 24);
			this.chkEncryption.Name = "chkEncryption";
			this.chkEncryption.Size = new System.Drawing.Size(120, 24);
			this.chkEncryption.TabIndex = 0;
			this.chkEncryption.Text = "Enable encryption";
			this.chkEncryption.CheckedChanged += new System.EventHandler(this.chkEncryption_CheckedChanged);
			// 
			// cmdFiles
			// 
			this.cmdFiles.Location = new System.Drawing.Point(184, 121);
			this.cmdFiles.Name = "cmdFiles";
			this.cmdFiles.Size = new System.Drawing.Size(75, 24);
			this.cmdFiles.TabIndex = 7;
			this.cmdFiles.Text = "Files...";
			this.cmdFiles.UseVisualStyleBackColor = true;
			this.cmdFiles.Click += new System.EventHandler(this.cmdFiles_Click);
			// 
			// toolTip
			// 
			this.toolTip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Warning;
			// 
			// picSizeWarning
			// 
			this.picSizeWarning.Image = global::TaskBAR.Properties.Resources.WarningHS;
			this.picSizeWarning.Location = new System.Drawing.Point(84, 16);
			this.picSizeWarning.Name = "picSizeWarning";
			this.picSizeWarning.Size = new System.Drawing.Size(17, 20);
			this.picSizeWarning.TabIndex = 8;
			this.picSizeWarning.TabStop = false;
			// 
			// chkVerify
			// 
			this.chkVerify.AutoSize = true;
			this.chkVerify.Location = new System.Drawing.Point(16, 19);
			this.chkVerify.Name = "chkVerify";
			this.chkVerify.Size = new System.Drawing.Size(115, 17);
			this.chkVerify.TabIndex = 9;
			this.chkVerify.Text = "Verify after backup";
			this.chkVerify.UseVisualStyleBackColor = true;
			this.chkVerify.CheckedChanged += new System.EventHandler(this.chkVerify_CheckedChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.chkVerify);
			this.groupBox1.Location = new System.Drawing.Point(295, 102);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(144, 42);
			this.groupBox1.TabIndex = 10;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Verify";
			// 
			// frmBackupStatus
			// 
			this.AcceptButton = this.cmdBackup;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(451, 157);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.picSizeWarning);
			this.Controls.Add(this.cmdFiles);
			this.Controls.Add(this.grpEncryption);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdBackup);
			this.Controls.Add(this.lblSize);
			this.Controls.Add(this.lblFiles);
			this.Controls.Add(this.lblSizeCap);
			this.Controls.Add(this.lblFilesCap);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmBackupStatus";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Start backup now?";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmBackupStatus_FormClosed);
			this.grpEncryption.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picWarning)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.picSizeWarning)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void cmdFiles_Click(object sender, EventArgs e) {
			frmFiles dlg = new frmFiles(this.backupJob.PreparedFiles);
			// Counts and labels are refreshed only when frmFiles returns OK.
			if (dlg.ShowDialog() == DialogResult.OK) {
				this.backupJob.CountIncludedFiles(out this.preparedFiles, out this.preparedSize);
				this.totalFiles = backupJob.PreparedFiles.Count;
				this.UpdateControls();
			}
			dlg.Dispose();
		}

		private void chkEncryption_CheckedChanged(object sender, EventArgs e) {
			this.picWarning.Visible = !this.chkEncryption.Checked;
			this.dirty = true;
		}

		private void chkVerify_CheckedChanged(object sender, EventArgs e)
		{
			this.dirty = true;
		}

		public bool IsDirty {
			get { return this.dirty; }
		}

		/// <summary>
		/// Runs on every close, including Cancel, so the next dialog starts from these checkbox
		/// choices.
		/// </summary>
		private void frmBackupStatus_FormClosed(object sender, FormClosedEventArgs e) {
			Settings.Instance.UseEncryption = this.chkEncryption.Checked;
			Settings.Instance.Verify = this.chkVerify.Checked; 
		}
	}
}
