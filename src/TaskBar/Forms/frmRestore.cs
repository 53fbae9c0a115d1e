/*
 * Shows a confirmation dialog before a restore. The constructor fills the labels and the version
 * list from the caller's values and enables the buttons to match them. The user may pick a version
 * or browse for another folder, and Restore closes the dialog with OK. Afterwards the caller reads
 * DestinationDir and VersionIndex, which come from the controls and so include any browsing done
 * here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace TaskBAR.Forms
{
	/// <summary>
	/// Dialog confirming a restore operation.
	/// </summary>
	public class frmRestore : Form
	{
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdRestore;
		private System.Windows.Forms.Label lblObjectCap;
		private System.Windows.Forms.Label lblNoOfFilesCap;
		private System.Windows.Forms.Label lblVersionCap;
		private System.Windows.Forms.Label lblObject;
		private System.Windows.Forms.Label lblNoOfFiles;
		private System.Windows.Forms.Label lblDestinationCap;
		private System.Windows.Forms.Label lblDestination;
		private System.Windows.Forms.ComboBox cbVersion;
		private System.Windows.Forms.Button cmdSetDestDir;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.ToolTip ttObject;
		private System.ComponentModel.IContainer components;

		public frmRestore( string objType, int noOfFiles, string[] versionList, int version, string destDir )
		{
			InitializeComponent( );

			// Object type
			if ( objType.Length > 40 )
			{
				// Long text is cut to its first 40 characters plus "...)", so a 50-character value
				// shows only 40 of them, while the tooltip below keeps the full text. objType must
				// not be null because its Length is read.
				lblObject.Text = objType.Substring( 0, 40 ) + "...)";
			}
			else
			{
				lblObject.Text = objType;
			}
			ttObject.SetToolTip( lblObject, objType );

			// Files
			lblNoOfFiles.Text = noOfFiles.ToString( );

			// Version list
			if ( versionList == null )
			{
				cbVersion.Enabled = false;
			}
			else
			{
				cbVersion.Items.AddRange( versionList );
				// An index outside the list leaves nothing selected, which VersionIndex then
				// reports as 0.
				if ( version >= 0 && version < cbVersion.Items.Count )
				{
					cbVersion.SelectedIndex = version;
				}
			}

			// Destination
			lblDestination.Text = destDir;
			ttObject.SetToolTip( lblDestination, destDir );
			
			// Enable/disable restore button
			cmdRestore.Enabled = noOfFiles > 0;
			// Browsing for another folder is offered only when a destination was passed in.
			cmdSetDestDir.Enabled = destDir != "";
		}

		/// <summary>
		/// Returns the destination directory.
		/// </summary>
		public string DestinationDir
		{
			// Trailing separators are stripped, so "C:\Restore\" is returned as "C:\Restore".
			get { return lblDestination.Text.TrimEnd( Path.DirectorySeparatorChar ); }
		}

		/// <summary>
		/// Returns the index of the versionlist.
		/// </summary>
		public int VersionIndex
		{
			get
			{
				if ( cbVersion.SelectedIndex < 0 )
				{
					return 0;
				}
				return cbVersion.SelectedIndex;
			}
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
			this.components = new System.ComponentModel.Container();
			this.cmdRestore = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.lblObjectCap = new System.Windows.Forms.Label();
			this.lblNoOfFilesCap = new System.Windows.Forms.Label();
			this.lblVersionCap = new System.Windows.Forms.Label();
			this.lblObject = new System.Windows.Forms.Label();
			this.lblNoOfFiles = new System.Windows.Forms.Label();
			this.cbVersion = new System.Windows.Forms.ComboBox();
			this.lblDestinationCap = new System.Windows.Forms.Label();
			this.lblDestination = new System.Windows.Forms.Label();
			this.cmdSetDestDir = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.ttObject = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// cmdRestore
			// 
			this.cmdRestore.Location = new System.Drawing.Point(232, 176);
			this.cmdRestore.Name = "cmdRestore";
			this.cmdRestore.Size = new System.Drawing.Size(88, 24);
			this.cmdRestore.TabIndex = 0;
			this.cmdRestore.Text = "Restore";
			this.cmdRestore.Click += new System.EventHandler(this.cmdRestore_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(336, 176);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(88, 24);
			this.cmdCancel.TabIndex = 1;
			this.cmdCancel.Text = "Cancel";
			// 
			// lblObjectCap
			// 
			this.lblObjectCap.AutoSize = true;
			this.lblObjectCap.Location = new System.Drawing.Point(16, 16);
			this.lblObjectCap.Name = "lblObjectCap";
			this.lblObjectCap.Size = new System.Drawing.Size(41, 13);
			this.lblObjectCap.TabIndex = 2;
			this.lblObjectCap.Text = "Object:";
			// 
			// lblNoOfFilesCap
			// 
			this.lblNoOfFilesCap.AutoSize = true;
			this.lblNoOfFilesCap.Location = new System.Drawing.Point(16, 48);
			this.lblNoOfFilesCap.Name = "lblNoOfFilesCap";
			this.lblNoOfFilesCap.Size = new System.Drawing.Size(105, 13);
			this.lblNoOfFilesCap.TabIndex = 3;
			this.lblNoOfFilesCap.Text = "Total number of files:";
			// 
			// lblVersionCap
			// 
			this.lblVersionCap.AutoSize = true;
			this.lblVersionCap.Location = new System.Drawing.Point(16, 80);
			this.lblVersionCap.Name = "lblVersionCap";
			this.lblVersionCap.Size = new System.Drawing.Size(45, 13);
			this.lblVersionCap.TabIndex = 4;
			this.lblVersionCap.Text = "Version:";
			// 
			// lblObject
			// 
			this.lblObject.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblObject.Location = new System.Drawing.Point(136, 16);
			this.lblObject.Name = "lblObject";
			this.lblObject.Size = new System.Drawing.Size(296, 16);
			this.lblObject.TabIndex = 5;
			this.lblObject.Text = "-";
			// 
			// lblNoOfFiles
			// 
			this.lblNoOfFiles.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblNoOfFiles.Location = new System.Drawing.Point(136, 48);
			this.lblNoOfFiles.Name = "lblNoOfFiles";
			this.lblNoOfFiles.Size = new System.Drawing.Size(112, 16);
			this.lblNoOfFiles.TabIndex = 6;
			this.lblNoOfFiles.Text = "0";
			// 
			// cbVersion
			// 
			this.cbVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.cbVersion.Location = new System.Drawing.Point(136, 80);
			this.cbVersion.Name = "cbVersion";
			this.cbVersion.Size = new System.Drawing.Size(296, 21);
			this.cbVersion.TabIndex = 7;
			// 
			// lblDestinationCap
			// 
			this.lblDestinationCap.AutoSize = true;
			this.lblDestinationCap.Location = new System.Drawing.Point(16, 112);
			this.lblDestinationCap.Name = "lblDestinationCap";
			this.lblDestinationCap.Size = new System.Drawing.Size(63, 13);
			this.lblDestinationCap.TabIndex = 8;
			this.lblDestinationCap.Text = "Destination:";
			// 
			// lblDestination
			// 
			this.lblDestination.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblDestination.Location = new System.Drawing.Point(136, 112);
			this.lblDestination.Name = "lblDestination";
			this.lblDestination.Size = new System.Drawing.Size(264, 48);
			this.lblDestination.TabIndex = 9;
			this.lblDestination.Text = "-";
			// 
			// cmdSetDestDir
			// 
			this.cmdSetDestDir.Location = new System.Drawing.Point(408, 112);
			this.cmdSetDestDir.Name = "cmdSetDestDir";
			this.cmdSetDestDir.Size = new System.Drawing.Size(22, 20);
			this.cmdSetDestDir.TabIndex = 10;
			this.cmdSetDestDir.Text = "...";
			this.cmdSetDestDir.Click += new System.EventHandler(this.cmdSetDestDir_Click);
			// 
			// frmRestore
			// 
			this.AcceptButton = this.cmdRestore;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(442, 216);
			this.Controls.Add(this.cmdSetDestDir);
			this.Controls.Add(this.lblDestination);
			this.Controls.Add(this.lblDestinationCap);
			this.Controls.Add(this.cbVersion);
			this.Controls.Add(this.lblNoOfFiles);
			this.Controls.Add(this.lblObject);
			this.Controls.Add(this.lblVersionCap);
			this.Controls.Add(this.lblNoOfFilesCap);
			this.Controls.Add(this.lblObjectCap);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdRestore);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmRestore";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Restore?";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void cmdRestore_Click(object sender, System.EventArgs e)
		{
			// Setting DialogResult closes the modal dialog. Cancel needs no handler because its
			// button already carries DialogResult.Cancel.
			DialogResult = DialogResult.OK;
		}

		private void cmdSetDestDir_Click(object sender, System.EventArgs e)
		{
			folderBrowserDialog.Description = "Select the folder under which the selected files should be restored.";
			folderBrowserDialog.SelectedPath = lblDestination.Text;
			folderBrowserDialog.ShowNewFolderButton = true;
			// Only an accepted choice of an existing folder replaces the label, so cancelling
			// keeps the earlier destination.
			if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK
				&& Directory.Exists(folderBrowserDialog.SelectedPath))
			{
				lblDestination.Text = folderBrowserDialog.SelectedPath;
			} 
		}
	}
}
