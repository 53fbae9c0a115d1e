/*
 * A dialog that lists backup files, or directory paths, in a details list view. With
 * BackupFileInfo entries and checkboxes shown, OK copies each row's check state back into the
 * entry's Include flag, which BackupJob.Save reads. The failed-files mode and the string-list
 * constructor instead make it a read-only list that OK closes.
 */
namespace TaskBAR.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class frmFiles : Form
    {
        private IContainer components = null;
        private Button cmdCancel;
        private Button cmdOk;
        private ColumnHeader colFile;
        private ColumnHeader colSize;
        private Panel pnlBottom;
        /// <summary>
        /// Null in directory mode, where rows carry no BackupFileInfo.
        /// </summary>
        private List<BackupFileInfo> list;
        private ListView lvFiles;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pnlBottom = new Panel();
            this.cmdCancel = new Button();
            this.cmdOk = new Button();
            this.lvFiles = new ListView();
            this.colFile = new ColumnHeader();
            this.colSize = new ColumnHeader();
            this.pnlBottom.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlBottom
            // 
            this.pnlBottom.Controls.Add(this.cmdCancel);
            this.pnlBottom.Controls.Add(this.cmdOk);
            this.pnlBottom.Dock = DockStyle.Bottom;
            this.pnlBottom.Location = new Point(0, 285);
            this.pnlBottom.Name = "pnlBottom";
            this.pnlBottom.Size = new Size(573, 49);
            this.pnlBottom.TabIndex = 0;
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = DialogResult.Cancel;
            this.cmdCancel.Location = new Point(93, 14);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(75, 23);
            this.cmdCancel.TabIndex = 1;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // cmdOk
            // 
            this.cmdOk.Location = new Point(12, 14);
            this.cmdOk.Name = "cmdOk";
            this.cmdOk.Size = new Size(75, 23);
            this.cmdOk.TabIndex = 0;
            this.cmdOk.Text = "OK";
            this.cmdOk.UseVisualStyleBackColor = true;
            this.cmdOk.Click += new EventHandler(this.cmdOk_Click);
            // 
            // lvFiles
            // 
            this.lvFiles.CheckBoxes = true;
            this.lvFiles.Columns.AddRange(new ColumnHeader[] {
            this.colFile,
            this.colSize});
            this.lvFiles.Dock = DockStyle.Fill;
            this.lvFiles.FullRowSelect = true;
            this.lvFiles.GridLines = true;
            this.lvFiles.Location = new Point(0, 0);
            this.lvFiles.Name = "lvFiles";
            this.lvFiles.Size = new Size(573, 285);
            this.lvFiles.TabIndex = 1;
            this.lvFiles.UseCompatibleStateImageBehavior = false;
            this.lvFiles.View = View.Details;
            this.lvFiles.ItemCheck += new ItemCheckEventHandler(this.lvFiles_ItemCheck);
            // 
            // colFile
            // 
            this.colFile.Text = "File";
            this.colFile.Width = 450;
            // 
            // colSize
            // 
            this.colSize.Text = "Size";
            this.colSize.TextAlign = HorizontalAlignment.Right;
            this.colSize.Width = 80;
            // 
            // frmFiles
            // 
            this.AcceptButton = this.cmdOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new Size(573, 334);
            this.Controls.Add(this.lvFiles);
            this.Controls.Add(this.pnlBottom);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(244, 147);
            this.Name = "frmFiles";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Show;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Files to backup";
            this.Resize += new EventHandler(this.frmFiles_Resize);
            this.VisibleChanged += new EventHandler(this.frmFiles_VisibleChanged);
            this.pnlBottom.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public frmFiles(List<BackupFileInfo> list, bool showFailedFiles)
        {
            this.InitializeComponent();
            this.list = list;

            foreach (BackupFileInfo bfi in list)
            {
                string[] s = { bfi.FI.FullName, FormatSize(bfi.FI.Length) };

                FileListViewItem lvi = new FileListViewItem(s);
                lvi.BFI = bfi;
                lvi.Checked = bfi.Include;

                // Oversized files are highlighted, and lvFiles_ItemCheck keeps them from being
                // checked.
                if (bfi.ToLarge) lvi.BackColor = Color.LightSalmon;

                lvFiles.Items.Add(lvi);
            }

            // Read-only mode: checkboxes and Cancel are hidden, and Escape maps to OK.
            if (showFailedFiles)
            {
                cmdCancel.Visible = false;
                lvFiles.CheckBoxes = false;
                CancelButton = cmdOk;
                Text = "Files that could not be backed up";
            }

        }

        public frmFiles(List<BackupFileInfo> list)
            : this(list, false)
        {
        }

        public frmFiles(List<string> list)
        {
            InitializeComponent();
            this.list = null;

            foreach (string fd in list)
            {
                string[] s = { fd };

                FileListViewItem lvi = new FileListViewItem(s);

                lvFiles.Items.Add(lvi);
            }

            cmdCancel.Visible = false;
            lvFiles.CheckBoxes = false;
            // Only the path column remains, so SetColumnWidth gives it the full width.
            lvFiles.Columns.RemoveAt(1);
            lvFiles.Columns[0].Text = "Directory";
            CancelButton = cmdOk;
            Text = "Directories that could not be scanned";
        }

        private string FormatSize(long fileSize)
        {
            // Sizes under 10 MB are shown in whole KB and larger ones in whole MB, truncated:
            // 5,000,000 bytes shows as 4,882 KB and 20,000,000 as 19 MB.
            if (fileSize < 1024) return fileSize.ToString("#,0") + " Bytes";
            if (fileSize < 1024 * 1024 * 10)
            {
                fileSize /= 1024;
                return fileSize.ToString("#,0") + " KB";
            }

            fileSize /= (1024 * 1024);
            return fileSize.ToString("#,0") + " MB";
        }

        private void frmFiles_Resize(object sender, EventArgs e)
        {
            SetColumnWidth();
        }

        private void SetColumnWidth()
        {
            // The path column takes whatever width the size column leaves. This runs on resize and
            // whenever the form becomes visible.
            if (lvFiles.Columns.Count > 1)
                lvFiles.Columns[0].Width = lvFiles.ClientSize.Width - lvFiles.Columns[1].Width;
            else
                lvFiles.Columns[0].Width = lvFiles.ClientSize.Width;
        }

        private void frmFiles_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible) SetColumnWidth();
        }

        private void cmdOk_Click(object sender, EventArgs e)
        {
            foreach (FileListViewItem lvi in lvFiles.Items)
            {
                // Rows without a BackupFileInfo, as in directory mode, are skipped.
                if (lvi.BFI != null) lvi.BFI.Include = lvi.Checked;
            }

            DialogResult = DialogResult.OK;
        }

        private void lvFiles_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            FileListViewItem lvi = lvFiles.Items[e.Index] as FileListViewItem;

            if ((lvi != null) && lvi.BFI.ToLarge)
            {
                // Setting the new value to Unchecked cancels any attempt to check an oversized
                // file.
                e.NewValue = CheckState.Unchecked;
            }
        }
    }
}
