/*
 * Lets the user edit the shared Settings.Instance values in a modal dialog. The constructor copies
 * each setting into its control, and cmdOk_Click copies them back and closes the dialog with
 * DialogResult.OK. Cancel closes with DialogResult.Cancel and writes nothing back. Every change
 * handler sets the dirty flag, which callers read through IsDirty to learn whether anything was
 * touched after loading.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace TaskBAR.Forms
{
	/// <summary>
	/// Summary description for frmSettings.
	/// </summary>
	public class frmSettings : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button cmdOk;
		private System.Windows.Forms.Button cmdCancel;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.TabPage tabPage4;
		private System.Windows.Forms.CheckBox chkLeaveAttr;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.TextBox txtCatalog;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TabPage tabPage5;
		private System.Windows.Forms.CheckBox chkDirAttrAsk;
		private System.Windows.Forms.CheckBox chkDirAttr;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton optDateRestore;
		private System.Windows.Forms.RadioButton optDateBackup;
		private System.Windows.Forms.RadioButton optDateOrg;
		private System.Windows.Forms.CheckBox chkAskOverwrite;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TextBox txtCodePage;
		private System.Windows.Forms.Label lblCodepage;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage6;
		private System.Windows.Forms.Button cmdLogfile;
		private System.Windows.Forms.TextBox txtLogfile;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox chkLogfile;
		private System.Windows.Forms.FolderBrowserDialog folderBrowser;
		/// <summary>
		/// Set by every change handler. It is cleared at the end of the constructor, so only edits
		/// the user makes count.
		/// </summary>
		private bool dirty;

		public frmSettings()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// Filling the controls here raises the TextChanged and CheckedChanged handlers wired
			// in InitializeComponent, which set dirty. That is why dirty is reset at the end of
			// the constructor.
			txtCodePage.Text = Settings.Instance.CodePage.ToString();
			chkAskOverwrite.Checked = Settings.Instance.AskBeforeOverwrite;
			txtCatalog.Text = Settings.Instance.CatalogName; 
			chkLeaveAttr.Checked = Settings.Instance.LeaveArchiveBit;
			chkDirAttr.Checked = Settings.Instance.SaveDirectoryAttributes;
			chkDirAttrAsk.Checked = Settings.Instance.AskOverwriteDirAttr;
			// Any unrecognised stored value falls back to the original-date option, so exactly one
			// radio button starts checked.
			switch (Settings.Instance.RestoreFileDate)
			{
				case Settings.RestoredFileDates.Original:
					optDateOrg.Checked = true;
					break;
				case Settings.RestoredFileDates.Backup:
					optDateBackup.Checked = true;
					break;
				case Settings.RestoredFileDates.Restore:
					optDateRestore.Checked = true;
					break;
				default:
					optDateOrg.Checked = true;
					break;
			}
			// logfile
			chkLogfile.Checked = Settings.Instance.UseLogfile;
			txtLogfile.Text = Settings.Instance.LogPath;
			// Set explicitly because CheckedChanged fires only on a change. With logging off the
			// checkbox stays at its default and the handler never runs.
			txtLogfile.Enabled = chkLogfile.Checked;
			cmdLogfile.Enabled = chkLogfile.Checked;
			// Must stay last, after every control assignment above has fired its handler.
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
			this.cmdOk = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.tabPage4 = new System.Windows.Forms.TabPage();
			this.chkLeaveAttr = new System.Windows.Forms.CheckBox();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.txtCatalog = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.tabPage5 = new System.Windows.Forms.TabPage();
			this.chkDirAttrAsk = new System.Windows.Forms.CheckBox();
			this.chkDirAttr = new System.Windows.Forms.CheckBox();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.optDateRestore = new System.Windows.Forms.RadioButton();
			this.optDateBackup = new System.Windows.Forms.RadioButton();
			this.optDateOrg = new System.Windows.Forms.RadioButton();
			this.chkAskOverwrite = new System.Windows.Forms.CheckBox();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.txtCodePage = new System.Windows.Forms.TextBox();
			this.lblCodepage = new System.Windows.Forms.Label();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage6 = new System.Windows.Forms.TabPage();
			this.chkLogfile = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.txtLogfile = new System.Windows.Forms.TextBox();
			this.cmdLogfile = new System.Windows.Forms.Button();
			this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
			this.tabPage4.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.tabPage5.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage6.SuspendLayout();
			this.SuspendLayout();
			// 
			// cmdOk
			// 
			this.cmdOk.Location = new System.Drawing.Point(206, 224);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(80, 24);
			this.cmdOk.TabIndex = 0;
			this.cmdOk.Text = "Ok";
			this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(292, 224);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(80, 23);
			this.cmdCancel.TabIndex = 1;
			this.cmdCancel.Text = "Cancel";
			// 
			// tabPage4
			// 
			this.tabPage4.Controls.Add(this.chkLeaveAttr);
			this.tabPage4.Location = new System.Drawing.Point(4, 22);
			this.tabPage4.Name = "tabPage4";
			this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage4.Size = new System.Drawing.Size(360, 182);
			this.tabPage4.TabIndex = 3;
			this.tabPage4.Text = "Expert/Debug";
			this.tabPage4.UseVisualStyleBackColor = true;
			// 
			// chkLeaveAttr
			// 
			this.chkLeaveAttr.AutoSize = true;
			this.chkLeaveAttr.Location = new System.Drawing.Point(16, 28);
			this.chkLeaveAttr.Name = "chkLeaveAttr";
			this.chkLeaveAttr.Size = new System.Drawing.Size(158, 17);
			this.chkLeaveAttr.TabIndex = 0;
			this.chkLeaveAttr.Text = "leave archive bit untouched";
			this.chkLeaveAttr.UseVisualStyleBackColor = true;
			this.chkLeaveAttr.CheckedChanged += new System.EventHandler(this.chkLeaveAttr_CheckedChanged);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.txtCatalog);
			this.tabPage3.Controls.Add(this.label2);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(360, 182);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Catalog";
			this.tabPage3.UseVisualStyleBackColor = true;
			// 
			// txtCatalog
			// 
			this.txtCatalog.Location = new System.Drawing.Point(19, 42);
			this.txtCatalog.Multiline = true;
			this.txtCatalog.Name = "txtCatalog";
			this.txtCatalog.ReadOnly = true;
			this.txtCatalog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtCatalog.Size = new System.Drawing.Size(318, 116);
			this.txtCatalog.TabIndex = 1;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(16, 26);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(62, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "Catalog file:";
			// 
			// tabPage5
			// 
			this.tabPage5.Controls.Add(this.chkDirAttrAsk);
			this.tabPage5.Controls.Add(this.chkDirAttr);
			this.tabPage5.Location = new System.Drawing.Point(4, 22);
			this.tabPage5.Name = "tabPage5";
			this.tabPage5.Size = new System.Drawing.Size(360, 182);
			this.tabPage5.TabIndex = 4;
			this.tabPage5.Text = "Directories";
			this.tabPage5.UseVisualStyleBackColor = true;
			// 
			// chkDirAttrAsk
			// 
			this.chkDirAttrAsk.AutoSize = true;
			this.chkDirAttrAsk.Location = new System.Drawing.Point(16, 51);
			this.chkDirAttrAsk.Name = "chkDirAttrAsk";
			this.chkDirAttrAsk.Size = new System.Drawing.Size(258, 17);
			this.chkDirAttrAsk.TabIndex = 1;
			this.chkDirAttrAsk.Text = "Ask before overwriting existing directory attributes";
			this.chkDirAttrAsk.UseVisualStyleBackColor = true;
			this.chkDirAttrAsk.CheckedChanged += new System.EventHandler(this.chkDirAttrAsk_CheckedChanged);
			// 
			// chkDirAttr
			// 
			this.chkDirAttr.AutoSize = true;
			this.chkDirAttr.Location = new System.Drawing.Point(16, 28);
			this.chkDirAttr.Name = "chkDirAttr";
			this.chkDirAttr.Size = new System.Drawing.Size(140, 17);
			this.chkDirAttr.TabIndex = 0;
			this.chkDirAttr.Text = "Save directory attributes";
			this.chkDirAttr.UseVisualStyleBackColor = true;
			this.chkDirAttr.CheckedChanged += new System.EventHandler(this.chkDirAttr_CheckedChanged);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.groupBox1);
			this.tabPage2.Controls.Add(this.chkAskOverwrite);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(360, 182);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Restore";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.optDateRestore);
			this.groupBox1.Controls.Add(this.optDateBackup);
			this.groupBox1.Controls.Add(this.optDateOrg);
			this.groupBox1.Location = new System.Drawing.Point(16, 62);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(326, 108);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "When restoring a file set its date to:";
			// 
			// optDateRestore
			// 
			this.optDateRestore.AutoSize = true;
			this.optDateRestore.Location = new System.Drawing.Point(24, 75);
			this.optDateRestore.Name = "optDateRestore";
			this.optDateRestore.Size = new System.Drawing.Size(111, 17);
			this.optDateRestore.TabIndex = 2;
			this.optDateRestore.TabStop = true;
			this.optDateRestore.Text = "the date of restore";
			this.optDateRestore.UseVisualStyleBackColor = true;
			this.optDateRestore.CheckedChanged += new System.EventHandler(this.optDateRestore_CheckedChanged);
			// 
			// optDateBackup
			// 
			this.optDateBackup.AutoSize = true;
			this.optDateBackup.Location = new System.Drawing.Point(24, 52);
			this.optDateBackup.Name = "optDateBackup";
			this.optDateBackup.Size = new System.Drawing.Size(115, 17);
			this.optDateBackup.TabIndex = 1;
			this.optDateBackup.TabStop = true;
			this.optDateBackup.Text = "the date of backup";
			this.optDateBackup.UseVisualStyleBackColor = true;
			this.optDateBackup.CheckedChanged += new System.EventHandler(this.optDateBackup_CheckedChanged);
			// 
			// optDateOrg
			// 
			this.optDateOrg.AutoSize = true;
			this.optDateOrg.Location = new System.Drawing.Point(24, 29);
			this.optDateOrg.Name = "optDateOrg";
			this.optDateOrg.Size = new System.Drawing.Size(100, 17);
			this.optDateOrg.TabIndex = 0;
			this.optDateOrg.TabStop = true;
			this.optDateOrg.Text = "the original date";
			this.optDateOrg.UseVisualStyleBackColor = true;
			this.optDateOrg.CheckedChanged += new System.EventHandler(this.optDateOrg_CheckedChanged);
			// 
			// chkAskOverwrite
			// 
			this.chkAskOverwrite.AutoSize = true;
			this.chkAskOverwrite.Location = new System.Drawing.Point(16, 28);
			this.chkAskOverwrite.Name = "chkAskOverwrite";
			this.chkAskOverwrite.Size = new System.Drawing.Size(188, 17);
			this.chkAskOverwrite.TabIndex = 0;
			this.chkAskOverwrite.Text = "Ask before overwriting a newer file";
			this.chkAskOverwrite.CheckedChanged += new System.EventHandler(this.chkAskOverwrite_CheckedChanged);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.txtCodePage);
			this.tabPage1.Controls.Add(this.lblCodepage);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(360, 182);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Code page";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// txtCodePage
			// 
			this.txtCodePage.Location = new System.Drawing.Point(88, 24);
			this.txtCodePage.MaxLength = 4;
			this.txtCodePage.Name = "txtCodePage";
			this.txtCodePage.Size = new System.Drawing.Size(56, 20);
			this.txtCodePage.TabIndex = 1;
			this.txtCodePage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.txtCodePage.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtCodePage_KeyPress);
			this.txtCodePage.TextChanged += new System.EventHandler(this.txtCodePage_TextChanged);
			// 
			// lblCodepage
			// 
			this.lblCodepage.Location = new System.Drawing.Point(16, 26);
			this.lblCodepage.Name = "lblCodepage";
			this.lblCodepage.Size = new System.Drawing.Size(64, 16);
			this.lblCodepage.TabIndex = 0;
			this.lblCodepage.Text = "Codepage:";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage5);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Controls.Add(this.tabPage6);
			this.tabControl1.Controls.Add(this.tabPage4);
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(368, 208);
			this.tabControl1.TabIndex = 4;
			// 
			// tabPage6
			// 
			this.tabPage6.Controls.Add(this.cmdLogfile);
			this.tabPage6.Controls.Add(this.txtLogfile);
			this.tabPage6.Controls.Add(this.label1);
			this.tabPage6.Controls.Add(this.chkLogfile);
			this.tabPage6.Location = new System.Drawing.Point(4, 22);
			this.tabPage6.Name = "tabPage6";
			this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage6.Size = new System.Drawing.Size(360, 182);
			this.tabPage6.TabIndex = 5;
			this.tabPage6.Text = "Logfile";
			this.tabPage6.UseVisualStyleBackColor = true;
			// 
			// chkLogfile
			// 
			this.chkLogfile.AutoSize = true;
			this.chkLogfile.Location = new System.Drawing.Point(16, 28);
			this.chkLogfile.Name = "chkLogfile";
			this.chkLogfile.Size = new System.Drawing.Size(81, 17);
			this.chkLogfile.TabIndex = 1;
			this.chkLogfile.Text = "Write logfile";
			this.chkLogfile.CheckedChanged += new System.EventHandler(this.chkLogfile_CheckedChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 57);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 13);
			this.label1.TabIndex = 2;
			this.label1.Text = "Destination:";
			// 
			// txtLogfile
			// 
			this.txtLogfile.Location = new System.Drawing.Point(16, 73);
			this.txtLogfile.Name = "txtLogfile";
			this.txtLogfile.Size = new System.Drawing.Size(293, 20);
			this.txtLogfile.TabIndex = 3;
			this.txtLogfile.TextChanged += new System.EventHandler(this.txtLogfile_TextChanged);
			// 
			// cmdLogfile
			// 
			this.cmdLogfile.Location = new System.Drawing.Point(315, 73);
			this.cmdLogfile.Name = "cmdLogfile";
			this.cmdLogfile.Size = new System.Drawing.Size(24, 20);
			this.cmdLogfile.TabIndex = 4;
			this.cmdLogfile.Text = "...";
			this.cmdLogfile.UseVisualStyleBackColor = true;
			this.cmdLogfile.Click += new System.EventHandler(this.cmdLogfile_Click);
			// 
			// frmSettings
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(387, 256);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmSettings";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "General settings";
			this.tabPage4.ResumeLayout(false);
			this.tabPage4.PerformLayout();
			this.tabPage3.ResumeLayout(false);
			this.tabPage3.PerformLayout();
			this.tabPage5.ResumeLayout(false);
			this.tabPage5.PerformLayout();
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tabPage1.ResumeLayout(false);
			this.tabPage1.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPage6.ResumeLayout(false);
			this.tabPage6.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		// *************************************************************
		//// Event handlers
		// Ok
		private void cmdOk_Click(object sender, System.EventArgs e)
		{
			int codePage;
			// Text that does not parse, such as an empty box after backspacing, leaves the stored
			// code page unchanged. MaxLength 4 caps the value at 9999.
			if (int.TryParse(txtCodePage.Text, out codePage))
			{
				Settings.Instance.CodePage = codePage;
			}
			Settings.Instance.AskBeforeOverwrite = chkAskOverwrite.Checked;
			Settings.Instance.LeaveArchiveBit = chkLeaveAttr.Checked;
			Settings.Instance.SaveDirectoryAttributes = chkDirAttr.Checked;
			Settings.Instance.AskOverwriteDirAttr = chkDirAttrAsk.Checked;
			// The constructor checks one option and the buttons share groupBox1, so the final else
			// means the restore-date option.
			if (optDateOrg.Checked == true)
			{
				Settings.Instance.RestoreFileDate = Settings.RestoredFileDates.Original;
			}
			else 	if (optDateBackup.Checked == true)
			{
				Settings.Instance.RestoreFileDate = Settings.RestoredFileDates.Backup;
			}
			else 
			{
				Settings.Instance.RestoreFileDate = Settings.RestoredFileDates.Restore;
			}
			// Logfile
			Settings.Instance.UseLogfile = chkLogfile.Checked;
			// The path is stored even when logging is unchecked, so it is kept for a later
			// re-enable.
			Settings.Instance.LogPath = txtLogfile.Text;

			// Assigning DialogResult closes the modal dialog. It happens after all writes, so the
			// caller sees updated settings.
			DialogResult = DialogResult.OK;
		}

		// Codepage
		private void txtCodePage_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Only digits and backspace reach the text box. Any other key is marked handled and
			// dropped.
			if (e.KeyChar >= '0' && e.KeyChar <= '9' || e.KeyChar == '\b')
			{
				// do nothing
			}
			else
			{
				e.Handled = true;
			}
		}

		private void txtCodePage_TextChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void chkAskOverwrite_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void optDateOrg_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;		
		}

		private void optDateBackup_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void optDateRestore_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;		
		}

		private void chkLeaveAttr_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void chkDirAttr_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void chkDirAttrAsk_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void chkACL_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void chkLogfile_CheckedChanged(object sender, System.EventArgs e)
		{
			dirty = true;
			// The path box and browse button are usable only while logging is on.
			txtLogfile.Enabled = chkLogfile.Checked;
			cmdLogfile.Enabled = chkLogfile.Checked;
		}

		private void txtLogfile_TextChanged(object sender, System.EventArgs e)
		{
			dirty = true;
		}

		private void cmdLogfile_Click(object sender, System.EventArgs e)
		{
			// The browser opens at the current path. If it is cancelled the text stays as it was.
			// Accepting a path changes the text, which marks the form dirty through
			// txtLogfile_TextChanged.
			folderBrowser.SelectedPath = txtLogfile.Text;
			if (folderBrowser.ShowDialog() == DialogResult.OK)
			{
				txtLogfile.Text = folderBrowser.SelectedPath;
			}

		}


		/// <summary>
		/// Becomes true if any setting was changed
		/// </summary>
		public bool IsDirty
		{
			// Stays true once any control changed, even if it was changed back, and regardless of
			// whether Ok or Cancel closed the dialog.
			get
			{
				return dirty;
			}
		}
	}
}
