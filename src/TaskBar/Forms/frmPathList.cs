/*
 * Edits three path lists held in Settings.Instance: folders to back up, folders to exclude and
 * single files. The constructor copies each list into its ListBox. The Add and Remove buttons
 * change only the ListBoxes, through AddPath and RemoveSelected. OK replaces the contents of the
 * three Settings lists through CopyTo, Cancel writes nothing, and IsDirty reports whether an add
 * or remove took place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TaskBAR.Forms
{
	/// <summary>
	/// Dialog for the folders to back up, the folders to leave out and the single files.
	/// </summary>
	public class frmPathList : Form
	{
		/// <summary>
		/// Only a successful add or remove sets this flag, and the end of the constructor clears
		/// it.
		/// </summary>
		private bool dirty;

		private System.Windows.Forms.GroupBox grpPaths;
		private System.Windows.Forms.ListBox lstPaths;
		private System.Windows.Forms.Button cmdAddPaths;
		private System.Windows.Forms.Button cmdRemovePaths;
		private System.Windows.Forms.GroupBox grpExclude;
		private System.Windows.Forms.ListBox lstExclude;
		private System.Windows.Forms.Button cmdAddExclude;
		private System.Windows.Forms.Button cmdRemoveExclude;
		private System.Windows.Forms.GroupBox grpFiles;
		private System.Windows.Forms.ListBox lstFiles;
		private System.Windows.Forms.Button cmdAddFiles;
		private System.Windows.Forms.Button cmdRemoveFiles;
		private System.Windows.Forms.Button cmdOk;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
		private System.Windows.Forms.OpenFileDialog openFileDialog;
		private System.ComponentModel.Container components = null;

		public frmPathList()
		{
			InitializeComponent( );
			// The lists are copied in by ToArray, so edits in the ListBoxes do not reach Settings
			// until OK.
			this.lstPaths.Items.AddRange(Settings.Instance.PathList.ToArray());
			this.lstExclude.Items.AddRange(Settings.Instance.ExcludePathList.ToArray());
			this.lstFiles.Items.AddRange(Settings.Instance.SingleFileList.ToArray());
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
			this.grpPaths = new System.Windows.Forms.GroupBox();
			this.lstPaths = new System.Windows.Forms.ListBox();
			this.cmdAddPaths = new System.Windows.Forms.Button();
			this.cmdRemovePaths = new System.Windows.Forms.Button();
			this.grpExclude = new System.Windows.Forms.GroupBox();
			this.lstExclude = new System.Windows.Forms.ListBox();
			this.cmdAddExclude = new System.Windows.Forms.Button();
			this.cmdRemoveExclude = new System.Windows.Forms.Button();
			this.grpFiles = new System.Windows.Forms.GroupBox();
			this.lstFiles = new System.Windows.Forms.ListBox();
			this.cmdAddFiles = new System.Windows.Forms.Button();
			this.cmdRemoveFiles = new System.Windows.Forms.Button();
			this.cmdOk = new System.Windows.Forms.Button();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
			this.grpPaths.SuspendLayout();
			this.grpExclude.SuspendLayout();
			this.grpFiles.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpPaths
			// 
			this.grpPaths.Controls.Add(this.cmdRemovePaths);
			this.grpPaths.Controls.Add(this.cmdAddPaths);
			this.grpPaths.Controls.Add(this.lstPaths);
			this.grpPaths.Location = new System.Drawing.Point(8, 8);
			this.grpPaths.Name = "grpPaths";
			this.grpPaths.Size = new System.Drawing.Size(384, 120);
			this.grpPaths.TabIndex = 0;
			this.grpPaths.TabStop = false;
			this.grpPaths.Text = "Paths to back up:";
			// 
			// lstPaths
			// 
			this.lstPaths.Location = new System.Drawing.Point(8, 20);
			this.lstPaths.Name = "lstPaths";
			this.lstPaths.Size = new System.Drawing.Size(272, 95);
			this.lstPaths.TabIndex = 0;
			// 
			// cmdAddPaths
			// 
			this.cmdAddPaths.Location = new System.Drawing.Point(288, 20);
			this.cmdAddPaths.Name = "cmdAddPaths";
			this.cmdAddPaths.Size = new System.Drawing.Size(88, 24);
			this.cmdAddPaths.TabIndex = 1;
			this.cmdAddPaths.Text = "Add folder...";
			this.cmdAddPaths.Click += new System.EventHandler(this.cmdAddPaths_Click);
			// 
			// cmdRemovePaths
			// 
			this.cmdRemovePaths.Location = new System.Drawing.Point(288, 52);
			this.cmdRemovePaths.Name = "cmdRemovePaths";
			this.cmdRemovePaths.Size = new System.Drawing.Size(88, 24);
			this.cmdRemovePaths.TabIndex = 2;
			this.cmdRemovePaths.Text = "Remove";
			this.cmdRemovePaths.Click += new System.EventHandler(this.cmdRemovePaths_Click);
			// 
			// grpExclude
			// 
			this.grpExclude.Controls.Add(this.cmdRemoveExclude);
			this.grpExclude.Controls.Add(this.cmdAddExclude);
			this.grpExclude.Controls.Add(this.lstExclude);
			this.grpExclude.Location = new System.Drawing.Point(8, 136);
			this.grpExclude.Name = "grpExclude";
			this.grpExclude.Size = new System.Drawing.Size(384, 120);
			this.grpExclude.TabIndex = 1;
			this.grpExclude.TabStop = false;
			this.grpExclude.Text = "Excluded folders:";
			// 
			// lstExclude
			// 
			this.lstExclude.Location = new System.Drawing.Point(8, 20);
			this.lstExclude.Name = "lstExclude";
			this.lstExclude.Size = new System.Drawing.Size(272, 95);
			this.lstExclude.TabIndex = 0;
			// 
			// cmdAddExclude
			// 
			this.cmdAddExclude.Location = new System.Drawing.Point(288, 20);
			this.cmdAddExclude.Name = "cmdAddExclude";
			this.cmdAddExclude.Size = new System.Drawing.Size(88, 24);
			this.cmdAddExclude.TabIndex = 1;
			this.cmdAddExclude.Text = "Add folder...";
			this.cmdAddExclude.Click += new System.EventHandler(this.cmdAddExclude_Click);
			// 
			// cmdRemoveExclude
			// 
			this.cmdRemoveExclude.Location = new System.Drawing.Point(288, 52);
			this.cmdRemoveExclude.Name = "cmdRemoveExclude";
			this.cmdRemoveExclude.Size = new System.Drawing.Size(88, 24);
			this.cmdRemoveExclude.TabIndex = 2;
			this.cmdRemoveExclude.Text = "Remove";
			this.cmdRemoveExclude.Click += new System.EventHandler(this.cmdRemoveExclude_Click);
			// 
			// grpFiles
			// 
			this.grpFiles.Controls.Add(this.cmdRemoveFiles);
			this.grpFiles.Controls.Add(this.cmdAddFiles);
			this.grpFiles.Controls.Add(this.lstFiles);
			this.grpFiles.Location = new System.Drawing.Point(8, 264);
			this.grpFiles.Name = "grpFiles";
			this.grpFiles.Size = new System.Drawing.Size(384, 120);
			this.grpFiles.TabIndex = 2;
			this.grpFiles.TabStop = false;
			this.grpFiles.Text = "Single files:";
			// 
			// lstFiles
			// 
			this.lstFiles.Location = new System.Drawing.Point(8, 20);
			this.lstFiles.Name = "lstFiles";
			this.lstFiles.Size = new System.Drawing.Size(272, 95);
			this.lstFiles.TabIndex = 0;
			// 
			// cmdAddFiles
			// 
			this.cmdAddFiles.Location = new System.Drawing.Point(288, 20);
			this.cmdAddFiles.Name = "cmdAddFiles";
			this.cmdAddFiles.Size = new System.Drawing.Size(88, 24);
			this.cmdAddFiles.TabIndex = 1;
			this.cmdAddFiles.Text = "Add file...";
			this.cmdAddFiles.Click += new System.EventHandler(this.cmdAddFiles_Click);
			// 
			// cmdRemoveFiles
			// 
			this.cmdRemoveFiles.Location = new System.Drawing.Point(288, 52);
			this.cmdRemoveFiles.Name = "cmdRemoveFiles";
			this.cmdRemoveFiles.Size = new System.Drawing.Size(88, 24);
			this.cmdRemoveFiles.TabIndex = 2;
			this.cmdRemoveFiles.Text = "Remove";
			this.cmdRemoveFiles.Click += new System.EventHandler(this.cmdRemoveFiles_Click);
			// 
			// cmdOk
			// 
			this.cmdOk.Location = new System.Drawing.Point(224, 392);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.Size = new System.Drawing.Size(80, 24);
			this.cmdOk.TabIndex = 3;
			this.cmdOk.Text = "Ok";
			this.cmdOk.Click += new System.EventHandler(this.cmdOk_Click);
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(312, 392);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.Size = new System.Drawing.Size(80, 24);
			this.cmdCancel.TabIndex = 4;
			this.cmdCancel.Text = "Cancel";
			// 
			// openFileDialog
			// 
			this.openFileDialog.Title = "Add single file";
			// 
			// frmPathList
			// 
			this.AcceptButton = this.cmdOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(400, 424);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.cmdOk);
			this.Controls.Add(this.grpFiles);
			this.Controls.Add(this.grpExclude);
			this.Controls.Add(this.grpPaths);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmPathList";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Paths to backup";
			this.grpPaths.ResumeLayout(false);
			this.grpExclude.ResumeLayout(false);
			this.grpFiles.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Paths are kept lower-cased, as Settings.Load keeps them, and only once in a list.
		/// </summary>
		private void AddPath(ListBox list, string path)
		{
			path = path.ToLower();
			// Lowering the case before the check makes "C:\Data" and "c:\data" one entry. A path
			// already present is dropped and leaves dirty unchanged.
			if(!list.Items.Contains(path))
			{
				list.Items.Add(path);
				dirty = true;
			}
		}

		private void AddFolder(ListBox list)
		{
			// Cancelling the folder browser adds nothing.
			if(folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
				AddPath(list, folderBrowserDialog.SelectedPath);
		}

		private void RemoveSelected(ListBox list)
		{
			// With nothing selected the click does nothing, and otherwise only the selected item
			// is removed.
			if(list.SelectedIndex != -1)
			{
				list.Items.RemoveAt(list.SelectedIndex);
				dirty = true;
			}
		}

		private void CopyTo(ListBox list, List<string> target)
		{
			// The target is cleared first, so the Settings list ends with exactly the ListBox
			// items in display order, and an empty ListBox empties it. The string cast holds
			// because only strings are ever added.
			target.Clear();
			foreach(string path in list.Items)
				target.Add(path);
		}

		private void cmdAddPaths_Click(object sender, System.EventArgs e)
		{
			AddFolder(lstPaths);
		}

		private void cmdAddExclude_Click(object sender, System.EventArgs e)
		{
			AddFolder(lstExclude);
		}

		private void cmdAddFiles_Click(object sender, System.EventArgs e)
		{
			// Single files get the same lower-casing and duplicate check as folders.
			if(openFileDialog.ShowDialog(this) == DialogResult.OK)
				AddPath(lstFiles, openFileDialog.FileName);
		}

		private void cmdRemovePaths_Click(object sender, System.EventArgs e)
		{
			RemoveSelected(lstPaths);
		}

		private void cmdRemoveExclude_Click(object sender, System.EventArgs e)
		{
			RemoveSelected(lstExclude);
		}

		private void cmdRemoveFiles_Click(object sender, System.EventArgs e)
		{
			RemoveSelected(lstFiles);
		}

		private void cmdOk_Click(object sender, System.EventArgs e)
		{
			CopyTo(lstPaths, Settings.Instance.PathList);
			CopyTo(lstExclude, Settings.Instance.ExcludePathList);
			CopyTo(lstFiles, Settings.Instance.SingleFileList);
			// cmdOk has no designer DialogResult, so setting DialogResult here is what closes the
			// dialog.
			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Returns true if a path has been added or removed.
		/// </summary>
		public bool IsDirty
		{
			get { return dirty; }
		}
	}
}
