/*
 * Main window of a backup and restore tool. It keeps a catalog of which backup archives hold which
 * versions of each file, shows that catalog as a tree, and runs backup, restore, rebuild, verify
 * and undo against a target folder. A catalog text file is read into the flat catalog list by
 * LoadCatalogue and ParseLine, and BuildTree turns that list into FileTreeNode roots: one per
 * configured path, plus an "unknown" root for entries that fit no configured path. From then on
 * the tree is the live state, and SaveCatalogue writes it back to disk. Settings come from the
 * shared Settings.Instance, loaded from a set file whose location is remembered in the current
 * user's registry. Long commands disable the controls with SetControlsEnabled and pump messages so
 * their progress windows can be cancelled.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;

namespace TaskBAR
{
	/// <summary>
	/// Everything here runs on the UI thread. Long operations stay responsive only because they
	/// call Application.DoEvents or the throttled DoEvents helper, so a handler can be re-entered
	/// while a command is still running unless SetControlsEnabled(false) has been called first.
	/// </summary>
	public class frmMain : System.Windows.Forms.Form
	{
        /// <summary>
        /// These values are the TaskIdx numbers the Taskbar control reports for its three task
        /// entries. TASK_ID_NOTHING arrives only in hover events, where it clears the status text.
        /// TASK_ID_RESTORE_SELECTION is also passed to taskbar.Enable and Disable to follow the
        /// tree selection.
        /// </summary>
        private const int TASK_ID_NOTHING = -1, TASK_ID_INC_BACKUP = 0, TASK_ID_FULL_BACKUP = 1, TASK_ID_RESTORE_SELECTION = 2;
		/// <summary>
		/// Caption of the root that holds catalog entries whose base path is not configured. Nodes
		/// under it keep their full path as their text, so their AbsolutePath starts with this
		/// caption and a separator. Restore and the detail view strip that prefix by removing
		/// Length + 1 characters.
		/// </summary>
		public static string UNKNOWN_NODE_CAPTION = "unknown";

        /// <summary>
        /// Running count of every DoEvents(long) call over the life of the form. It is never reset,
        /// so throttling depends on the counter's absolute value rather than on the current loop.
        /// </summary>
        private long eventCounter;
		/// <summary>
		/// Folder and name of the set file that was last loaded or saved. The constructor empties
		/// both when the startup load fails, and frmMain_Closed writes them back to the registry as
		/// they are.
		/// </summary>
		private string lastSetPath = "", lastSetFile = "";
        /// <summary>
        /// Raw progress units behind the status bar. The bar shows 100 * progVal / progMax, so it
        /// always works as a percentage whatever unit progMax was given in.
        /// </summary>
        private long progMax, progVal;
        /// <summary>
        /// Key handed to backup jobs, archive listers and decompressors. It is replaced by a fresh
        /// Key when the user forgets it, and it may be replaced by the key that CheckEncryptionKey
        /// returns.
        /// </summary>
        private Key currentKey = new Key();
		/// <summary>
		/// Non-null only while CommandBackup runs. ParseDir and CheckFilter read it, so they must
		/// only run inside a backup after the job has been created.
		/// </summary>
		private BackupJob currentBackupJob;
		/// <summary>
		/// Flat list of catalog entries, filled by LoadCatalogue or CommandRebuildCatalog and
		/// consumed by BuildTree. Later changes go to the tree, not to this list.
		/// </summary>
		private List<CatalogFile> catalog = new List<CatalogFile>();
        /// <summary>
        /// Splash window created in the constructor. BuildTree and LoadCatalogue report their
        /// current task to it, and the progress helpers copy the bar's percentage into it while it
        /// is visible.
        /// </summary>
        private TaskBAR.Forms.frmSplash splashScreen;
        /// <summary>
        /// Set to each configured root just before ParseDir walks it during a backup scan.
        /// </summary>
        private string basePath;

        private System.Windows.Forms.TreeView tvCatalog;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ListBox lstVersions;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel pnlRightMain;
        private System.Windows.Forms.Panel pnlUpperMain;
        private System.Windows.Forms.Panel pnlDetail;
        private System.Windows.Forms.ImageList imlTask;
        private System.Windows.Forms.FolderBrowserDialog folderBrowser;
        private System.Windows.Forms.OpenFileDialog openKeyDialog;
        private System.Windows.Forms.SaveFileDialog saveKeyDialog;
        private System.Windows.Forms.OpenFileDialog openSetDialog;
        private System.Windows.Forms.SaveFileDialog saveSetDialog;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblVersionDisk;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private System.Windows.Forms.StatusStrip sbMain;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private System.Windows.Forms.ToolStripProgressBar pgStatus;
        private System.Windows.Forms.Panel pnlTasks;
        private Taskbar taskbar;
        private System.Windows.Forms.MenuStrip mnuStripMain;
        private System.Windows.Forms.ToolStripMenuItem mnuFile;
        private System.Windows.Forms.ToolStripMenuItem mnuFileLoad;
        private System.Windows.Forms.ToolStripMenuItem mnuBackup;
        private System.Windows.Forms.ToolStripMenuItem mnuRestore;
        private System.Windows.Forms.ToolStripMenuItem mnuEncryption;
        private System.Windows.Forms.ToolStripMenuItem mnuHelp;
        private System.Windows.Forms.ToolStripMenuItem mnuFileSave;
        private System.Windows.Forms.ToolStripMenuItem mnuFileSaveAs;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem mnuFileTarget;
        private System.Windows.Forms.ToolStripMenuItem mnuFileSettings;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem mnuFileDeleteCatalog;
        private System.Windows.Forms.ToolStripMenuItem mnuFileRebuild;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem mnuFileExit;
        private System.Windows.Forms.ToolStripMenuItem mnuBackupDo;
        private System.Windows.Forms.ToolStripMenuItem mnuBackupFull;
        private System.Windows.Forms.ToolStripMenuItem mnuBackupPaths;
        private System.Windows.Forms.ToolStripMenuItem mnuBackupFilter;
        private System.Windows.Forms.ToolStripMenuItem mnuRestoreSel;
        private System.Windows.Forms.ToolStripMenuItem mnuRestoreAll;
        private System.Windows.Forms.ToolStripMenuItem mnuEncryptionLoadFile;
        private System.Windows.Forms.ToolStripMenuItem mnuEncryptionLoadPw;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem mnuEncryptionGenerateKey;
        private System.Windows.Forms.ToolStripMenuItem mnuEncryptionSettings;
        private System.Windows.Forms.ToolStripMenuItem mnuHelpAbout;
        private System.Windows.Forms.ToolStripMenuItem mnuHelpLink;
        private System.Windows.Forms.ContextMenuStrip mnuCtxRestore;
        private System.Windows.Forms.ToolStripMenuItem mnuCtxRestoreVersion;
        private System.Windows.Forms.ContextMenuStrip mnuContext;
        private System.Windows.Forms.ToolStripMenuItem mnuContextRestore;
        private System.Windows.Forms.ToolStripSeparator mnuContextSpacer;
        private System.Windows.Forms.ToolStripMenuItem mnuContextAddPath;
        private System.Windows.Forms.ToolStripMenuItem mnuContextDeletePath;
        private System.Windows.Forms.ToolStripMenuItem mnuEncryptionForgetKey;
        private System.Windows.Forms.ToolStripMenuItem mnuFileVerify;
        private System.Windows.Forms.ToolStripMenuItem mnuFileRefresh;
        private System.Windows.Forms.ToolStripMenuItem mnuContextOpen;
        private System.Windows.Forms.ToolStripMenuItem mnuCtxRestoreOpen;
        private System.Windows.Forms.ToolStripMenuItem mnuBackupUndo;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.OpenFileDialog openLogDialog;
        /// <summary>
        /// Container that owns the image lists and context menus created in InitializeComponent;
        /// Dispose releases it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        
	    /// <summary>
	    /// The order matters here. InitializeComponent must run before the splash and the set load,
	    /// because LoadSet writes the window caption. The catalog itself is not loaded here but
	    /// later in frmMain_VisibleChanged.
	    /// </summary>
	    public frmMain()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Show splash screen
            splashScreen = new TaskBAR.Forms.frmSplash();
            // Pumping messages once lets the splash window paint before the blocking registry and
            // settings work begins.
            splashScreen.Show();
            Application.DoEvents();

			// Find last program settings
			RegistrySettings rs = new RegistrySettings(Registry.CurrentUser, "Software/DALSALIN/TaskBAR");
			// Defaults apply when the registry has no entry: the executable's folder with a
			// trailing separator, and config.xml.
			lastSetPath = rs.ReadValue("", "SetPath", GetAppDir());
			lastSetFile = rs.ReadValue("", "SetFile", "config.xml");

			// Load last used config
			if(!File.Exists(Path.Combine(lastSetPath, lastSetFile)) || !LoadSet(Path.Combine(lastSetPath, lastSetFile)))
			{
				// Reached when the remembered set file is missing or LoadSet fails; the
				// missing-file case skips LoadSet through short-circuit evaluation. Clearing both
				// fields makes the next close store empty values, so the failed path is not tried
				// again.
				lastSetFile = "";
				lastSetPath = "";
			}
		}

		/// <summary>
		/// Standard dispose pattern: managed components are released only when disposing is true,
		/// and the base class handles the rest in both cases.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.imlTask = new System.Windows.Forms.ImageList(this.components);
            this.pnlRightMain = new System.Windows.Forms.Panel();
            this.pnlUpperMain = new System.Windows.Forms.Panel();
            this.tvCatalog = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.pnlDetail = new System.Windows.Forms.Panel();
            this.lblVersionDisk = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblType = new System.Windows.Forms.Label();
            this.lstVersions = new System.Windows.Forms.ListBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.panel5 = new System.Windows.Forms.Panel();
            this.pnlTasks = new System.Windows.Forms.Panel();
            this.taskbar = new TaskBAR.Taskbar();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.openKeyDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveKeyDialog = new System.Windows.Forms.SaveFileDialog();
            this.openSetDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveSetDialog = new System.Windows.Forms.SaveFileDialog();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.sbMain = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.pgStatus = new System.Windows.Forms.ToolStripProgressBar();
            this.mnuStripMain = new System.Windows.Forms.MenuStrip();
            this.mnuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileSave = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFileTarget = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFileDeleteCatalog = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileRebuild = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileVerify = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuFileRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuFileExit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBackup = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBackupDo = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBackupFull = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBackupUndo = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuBackupPaths = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuBackupFilter = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRestoreSel = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRestoreAll = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEncryption = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEncryptionLoadFile = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEncryptionLoadPw = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEncryptionGenerateKey = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEncryptionForgetKey = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEncryptionSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelpAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHelpLink = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCtxRestore = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuCtxRestoreVersion = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCtxRestoreOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuContextRestore = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContextOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContextSpacer = new System.Windows.Forms.ToolStripSeparator();
            this.mnuContextAddPath = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContextDeletePath = new System.Windows.Forms.ToolStripMenuItem();
            this.openLogDialog = new System.Windows.Forms.OpenFileDialog();
            this.pnlRightMain.SuspendLayout();
            this.pnlUpperMain.SuspendLayout();
            this.pnlDetail.SuspendLayout();
            this.panel5.SuspendLayout();
            this.pnlTasks.SuspendLayout();
            this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.sbMain.SuspendLayout();
            this.mnuStripMain.SuspendLayout();
            this.mnuCtxRestore.SuspendLayout();
            this.mnuContext.SuspendLayout();
            this.SuspendLayout();
            // 
            // imlTask
            // 
            this.imlTask.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imlTask.ImageStream")));
            this.imlTask.TransparentColor = System.Drawing.Color.Transparent;
            this.imlTask.Images.SetKeyName(0, "");
            this.imlTask.Images.SetKeyName(1, "");
            this.imlTask.Images.SetKeyName(2, "");
            this.imlTask.Images.SetKeyName(3, "");
            this.imlTask.Images.SetKeyName(4, "");
            this.imlTask.Images.SetKeyName(5, "");
            this.imlTask.Images.SetKeyName(6, "");
            this.imlTask.Images.SetKeyName(7, "");
            this.imlTask.Images.SetKeyName(8, "");
            // 
            // pnlRightMain
            // 
            this.pnlRightMain.Controls.Add(this.pnlUpperMain);
            this.pnlRightMain.Controls.Add(this.splitter2);
            this.pnlRightMain.Controls.Add(this.pnlDetail);
            this.pnlRightMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlRightMain.Location = new System.Drawing.Point(128, 0);
            this.pnlRightMain.Name = "pnlRightMain";
            this.pnlRightMain.Size = new System.Drawing.Size(685, 384);
            this.pnlRightMain.TabIndex = 3;
            // 
            // pnlUpperMain
            // 
            this.pnlUpperMain.Controls.Add(this.tvCatalog);
            this.pnlUpperMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlUpperMain.Location = new System.Drawing.Point(0, 0);
            this.pnlUpperMain.Name = "pnlUpperMain";
            this.pnlUpperMain.Size = new System.Drawing.Size(685, 298);
            this.pnlUpperMain.TabIndex = 3;
            // 
            // tvCatalog
            // 
            this.tvCatalog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvCatalog.ImageIndex = 0;
            this.tvCatalog.ImageList = this.imageList;
            this.tvCatalog.Location = new System.Drawing.Point(0, 0);
            this.tvCatalog.Name = "tvCatalog";
            this.tvCatalog.SelectedImageIndex = 0;
            this.tvCatalog.Size = new System.Drawing.Size(685, 298);
            this.tvCatalog.TabIndex = 0;
            this.tvCatalog.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvCatalog_AfterSelect);
            this.tvCatalog.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tvCatalog_MouseDown);
            this.tvCatalog.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.tvCatalog_AfterExpand);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "");
            this.imageList.Images.SetKeyName(1, "");
            this.imageList.Images.SetKeyName(2, "folder.ico");
            this.imageList.Images.SetKeyName(3, "folder_open.ico");
            this.imageList.Images.SetKeyName(4, "folder_missing.ico");
            this.imageList.Images.SetKeyName(5, "folder_open_missing.ico");
            this.imageList.Images.SetKeyName(6, "file_unknown.ico");
            this.imageList.Images.SetKeyName(7, "file_unknown.ico");
            this.imageList.Images.SetKeyName(8, "file.ico");
            this.imageList.Images.SetKeyName(9, "file.ico");
            this.imageList.Images.SetKeyName(10, "file_missing.ico");
            this.imageList.Images.SetKeyName(11, "file_missing.ico");
            this.imageList.Images.SetKeyName(12, "");
            this.imageList.Images.SetKeyName(13, "root.ico");
            // 
            // splitter2
            // 
            this.splitter2.Cursor = System.Windows.Forms.Cursors.HSplit;
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter2.Location = new System.Drawing.Point(0, 298);
            this.splitter2.MinExtra = 80;
            this.splitter2.MinSize = 80;
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(685, 6);
            this.splitter2.TabIndex = 2;
            this.splitter2.TabStop = false;
            // 
            // pnlDetail
            // 
            this.pnlDetail.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlDetail.Controls.Add(this.lblVersionDisk);
            this.pnlDetail.Controls.Add(this.label2);
            this.pnlDetail.Controls.Add(this.lblVersion);
            this.pnlDetail.Controls.Add(this.lblType);
            this.pnlDetail.Controls.Add(this.lstVersions);
            this.pnlDetail.Controls.Add(this.label4);
            this.pnlDetail.Controls.Add(this.label3);
            this.pnlDetail.Controls.Add(this.label1);
            this.pnlDetail.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlDetail.Location = new System.Drawing.Point(0, 304);
            this.pnlDetail.Name = "pnlDetail";
            this.pnlDetail.Size = new System.Drawing.Size(685, 80);
            this.pnlDetail.TabIndex = 1;
            // 
            // lblVersionDisk
            // 
            this.lblVersionDisk.Location = new System.Drawing.Point(144, 56);
            this.lblVersionDisk.Name = "lblVersionDisk";
            this.lblVersionDisk.Size = new System.Drawing.Size(136, 16);
            this.lblVersionDisk.TabIndex = 9;
            this.lblVersionDisk.Text = "-";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(8, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(104, 16);
            this.label2.TabIndex = 8;
            this.label2.Text = "Version on disk:";
            // 
            // lblVersion
            // 
            this.lblVersion.Location = new System.Drawing.Point(144, 32);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(136, 16);
            this.lblVersion.TabIndex = 7;
            this.lblVersion.Text = "-";
            // 
            // lblType
            // 
            this.lblType.Location = new System.Drawing.Point(144, 8);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(136, 16);
            this.lblType.TabIndex = 5;
            this.lblType.Text = "-";
            // 
            // lstVersions
            // 
            this.lstVersions.Location = new System.Drawing.Point(352, 8);
            this.lstVersions.Name = "lstVersions";
            this.lstVersions.Size = new System.Drawing.Size(248, 56);
            this.lstVersions.TabIndex = 4;
            this.lstVersions.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lstVersions_MouseDown);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(288, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(64, 16);
            this.label4.TabIndex = 3;
            this.label4.Text = "Versions:";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(8, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(136, 16);
            this.label3.TabIndex = 2;
            this.label3.Text = "Latest version in backup:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Type:";
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.pnlRightMain);
            this.panel5.Controls.Add(this.pnlTasks);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(813, 384);
            this.panel5.TabIndex = 5;
            // 
            // pnlTasks
            // 
            this.pnlTasks.BackColor = System.Drawing.Color.White;
            this.pnlTasks.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlTasks.Controls.Add(this.taskbar);
            this.pnlTasks.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlTasks.Location = new System.Drawing.Point(0, 0);
            this.pnlTasks.Name = "pnlTasks";
            this.pnlTasks.Padding = new System.Windows.Forms.Padding(5);
            this.pnlTasks.Size = new System.Drawing.Size(128, 384);
            this.pnlTasks.TabIndex = 1;
            // 
            // taskbar
            // 
            this.taskbar.BackColor = System.Drawing.Color.White;
            this.taskbar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.taskbar.ImageList = this.imlTask;
            this.taskbar.Location = new System.Drawing.Point(5, 5);
            this.taskbar.Name = "taskbar";
            this.taskbar.Size = new System.Drawing.Size(114, 370);
            this.taskbar.TabIndex = 0;
            this.taskbar.VerticalSpace = 10;
            this.taskbar.TaskHoover += new TaskBAR.TaskHoover(this.taskbar_TaskHoover);
            this.taskbar.TaskClicked += new TaskBAR.TaskClicked(this.taskbar_TaskClickedEvent);
            // 
            // openKeyDialog
            // 
            this.openKeyDialog.DefaultExt = "key";
            this.openKeyDialog.Filter = "Key files (*.key)|*.key|All files (*.*)|*.*";
            this.openKeyDialog.Title = "Load key from file";
            // 
            // saveKeyDialog
            // 
            this.saveKeyDialog.DefaultExt = "key";
            this.saveKeyDialog.Filter = "Key files (*.key)|*.key|All files (*.*)|*.*";
            this.saveKeyDialog.Title = "Save new key to file";
            // 
            // openSetDialog
            // 
            this.openSetDialog.DefaultExt = "xml";
            this.openSetDialog.Filter = "Set files (*.xml)|*.xml|All files (*.*)|*.*";
            this.openSetDialog.Title = "Open backup & restore set";
            // 
            // saveSetDialog
            // 
            this.saveSetDialog.DefaultExt = "xml";
            this.saveSetDialog.Filter = "Set files (*.xml)|*.xml|All files (*.*)|*.*";
            this.saveSetDialog.Title = "Save backup & restore set";
            // 
            // toolStripContainer1
            // 
            // 
            // toolStripContainer1.BottomToolStripPanel
            // 
            this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.sbMain);
            // 
            // toolStripContainer1.ContentPanel
            // 
            this.toolStripContainer1.ContentPanel.AutoScroll = true;
            this.toolStripContainer1.ContentPanel.Controls.Add(this.panel5);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(813, 384);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(813, 430);
            this.toolStripContainer1.TabIndex = 7;
            this.toolStripContainer1.Text = "toolStripContainer1";
            // 
            // toolStripContainer1.TopToolStripPanel
            // 
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.mnuStripMain);
            // 
            // sbMain
            // 
            this.sbMain.Dock = System.Windows.Forms.DockStyle.None;
            this.sbMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.pgStatus});
            this.sbMain.Location = new System.Drawing.Point(0, 0);
            this.sbMain.Name = "sbMain";
            this.sbMain.Size = new System.Drawing.Size(813, 22);
            this.sbMain.TabIndex = 7;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = false;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(696, 17);
            this.lblStatus.Spring = true;
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pgStatus
            // 
            this.pgStatus.Name = "pgStatus";
            this.pgStatus.Size = new System.Drawing.Size(100, 16);
            this.pgStatus.Value = 50;
            // 
            // mnuStripMain
            // 
            this.mnuStripMain.Dock = System.Windows.Forms.DockStyle.None;
            this.mnuStripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.mnuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFile,
            this.mnuBackup,
            this.mnuRestore,
            this.mnuEncryption,
            this.mnuHelp});
            this.mnuStripMain.Location = new System.Drawing.Point(0, 0);
            this.mnuStripMain.Name = "mnuStripMain";
            this.mnuStripMain.Size = new System.Drawing.Size(813, 24);
            this.mnuStripMain.TabIndex = 0;
            this.mnuStripMain.Text = "menuStrip1";
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFileLoad,
            this.mnuFileSave,
            this.mnuFileSaveAs,
            this.toolStripMenuItem1,
            this.mnuFileTarget,
            this.mnuFileSettings,
            this.toolStripMenuItem2,
            this.mnuFileDeleteCatalog,
            this.mnuFileRebuild,
            this.mnuFileVerify,
            this.mnuFileRefresh,
            this.toolStripMenuItem3,
            this.mnuFileExit});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Size = new System.Drawing.Size(37, 20);
            this.mnuFile.Text = "&File";
            // 
            // mnuFileLoad
            // 
            this.mnuFileLoad.Image = global::TaskBAR.Properties.Resources.openHS;
            this.mnuFileLoad.Name = "mnuFileLoad";
            this.mnuFileLoad.ShortcutKeyDisplayString = "";
            this.mnuFileLoad.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O)));
            this.mnuFileLoad.Size = new System.Drawing.Size(264, 22);
            this.mnuFileLoad.Text = "&Load backup && restore set...";
            this.mnuFileLoad.Click += new System.EventHandler(this.mnuFileLoad_Click);
            // 
            // mnuFileSave
            // 
            this.mnuFileSave.Image = global::TaskBAR.Properties.Resources.saveHS;
            this.mnuFileSave.Name = "mnuFileSave";
            this.mnuFileSave.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.mnuFileSave.Size = new System.Drawing.Size(264, 22);
            this.mnuFileSave.Text = "&Save backup && restore set";
            this.mnuFileSave.Click += new System.EventHandler(this.mnuFileSave_Click);
            // 
            // mnuFileSaveAs
            // 
            this.mnuFileSaveAs.Name = "mnuFileSaveAs";
            this.mnuFileSaveAs.Size = new System.Drawing.Size(264, 22);
            this.mnuFileSaveAs.Text = "Save backup && restore set as...";
            this.mnuFileSaveAs.Click += new System.EventHandler(this.mnuFileSaveAs_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(261, 6);
            // 
            // mnuFileTarget
            // 
            this.mnuFileTarget.Name = "mnuFileTarget";
            this.mnuFileTarget.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.T)));
            this.mnuFileTarget.Size = new System.Drawing.Size(264, 22);
            this.mnuFileTarget.Text = "Set &target media...";
            this.mnuFileTarget.Click += new System.EventHandler(this.mnuFileTarget_Click);
            // 
            // mnuFileSettings
            // 
            this.mnuFileSettings.Image = global::TaskBAR.Properties.Resources.PropertiesHS;
            this.mnuFileSettings.Name = "mnuFileSettings";
            this.mnuFileSettings.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.G)));
            this.mnuFileSettings.Size = new System.Drawing.Size(264, 22);
            this.mnuFileSettings.Text = "&General settings...";
            this.mnuFileSettings.Click += new System.EventHandler(this.mnuFileSettings_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(261, 6);
            // 
            // mnuFileDeleteCatalog
            // 
            this.mnuFileDeleteCatalog.Image = global::TaskBAR.Properties.Resources.DeleteFolderHS;
            this.mnuFileDeleteCatalog.Name = "mnuFileDeleteCatalog";
            this.mnuFileDeleteCatalog.Size = new System.Drawing.Size(264, 22);
            this.mnuFileDeleteCatalog.Text = "&Delete catalog...";
            this.mnuFileDeleteCatalog.Click += new System.EventHandler(this.mnuFileDeleteCatalog_Click);
            // 
            // mnuFileRebuild
            // 
            this.mnuFileRebuild.Image = global::TaskBAR.Properties.Resources.Book_openHS;
            this.mnuFileRebuild.Name = "mnuFileRebuild";
            this.mnuFileRebuild.Size = new System.Drawing.Size(264, 22);
            this.mnuFileRebuild.Text = "&Rebuild catalog from media...";
            this.mnuFileRebuild.Click += new System.EventHandler(this.mnuFileRebuild_Click);
            // 
            // mnuFileVerify
            // 
            this.mnuFileVerify.Name = "mnuFileVerify";
            this.mnuFileVerify.Size = new System.Drawing.Size(264, 22);
            this.mnuFileVerify.Text = "&Verify archive integrity...";
            this.mnuFileVerify.Click += new System.EventHandler(this.mnuFileVerify_Click);
            // 
            // mnuFileRefresh
            // 
            this.mnuFileRefresh.Name = "mnuFileRefresh";
            this.mnuFileRefresh.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.mnuFileRefresh.Size = new System.Drawing.Size(264, 22);
            this.mnuFileRefresh.Text = "Re&fresh view";
            this.mnuFileRefresh.Click += new System.EventHandler(this.mnuFileRefresh_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(261, 6);
            // 
            // mnuFileExit
            // 
            this.mnuFileExit.Name = "mnuFileExit";
            this.mnuFileExit.Size = new System.Drawing.Size(264, 22);
            this.mnuFileExit.Text = "E&xit";
            this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
            // 
            // mnuBackup
            // 
            this.mnuBackup.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuBackupDo,
            this.mnuBackupFull,
            this.mnuBackupUndo,
            this.toolStripMenuItem5,
            this.mnuBackupPaths,
            this.mnuBackupFilter});
            this.mnuBackup.Name = "mnuBackup";
            this.mnuBackup.Size = new System.Drawing.Size(58, 20);
            this.mnuBackup.Text = "&Backup";
            // 
            // mnuBackupDo
            // 
            this.mnuBackupDo.Image = global::TaskBAR.Properties.Resources.compareversionsHS;
            this.mnuBackupDo.Name = "mnuBackupDo";
            this.mnuBackupDo.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.B)));
            this.mnuBackupDo.Size = new System.Drawing.Size(247, 22);
            this.mnuBackupDo.Text = "Do incremental &backup...";
            this.mnuBackupDo.Click += new System.EventHandler(this.mnuBackupDo_Click);
            // 
            // mnuBackupFull
            // 
            this.mnuBackupFull.Image = global::TaskBAR.Properties.Resources.Web;
            this.mnuBackupFull.Name = "mnuBackupFull";
            this.mnuBackupFull.Size = new System.Drawing.Size(247, 22);
            this.mnuBackupFull.Text = "Do &full backup...";
            this.mnuBackupFull.Click += new System.EventHandler(this.mnuBackupFull_Click);
            // 
            // mnuBackupUndo
            // 
            this.mnuBackupUndo.Name = "mnuBackupUndo";
            this.mnuBackupUndo.Size = new System.Drawing.Size(247, 22);
            this.mnuBackupUndo.Text = "&Undo backup...";
            this.mnuBackupUndo.Click += new System.EventHandler(this.mnuBackupUndo_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(244, 6);
            // 
            // mnuBackupPaths
            // 
            this.mnuBackupPaths.Name = "mnuBackupPaths";
            this.mnuBackupPaths.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.P)));
            this.mnuBackupPaths.Size = new System.Drawing.Size(247, 22);
            this.mnuBackupPaths.Text = "Set &paths to backup...";
            this.mnuBackupPaths.Click += new System.EventHandler(this.mnuBackupPaths_Click);
            // 
            // mnuBackupFilter
            // 
            this.mnuBackupFilter.Image = global::TaskBAR.Properties.Resources.Filter2HS;
            this.mnuBackupFilter.Name = "mnuBackupFilter";
            this.mnuBackupFilter.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.mnuBackupFilter.Size = new System.Drawing.Size(247, 22);
            this.mnuBackupFilter.Text = "&Filter...";
            this.mnuBackupFilter.Click += new System.EventHandler(this.mnuBackupFilter_Click);
            // 
            // mnuRestore
            // 
            this.mnuRestore.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRestoreSel,
            this.mnuRestoreAll});
            this.mnuRestore.Name = "mnuRestore";
            this.mnuRestore.Size = new System.Drawing.Size(58, 20);
            this.mnuRestore.Text = "&Restore";
            // 
            // mnuRestoreSel
            // 
            this.mnuRestoreSel.Image = global::TaskBAR.Properties.Resources.Edit_UndoHS;
            this.mnuRestoreSel.Name = "mnuRestoreSel";
            this.mnuRestoreSel.Size = new System.Drawing.Size(172, 22);
            this.mnuRestoreSel.Text = "Restore &selection...";
            this.mnuRestoreSel.Click += new System.EventHandler(this.mnuRestoreSel_Click);
            // 
            // mnuRestoreAll
            // 
            this.mnuRestoreAll.Name = "mnuRestoreAll";
            this.mnuRestoreAll.Size = new System.Drawing.Size(172, 22);
            this.mnuRestoreAll.Text = "Restore &all...";
            this.mnuRestoreAll.Click += new System.EventHandler(this.mnuRestoreAll_Click);
            // 
            // mnuEncryption
            // 
            this.mnuEncryption.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEncryptionLoadFile,
            this.mnuEncryptionLoadPw,
            this.toolStripMenuItem4,
            this.mnuEncryptionGenerateKey,
            this.mnuEncryptionForgetKey,
            this.mnuEncryptionSettings});
            this.mnuEncryption.Name = "mnuEncryption";
            this.mnuEncryption.Size = new System.Drawing.Size(76, 20);
            this.mnuEncryption.Text = "&Encryption";
            // 
            // mnuEncryptionLoadFile
            // 
            this.mnuEncryptionLoadFile.Image = global::TaskBAR.Properties.Resources.openHS;
            this.mnuEncryptionLoadFile.Name = "mnuEncryptionLoadFile";
            this.mnuEncryptionLoadFile.Size = new System.Drawing.Size(212, 22);
            this.mnuEncryptionLoadFile.Text = "Load key from &file...";
            this.mnuEncryptionLoadFile.Click += new System.EventHandler(this.mnuEncryptionLoadFile_Click);
            // 
            // mnuEncryptionLoadPw
            // 
            this.mnuEncryptionLoadPw.Image = global::TaskBAR.Properties.Resources.HTMLPasswordHS;
            this.mnuEncryptionLoadPw.Name = "mnuEncryptionLoadPw";
            this.mnuEncryptionLoadPw.Size = new System.Drawing.Size(212, 22);
            this.mnuEncryptionLoadPw.Text = "Load key from &password...";
            this.mnuEncryptionLoadPw.Click += new System.EventHandler(this.mnuEncryptionLoadPw_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(209, 6);
            // 
            // mnuEncryptionGenerateKey
            // 
            this.mnuEncryptionGenerateKey.Image = global::TaskBAR.Properties.Resources.ProtectSubdocumentHS;
            this.mnuEncryptionGenerateKey.Name = "mnuEncryptionGenerateKey";
            this.mnuEncryptionGenerateKey.Size = new System.Drawing.Size(212, 22);
            this.mnuEncryptionGenerateKey.Text = "Generate &new key file...";
            this.mnuEncryptionGenerateKey.Click += new System.EventHandler(this.mnuEncryptionGenerateKey_Click);
            // 
            // mnuEncryptionForgetKey
            // 
            this.mnuEncryptionForgetKey.Enabled = false;
            this.mnuEncryptionForgetKey.Name = "mnuEncryptionForgetKey";
            this.mnuEncryptionForgetKey.Size = new System.Drawing.Size(212, 22);
            this.mnuEncryptionForgetKey.Text = "For&get current key";
            this.mnuEncryptionForgetKey.Click += new System.EventHandler(this.mnuEncryptionForgetKey_Click);
            // 
            // mnuEncryptionSettings
            // 
            this.mnuEncryptionSettings.Image = global::TaskBAR.Properties.Resources.ProtectFormHS;
            this.mnuEncryptionSettings.Name = "mnuEncryptionSettings";
            this.mnuEncryptionSettings.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.E)));
            this.mnuEncryptionSettings.Size = new System.Drawing.Size(212, 22);
            this.mnuEncryptionSettings.Text = "&Settings...";
            this.mnuEncryptionSettings.Click += new System.EventHandler(this.mnuEncryptionSettings_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuHelpAbout,
            this.mnuHelpLink});
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Size = new System.Drawing.Size(44, 20);
            this.mnuHelp.Text = "&Help";
            // 
            // mnuHelpAbout
            // 
            this.mnuHelpAbout.Image = global::TaskBAR.Properties.Resources.Help;
            this.mnuHelpAbout.Name = "mnuHelpAbout";
            this.mnuHelpAbout.ShortcutKeys = System.Windows.Forms.Keys.F1;
            this.mnuHelpAbout.Size = new System.Drawing.Size(214, 22);
            this.mnuHelpAbout.Text = "&About...";
            this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
            // 
            // mnuHelpLink
            // 
            this.mnuHelpLink.Image = global::TaskBAR.Properties.Resources.HomeHS;
            this.mnuHelpLink.Name = "mnuHelpLink";
            this.mnuHelpLink.Size = new System.Drawing.Size(214, 22);
            this.mnuHelpLink.Text = "Task:BAR at SourceForge...";
            this.mnuHelpLink.Click += new System.EventHandler(this.mnuHelpLink_Click);
            // 
            // mnuCtxRestore
            // 
            this.mnuCtxRestore.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCtxRestoreVersion,
            this.mnuCtxRestoreOpen});
            this.mnuCtxRestore.Name = "mnuCtxRestore";
            this.mnuCtxRestore.Size = new System.Drawing.Size(224, 48);
            // 
            // mnuCtxRestoreVersion
            // 
            this.mnuCtxRestoreVersion.Image = global::TaskBAR.Properties.Resources.Edit_UndoHS;
            this.mnuCtxRestoreVersion.Name = "mnuCtxRestoreVersion";
            this.mnuCtxRestoreVersion.Size = new System.Drawing.Size(223, 22);
            this.mnuCtxRestoreVersion.Text = "Restore version...";
            this.mnuCtxRestoreVersion.Click += new System.EventHandler(this.mnuCtxRestoreVersion_Click);
            // 
            // mnuCtxRestoreOpen
            // 
            this.mnuCtxRestoreOpen.Name = "mnuCtxRestoreOpen";
            this.mnuCtxRestoreOpen.Size = new System.Drawing.Size(223, 22);
            this.mnuCtxRestoreOpen.Text = "Open version from archive...";
            this.mnuCtxRestoreOpen.Click += new System.EventHandler(this.mnuCtxRestoreOpen_Click);
            // 
            // mnuContext
            // 
            this.mnuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuContextRestore,
            this.mnuContextOpen,
            this.mnuContextSpacer,
            this.mnuContextAddPath,
            this.mnuContextDeletePath});
            this.mnuContext.Name = "mnuContext";
            this.mnuContext.Size = new System.Drawing.Size(195, 98);
            // 
            // mnuContextRestore
            // 
            this.mnuContextRestore.Image = global::TaskBAR.Properties.Resources.Edit_UndoHS;
            this.mnuContextRestore.Name = "mnuContextRestore";
            this.mnuContextRestore.Size = new System.Drawing.Size(194, 22);
            this.mnuContextRestore.Text = "&Restore latest version...";
            this.mnuContextRestore.Click += new System.EventHandler(this.mnuContextRestore_Click);
            // 
            // mnuContextOpen
            // 
            this.mnuContextOpen.Name = "mnuContextOpen";
            this.mnuContextOpen.Size = new System.Drawing.Size(194, 22);
            this.mnuContextOpen.Text = "&Open from archive...";
            this.mnuContextOpen.Click += new System.EventHandler(this.mnuContextOpen_Click);
            // 
            // mnuContextSpacer
            // 
            this.mnuContextSpacer.Name = "mnuContextSpacer";
            this.mnuContextSpacer.Size = new System.Drawing.Size(191, 6);
            // 
            // mnuContextAddPath
            // 
            this.mnuContextAddPath.Image = global::TaskBAR.Properties.Resources.NewFolderHS;
            this.mnuContextAddPath.Name = "mnuContextAddPath";
            this.mnuContextAddPath.Size = new System.Drawing.Size(194, 22);
            this.mnuContextAddPath.Text = "&Add path...";
            this.mnuContextAddPath.Click += new System.EventHandler(this.mnuContextAddPath_Click);
            // 
            // mnuContextDeletePath
            // 
            this.mnuContextDeletePath.Image = global::TaskBAR.Properties.Resources.DeleteFolderHS;
            this.mnuContextDeletePath.Name = "mnuContextDeletePath";
            this.mnuContextDeletePath.Size = new System.Drawing.Size(194, 22);
            this.mnuContextDeletePath.Text = "&Delete path";
            this.mnuContextDeletePath.Click += new System.EventHandler(this.mnuContextDeletePath_Click);
            // 
            // openLogDialog
            // 
            this.openLogDialog.DefaultExt = "btl";
            this.openLogDialog.Filter = "Backup transaction logfiles (*.btl)|*.btl|All files (*.*)|*.*";
            this.openLogDialog.Title = "Open backup transaction logfile";
            // 
            // frmMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(813, 430);
            this.Controls.Add(this.toolStripContainer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mnuStripMain;
            this.Name = "frmMain";
            this.Text = "Task:BAR";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.Closed += new System.EventHandler(this.frmMain_Closed);
            this.VisibleChanged += new System.EventHandler(this.frmMain_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.pnlRightMain.ResumeLayout(false);
            this.pnlUpperMain.ResumeLayout(false);
            this.pnlDetail.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.pnlTasks.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.sbMain.ResumeLayout(false);
            this.sbMain.PerformLayout();
            this.mnuStripMain.ResumeLayout(false);
            this.mnuStripMain.PerformLayout();
            this.mnuCtxRestore.ResumeLayout(false);
            this.mnuContext.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms and its common dialogs, such as the folder browser, need a single-threaded
		/// apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.EnableVisualStyles();
			// The constructor, with its splash screen and set load, runs in full before the
			// message loop starts.
			Application.Run(new frmMain());
		}

		/// <summary>
		/// Runs after the constructor, so Settings.Instance already holds the loaded set when the
		/// encryption menu is enabled. Each registry value falls back to the form's current bound
		/// when the value is absent.
		/// </summary>
		private void frmMain_Load(object sender, System.EventArgs e)
		{
			// Get windows state
			RegistrySettings rs = new RegistrySettings(Registry.CurrentUser, "Software/DALSALIN/TaskBAR");
			// Bounds are read back exactly as they were stored. frmMain_Closed writes them only in
			// the Normal window state, so maximized or minimized bounds never come back here.
			this.Left = rs.ReadValue("", "Left", this.Left);
			this.Top = rs.ReadValue("", "Top", this.Top);
			this.Width = rs.ReadValue("", "Width", this.Width);
			this.Height = rs.ReadValue("", "Height", this.Height);

            // Enabling encryption features
            mnuEncryption.Enabled = Settings.Instance.EnableEncryption;
		}

		/// <summary>
		/// Returns true once the set loads, after setting the zip code page and the caption. Only
		/// TaskBARException is caught and shown; any other exception passes to the caller.
		/// </summary>
		private bool LoadSet(string setFile)
		{
			try
			{
				// Load config
				Settings.Instance.Load(setFile);

                // Set code page for entry naming
                ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = Settings.Instance.CodePage;

				// Make window caption
				MakeWindowCaption();

				// The code page is a static SharpZipLib setting, so it governs entry-name encoding
				// for every zip operation that follows, not only those of this set.
				return true;
			}
			catch(TaskBARException err)
			{
				MessageBox.Show(this, 
					"An error occured while loading the configuration file. " + err.Message,
					this.Text,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
			}
			return false;
		}

		// Function called when a backup starts
		private void CommandBackup(bool incremental)
		{
			// Logging
			Logger log = new Logger(LogAction.Backup);
			// CommandBackup first checks the target path, the temporary path and the key, and
			// returns early if any check fails. Then it scans the configured paths into a new
			// BackupJob, lets the user confirm in frmBackupStatus, and saves the job. On success
			// it adds each included file's archive to the tree and saves the catalog; on a cancel
			// or failure it rolls back through the job's transaction log. The controls are
			// re-enabled and the job cleared on every path that gets past the key check.
			log.Write(LogClass.Info, "Initializing backup...");

			// Check target dir
			string targetPath = Settings.Instance.Target.GetTargetPath();
			// An empty target path counts as missing, so nothing is scanned or written without a
			// real target folder.
			if(targetPath == "" || !Directory.Exists(targetPath))
			{
				log.Write(LogClass.Error, "Target path not found, cannot start backup: " + targetPath);
				MessageBox.Show(this, 
					"Target path not found, cannot start backup:\n\n" + targetPath,
					this.Text,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return;
			}

			// Check temporary dir
			if(Settings.Instance.Target.tempPath != "" && !Directory.Exists(Settings.Instance.Target.tempPath))
			{
				// Reached only when a temporary path is configured but absent; an empty tempPath
				// passes the check.
				log.Write(LogClass.Error, "Temporary path not found, cannot start backup: " + Settings.Instance.Target.tempPath);
				MessageBox.Show(this, 
					"Temporary path not found, cannot start backup:\n\n" + Settings.Instance.Target.tempPath,
					this.Text,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return;
			}

			// Check encryption key
			if(!CheckEncryptionKey())
			{
				// CheckEncryptionKey has already shown a message box when a key was missing, so
				// this branch only logs.
				log.Write(LogClass.Error, "No valid key is currently loaded. Encryption behaviours implicitly require a key.");
				return;
			}

            // Disable main menu
            SetControlsEnabled(false);

			// Create backup job
			currentBackupJob = new BackupJob(Settings.Instance.Target, incremental, currentKey, Settings.Instance.LeaveArchiveBit);

			// Scan paths
			Cursor = Cursors.WaitCursor;
			lblStatus.Text = " Scanning...";
			ShowStatusProgress();
			TaskBAR.Forms.frmProgress frm = new TaskBAR.Forms.frmProgress("Scanning...");
			frm.Owner = this;
			// Centers the progress window over the main form. For example, Left 100, Width 800 and
			// a 300-pixel window give 100 + (800 - 300) / 2 = 350.
			frm.Left = Left + (Width - frm.Width) / 2;
			frm.Top = Top + (Height - frm.Height) / 2;
			frm.Show();
			log.Write(LogClass.Info, "Scanning...");
            // Configured paths that do not exist are skipped without a log entry. ParseDir's
            // return count is not used here; the job collects the prepared files itself.
            foreach (string pathToScan in Settings.Instance.PathList) 
			{
                if (Directory.Exists(pathToScan))
				{
					basePath = pathToScan;
                    ParseDir(pathToScan, frm, log);
                    Application.DoEvents();
                    // Cancel is checked after each root as well as inside ParseDir, so a cancel
                    // stops the scan at the next check.
                    if (frm.Cancel) break;
                }
            }
            // Single files are added only when the scan was not cancelled. They go straight to
            // PrepareFile without CheckFilter, so extension, size, attribute and archive-bit
            // filters do not apply to them.
            if (!frm.Cancel)
            {
				// Add single files
                foreach (string singleFile in Settings.Instance.SingleFileList)
				{
                    if (File.Exists(singleFile))
                    {
                        frm.AddFile();
                        currentBackupJob.PrepareFile(new FileInfo(singleFile));
                    }
					else
					{
						log.Write(LogClass.Warning, "Single file missing: " + singleFile);
					}
                }
			}
			frm.Close();

			// Start backup
			Cursor = Cursors.Default;
			HideStatusProgress();
			// A cancelled scan ends here before any archive is written, so there is nothing to
			// roll back.
			if(frm.Cancel)
			{
				log.Write(LogClass.Warning, "Backup cancelled.");
				lblStatus.Text = " Backup cancelled.";
			}
			else
			{
				// Display list of failed directories
				if (currentBackupJob.FailedDirectories.Count > 0)
				{
					// Directories recorded by ParseDir after an access denial are offered for
					// viewing. Answering No still lets the backup go on without them.
					DialogResult r = MessageBox.Show(
						this,
						"Some directories could not be read due to missing access permission. Files in these directories will not be backed up. Do you want to see a list of these directories?",
						"Access denied",
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1
						);
					if (r == DialogResult.Yes)
					{
						TaskBAR.Forms.frmFiles frmFiles = new TaskBAR.Forms.frmFiles(currentBackupJob.FailedDirectories);
						frmFiles.ShowDialog();
					}
				}

				// Display status/settings window for backup
				lblStatus.Text = " Scanning done, start backup now?";
				// The status dialog works on the same job and key. Its OK result starts the
				// backup, and its Encryption, Verify and IsDirty values are read below.
				TaskBAR.Forms.frmBackupStatus frmBu = new TaskBAR.Forms.frmBackupStatus(currentBackupJob, currentKey);
				if(frmBu.ShowDialog() == DialogResult.OK)
				{
					Cursor = Cursors.WaitCursor;
					lblStatus.Text = " Backing up...";

					// Create and show progress window
					log.Write(LogClass.Info, "Starting backup...");
					// The progress maximum is the number of prepared files. Excluded entries still
					// count toward it, because the whole PreparedFiles list is passed.
					TaskBAR.Forms.frmProgress frmP = new TaskBAR.Forms.frmProgress(currentBackupJob.PreparedFiles.Count);
					frmP.Owner = this;
					frmP.Left = Left + (Width - frmBu.Width) / 2;
					frmP.Top = Top + (Height - frmBu.Height) / 2;
					frmP.Show();

					// Start backup
					bool failed = false;
					try
					{
						// The encryption choice comes from the status dialog, not from the
						// settings directly.
						currentBackupJob.Save(frmP, frmBu.Encryption);
					}
					catch(Exception err)
					{
						// A failure that Save does not handle, such as a full target, is shown and
						// then rolled back like a cancel.
						failed = true;
						log.Write(LogClass.Error, "Backup failed: " + err.Message);
						MessageBox.Show(this,
							"An exception occurred while backing up:\r\n\r\n" + err.Message,
							"Backup error",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
					}

					// Rebuild catalog if job was neither canceled nor failed
					if(!frmP.Cancel && !failed)
					{
                        // Display list of files that could not be backed up
                        if (currentBackupJob.FailedFiles.Count > 0)
                        {
                            DialogResult r = MessageBox.Show(
                                this,
                                "Some files could not be opened and were therefore not backed up. Do you want to see a list of these files?",
                                "Some files were not backed up",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Error,
                                MessageBoxDefaultButton.Button1
                                );
                            if (r == DialogResult.Yes)
                            {
                                TaskBAR.Forms.frmFiles frmFiles = new TaskBAR.Forms.frmFiles(currentBackupJob.FailedFiles, true);
                                frmFiles.ShowDialog();
                            }
                        }

						// Update catalog
						log.Write(LogClass.Info, "Backup done, updating catalog...");
						lblStatus.Text = " Updating catalog....";
						Application.DoEvents();
						// Only entries marked Include get a new version in the tree, each under
						// the archive name the job recorded for it.
						foreach(BackupFileInfo bfi in currentBackupJob.PreparedFiles)
						{
							if(bfi.Include)
								UpdateFileInCatalog(bfi.FI, bfi.ArchiveName);
						}
						lblStatus.Text = " Saving catalog....";
						Application.DoEvents();
						log.Write(LogClass.Info, "Catalog up to date.");
						log.Write(LogClass.Info, "Saving catalog...");
						// The updated tree is written to the catalog file right away, rather than
						// only when the window closes.
						SaveCatalogue();
						log.Write(LogClass.Info, "Catalog save.");

						// Perform integrity test
						if(frmBu.Verify)
						{
							lblStatus.Text = " Verifying backup...";
							Application.DoEvents();
							// Verification runs only when the status dialog asked for it, and only
							// after the catalog has been saved.
							if(!currentBackupJob.VerifyBackups())
							{
								MessageBox.Show("Error verify!");
							}
							else
							{
								lblStatus.Text = " Ok, verified.";
							}
						}
						else
						{
							lblStatus.Text = " Ok.";
						}
					}
					else
					{
						// Cancel and failure share this path. autoRollback true undoes through the
						// job's transaction log without the closing confirmation messages of a
						// manual undo.
						frmP.Close();
						log.Write(LogClass.Warning, "Backup cancelled.");
						lblStatus.Text = " Backup cancelled, rollback...";
						Application.DoEvents();
						CommandUndoBackup(currentBackupJob.TransactionLog, true);
						lblStatus.Text = " Backup cancelled.";
					}
					frmP.Close();
					frmP = null;
					Cursor = Cursors.Default;
				}
				else
				{
					log.Write(LogClass.Warning, "Backup cancelled.");
					lblStatus.Text = " Backup cancelled.";
				}
				// Runs whether the user confirmed or cancelled the backup, so changes made in the
				// status dialog are never lost from the modified flag.
				if(frmBu.IsDirty)
				{
					Settings.Instance.Modified = true;
					MakeWindowCaption();
				}
			}

            // Enable main menu
            SetControlsEnabled(true);
			// Clearing the job marks the end of the backup for ParseDir and CheckFilter. The
			// refresh with forceCheck false then updates the tree icons.
			currentBackupJob = null;

			// Update TreeView
			CommandRefresh(false);
		}

		/// <summary>
		/// Builds a Behaviours object on currentKey. When its check passes, the key it exposes
		/// becomes currentKey and the Forget menu follows that key's validity. A
		/// MissingKeyException shows a message and returns false; a check that simply fails also
		/// returns false, with no message.
		/// </summary>
		private bool CheckEncryptionKey()
		{
			Behaviours b = new Behaviours(currentKey);
			try
			{
				if(b.CheckEncryptionKey())
				{
					// The key returned by Behaviours replaces the current one, so a key it
					// supplies or changes is used by the backup that follows.
					currentKey = b.EncryptionKey;
					mnuEncryptionForgetKey.Enabled = currentKey.IsValid;
					return true;
				}
			}
			catch(MissingKeyException)
			{
				MessageBox.Show(this,
					"No valid key is currently loaded. Encryption behaviours implicitly require a key.",
					this.Text,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}

			return false;
		}

        /// <summary>
        /// Used in pairs around long commands. The encryption menu comes back only when the
        /// settings allow encryption, the same rule as frmMain_Load.
        /// </summary>
        private void SetControlsEnabled(bool enabled)
        {
            mnuFile.Enabled = enabled;
            mnuBackup.Enabled = enabled;
            mnuRestore.Enabled = enabled;
            mnuEncryption.Enabled = enabled && Settings.Instance.EnableEncryption;
            mnuHelp.Enabled = enabled;
            tvCatalog.Enabled = enabled;
            lstVersions.Enabled = enabled;
            taskbar.Enabled = enabled;
        }

		/// <summary>
		/// Recursively scans one directory and returns how many files passed CheckFilter in it and
		/// below. For example, a folder with three files, two of which pass, and one subfolder
		/// holding one passing file returns 3. An excluded directory returns 0 at once, so nothing
		/// beneath it is scanned.
		/// </summary>
		private int ParseDir(string dir, TaskBAR.Forms.frmProgress frm, Logger log)
		{
            // The exclusion check compares the lower-cased path by exact match against
            // ExcludePathList, so entries there only match in lower case.
            int j = 0;

            // Exit on excluded paths
            if (Settings.Instance.ExcludePathList.IndexOf(dir.ToLower()) != -1) return j;
            
            // Get frame progress update
			frm.AddPath();
			// Pumping once per directory lets the progress window's cancel button take effect
			// during deep scans.
			Application.DoEvents();
            
            // Check cancel
            if (frm.Cancel) return j;

			DirectoryInfo di = new DirectoryInfo(dir);
            // Directories
			try
			{
				// Subdirectories are visited before the files of this directory. Hidden or system
				// subdirectories are entered only when the matching setting allows them.
				foreach (DirectoryInfo d in di.GetDirectories())
				{
					// Check attributes
					if ((d.Attributes & System.IO.FileAttributes.Hidden) == 0 || Settings.Instance.HiddenFiles)
						if ((d.Attributes & System.IO.FileAttributes.System) == 0 || Settings.Instance.SystemFiles)
							j += ParseDir(d.FullName, frm, log);
				}
			}
			catch(UnauthorizedAccessException)
			{
				// Directory and file listing are tried separately, so both can fail for the same
				// folder. The Contains check records the folder once, while both failures are
				// still logged.
				if(!currentBackupJob.FailedDirectories.Contains(di.FullName))
					currentBackupJob.FailedDirectories.Add(di.FullName);
				log.Write(LogClass.Error, "Access denied to directory: " + di.FullName);
			}
			// Files
            try
            {
                // Every file counts toward the progress window, whether or not it passes the
                // filter.
                foreach (FileInfo f in di.GetFiles())
                {
                    frm.AddFile();
                    // Check filter
                    if (CheckFilter(f))
                    {
                        currentBackupJob.PrepareFile(f);
                        j ++;
                    }
                    // Cancel is checked after each file, and the partial count is returned at
                    // once.
                    if (frm.Cancel) return j;
                }
            }
            catch (UnauthorizedAccessException)
            {
				if(!currentBackupJob.FailedDirectories.Contains(di.FullName))
					currentBackupJob.FailedDirectories.Add(di.FullName);
				log.Write(LogClass.Error, "Access denied to files in directory: " + di.FullName);
            }

            return j;
		}

		/// <summary>
		/// Returns false for the first rule a file breaks. ExcludedExtensions is a
		/// semicolon-separated list: with "tmp;bak;", the file a.BAK gives ".BAK", then "bak", and
		/// ";bak;" is found in ";tmp;bak;". The last list entry only matches when a semicolon
		/// follows it.
		/// </summary>
		private bool CheckFilter(FileInfo fi)
		{
			// Check extension
			if(fi.Extension != "" && (";" + Settings.Instance.ExcludedExtensions).IndexOf(";" + fi.Extension.Remove(0,1).ToLower() + ";") != -1)
				return false;
			// Check file size
			if(Settings.Instance.FilterSize && fi.Length > (long)Settings.Instance.MaxAllowedSize * 1024 * 1024)
				return false;
			// Check attributes
			if((fi.Attributes & System.IO.FileAttributes.Hidden) != 0 && !Settings.Instance.HiddenFiles)
				return false;
			// MaxAllowedSize is in megabytes and is cast to long before the multiplication; a
			// value of 2 gives a limit of 2,097,152 bytes.
			if((fi.Attributes & System.IO.FileAttributes.System) != 0 && !Settings.Instance.SystemFiles)
				return false;
			// An incremental backup takes only files whose Archive attribute is set. A full backup
			// ignores the attribute.
			if((fi.Attributes & System.IO.FileAttributes.Archive) == 0 && currentBackupJob.Incremental)
				return false;
			// Check excluded files
			foreach(string s in Settings.Instance.ExcludedFiles)
				if(s.ToLower() == fi.FullName.ToLower())
					return false;

			return true;
		}

		/// <summary>
		/// Used by undo. It drops one archive from a file's history and removes the file node once
		/// no versions remain. Parent directory nodes are left in place, and a file not in the tree
		/// is ignored.
		/// </summary>
		private void RemoveFileVersionFromCatalog(FileInfo fileInfo, string archiveName)
		{
			FileTreeNode ftn = FileInCatalog(fileInfo);
			if(ftn != null)
			{
				ftn.RemoveVersion(archiveName);
				// A history emptied by the removal means no archive holds this file any more, so
				// its node goes.
				if(ftn.HistoryList.Count == 0)
					ftn.Remove();
			}
		}

		/// <summary>
		/// A file already in the tree gets one more version. A new file is placed under the first
		/// root whose text plus a separator starts its full path: root C:\data and file
		/// C:\data\docs\a.txt give docs\a.txt below that root. Without such a root, the full path
		/// goes to the unknown root.
		/// </summary>
		private void UpdateFileInCatalog(FileInfo fileInfo, string archiveName)
		{
			FileTreeNode ftn = FileInCatalog(fileInfo);
			if(ftn != null)
			{
				// File exists in Tree
				ftn.AddVersion(archiveName);
			}
			else
			{
				// File is new
				// Create base paths
				foreach(FileTreeNode node in tvCatalog.Nodes)
				{
					// The separator stops a root such as "C:\data" from taking "C:\data2\x.txt".
					if(fileInfo.FullName.ToLower().StartsWith(node.Text.ToLower() + Path.DirectorySeparatorChar))
					{
						// Length + 1 skips the root text and the separator after it.
						AddFileToTree(node.Nodes, fileInfo.FullName.Substring(node.Text.Length+1), null, archiveName);
						return;
					}
				}
				// No base node found (same base dir, but may have been removed from settings),
				// add to unknown root.
				AddFileToTree(null, fileInfo.FullName, null, archiveName);
			}
		}

		/// <summary>
		/// Searches the whole tree by the file's full path; returns null when there is no leaf for
		/// it.
		/// </summary>
		private FileTreeNode FileInCatalog(FileInfo fi)
		{
			return ScanNodeCollection(tvCatalog.Nodes, fi.FullName);
		}

		/// <summary>
		/// Walks down the tree, removing each matched node's text from the front of the name.
		/// Searching C:\data\docs\a.txt: root C:\data matches as a prefix, leaving docs\a.txt; node
		/// docs leaves a.txt; leaf a.txt matches exactly. Matching ignores case. The first ordinary
		/// node that matches as a prefix decides the result, and the unknown root, whose children
		/// hold full paths, is searched without removing anything.
		/// </summary>
		private FileTreeNode ScanNodeCollection(TreeNodeCollection tnc, string fileName)
		{
			foreach(FileTreeNode node in tnc)
			{
				bool isExactFileMatch = fileName.ToLower() == node.Text.ToLower();
				// The trailing separator stops a root such as "C:\data" from matching
				// "C:\data2\x.txt".
				bool isStartOfDir = fileName.ToLower().StartsWith(node.Text.ToLower() + Path.DirectorySeparatorChar);
				if(isExactFileMatch || isStartOfDir || node.IsUnknownRoot)
				{
					// A node without children only counts as a hit if the whole remaining name
					// matches. A prefix match on a leaf returns null; an empty unknown root is
					// passed over.
					if(node.Nodes.Count == 0)
					{
						if(isExactFileMatch)
							return node;
						else if(!node.IsUnknownRoot)
							return null;
					}
					else
					{
						// The unknown root's children carry full paths, so the name is passed down
						// unchanged for it.
						if(!node.IsUnknownRoot)
							fileName = fileName.Remove(0, node.Text.Length + 1);
						// A miss below the unknown root goes on with the roots after it.
						FileTreeNode found = ScanNodeCollection(node.Nodes, fileName);
						// A null from an ordinary prefix match ends the search, because no other
						// sibling can start with the same folder name plus a separator.
						if(found != null || !node.IsUnknownRoot)
							return found;
					}
				}
				else
				{
					if(fileName.IndexOf(Path.DirectorySeparatorChar) == -1 && node.Nodes.Count == 0 && fileName.ToLower() == node.Text.ToLower())
					{
						return node;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds the tree from the catalog list. CommandDeleteCatalog(false) first resets the
		/// tree to one empty root per configured path and logs a catalog deletion. Each entry then
		/// goes to the root with the same base path, ignoring case, or to the unknown root.
		/// </summary>
		private void BuildTree()
		{
			lblStatus.Text = " Building tree...";
            splashScreen.Task = "Building tree...";
			ShowStatusProgress(catalog.Count);
			Application.DoEvents();
			// The reset drops every node, including the unknown root, which GetUnknownRootNode
			// recreates on demand below.
			CommandDeleteCatalog(false);
			foreach(CatalogFile catFile in catalog)
			{
				UpdateStatusProgressInc();
				if(catFile.basePath == "" || catFile.basePath == UNKNOWN_NODE_CAPTION)
				{
                    // Entries without a base path become a single leaf under the unknown root,
                    // with no directory nodes between. Image 6 is the file image index used for
                    // every file leaf.
                    FileTreeNode child = new FileTreeNode(catFile.relPath, 6, catFile.historyList);
					GetUnknownRootNode().Nodes.Add(child);
				}
				else
				{
					bool rootFound = false;
					foreach(FileTreeNode node in tvCatalog.Nodes)
					{
						// Root texts come from the configured paths, so a catalog saved with
						// different letter case still finds its root.
						if(node.Text.ToLower() == catFile.basePath.ToLower())
						{
							AddFileToTree(node.Nodes, catFile.relPath, catFile.historyList, "");
							rootFound = true;
							break;
						}
					}
					// An entry whose basePath matches no root goes to the unknown root with its
					// full path, as the entries of a removed path do.
					if(!rootFound)
						AddFileToTree(null, catFile.basePath + Path.DirectorySeparatorChar + catFile.relPath, catFile.historyList, "");
				}
			}
			HideStatusProgress();
			lblStatus.Text = " Done.";
			Application.DoEvents();
		}

		private FileTreeNode GetUnknownRootNode()
		{
			foreach(FileTreeNode node in tvCatalog.Nodes)
			{
				if(node.IsUnknownRoot)
					return node;
			}
            // Created lazily and added after the existing roots. Image 12 is the index also used
            // for configured roots.
            FileTreeNode ftn = new FileTreeNode(UNKNOWN_NODE_CAPTION, 12);
			ftn.IsUnknownRoot = true;
			tvCatalog.Nodes.Add(ftn);
			return ftn;
		}

		/// <summary>
		/// Unlike GetUnknownRootNode, this check never creates the node, so SynchronizePathList can
		/// test for it without side effects.
		/// </summary>
		private bool ExistsUnknownRootNode()
		{
			foreach(FileTreeNode node in tvCatalog.Nodes)
			{
				if(node.IsUnknownRoot)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Adds one file leaf below tnc. Each folder in relPath becomes a lower-cased directory
		/// node, found or created, and the leaf goes into the last one: docs\sub\a.txt gives docs,
		/// then sub, then leaf a.txt. A null tnc means the unknown root, where the whole path stays
		/// one leaf. A leaf is always appended without checking for one already there, so callers
		/// must check first.
		/// </summary>
		private void AddFileToTree(TreeNodeCollection tnc, string relPath, ArrayList historyList, string archiveName)
		{
			bool forceUnknown = tnc == null;
			if(forceUnknown)
				tnc = GetUnknownRootNode().Nodes;

			// Detect new subdir and call recursively
			int idx = relPath.IndexOf(Path.DirectorySeparatorChar);
			// No splitting happens under the unknown root, because its leaves keep separators in
			// their text.
			if(idx != -1 && !forceUnknown)
			{
				string dir = relPath.Substring(0, idx).ToLower();
				relPath = relPath.Substring(idx+1);
				FileTreeNode dirNode = null;
				
				// Find directory node
				foreach(FileTreeNode currNode in tnc)
				{
					// Directory nodes are created in lower case and dir is lower-cased above, so
					// this case-sensitive comparison still matches folders of any case.
					if(currNode.Text == dir)
					{
						dirNode = currNode;
						break;
					}
				}
				// Create new directory node if not found
				if(dirNode == null)
				{
                    dirNode = new FileTreeNode(dir, 0);
					tnc.Add(dirNode);
				}

				// Start recursion
				AddFileToTree(dirNode.Nodes, relPath, historyList, archiveName);

				return;
			}

			{
				// Add or update FileTreeNode to node collection
				FileTreeNode ftn;
				// A null history list means a new backup version, so the node starts from the
				// single archive name. Otherwise an existing history moves across unchanged.
				if(historyList == null)
                    ftn = new FileTreeNode(relPath, 6, archiveName);
				else
                    ftn = new FileTreeNode(relPath, 6, historyList);
				tnc.Add(ftn);
			}
		}

		/// <summary>
		/// Runs after FormClosing has let the close go ahead. The catalog is saved here
		/// unconditionally, even when the user declined to save settings.
		/// </summary>
		private void frmMain_Closed(object sender, System.EventArgs e)
		{
			// Save catalog before exit
			SaveCatalogue();	
	
			// Save windows state
			RegistrySettings rs = new RegistrySettings(Registry.CurrentUser, "Software/DALSALIN/TaskBAR");
			// Bounds are stored only in the Normal state, so maximized or minimized sizes do not
			// overwrite the last normal placement.
			if(WindowState == FormWindowState.Normal)
			{
				rs.WriteValue("", "Left", this.Left);
				rs.WriteValue("", "Top", this.Top);
				rs.WriteValue("", "Width", this.Width);
				rs.WriteValue("", "Height", this.Height);
			}
			rs.WriteValue("", "SetPath", lastSetPath);
			rs.WriteValue("", "SetFile", lastSetFile);
		} 

		/// <summary>
		/// The catalog loads when the form is first shown, after the constructor has loaded the
		/// set, and again on any later change to visible.
		/// </summary>
		private void frmMain_VisibleChanged(object sender, System.EventArgs e)
		{
			if(Visible)
			{
				// Load or create default catalog
				CreateEmptyCatalogue();
				// CreateEmptyCatalogue runs first, so a named catalog that does not exist yet
				// loads as empty instead of raising the not-found message.
				LoadCatalogue();

                splashScreen.HideProgress();
			}
		}

		/// <summary>
		/// Returns the executable's folder with a trailing separator: C:\Apps\app.exe gives
		/// C:\Apps\. A path with no separator is kept whole, with a separator appended.
		/// </summary>
		private string GetAppDir()
		{
			string s = Application.ExecutablePath;
			int idx = s.LastIndexOf(Path.DirectorySeparatorChar);
			if(idx != -1)
				s = s.Substring(0, idx);
			return s + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Makes an empty file for a named catalog that does not exist; an existing catalog is left
		/// alone.
		/// </summary>
		private void CreateEmptyCatalogue()
		{
			// An empty name stands for the default catalog, which LoadCatalogue may find missing.
			if(Settings.Instance.CatalogName != "" && !File.Exists(Settings.Instance.CatalogName))
			{
				FileStream fs = File.Create(Settings.Instance.CatalogName);
				fs.Close();
			}
		}

		/// <summary>
		/// Reads the catalog file line by line into the list and builds the tree from it. With no
		/// name set it uses default.brc in the executable's folder, whose absence is silent; a
		/// missing named catalog shows an error and leaves the tree as it was.
		/// </summary>
		private void LoadCatalogue()
		{
			// Check if catalog specified
			string fileName = Settings.Instance.CatalogName;
			bool isDefaultCatalog = false;
			if(fileName == "")
			{
				// Load default catalog
				fileName = GetAppDir() + "default.brc";
				isDefaultCatalog = true;
			}

			// Check if catalog exists
			if(File.Exists(fileName))
			{
				FileInfo fi = new FileInfo(fileName);

				Cursor = Cursors.WaitCursor;
				lblStatus.Text = " Loading catalog...";
				splashScreen.Task = "Loading catalog...";
				// Progress counts characters per line against the file length in bytes. Line
				// breaks are not counted, so the bar is approximate and may stop short of 100.
				ShowStatusProgress(fi.Length);
				Application.DoEvents();
				catalog.Clear();
				TextReader s = new StreamReader(fileName);
				string line = s.ReadLine();
				while(line != null)
				{
					UpdateStatusProgressInc(line.Length);
					ParseLine(line);
					line = s.ReadLine();
				}
				s.Close();
				BuildTree();
				lblStatus.Text = " Catalog loaded.";
				Application.DoEvents();
				Cursor = Cursors.Default;
			}
			else
			{
				// A default catalog that does not exist is normal on first use, so it gets no
				// message.
				if(!isDefaultCatalog)
				{
					// Display error
					MessageBox.Show(this, "Catalog file not found:\n\n" + fileName, this.Text,
						MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			// With nothing selected after loading, restoring the selection is disabled in both the
			// menu and the task bar.
			if(tvCatalog.SelectedNode == null)
			{
				mnuRestoreSel.Enabled = false;
                taskbar.Disable(TASK_ID_RESTORE_SELECTION);
			}
		}

		/// <summary>
		/// Turns one catalog line into a CatalogFile and adds it to the list.
		/// </summary>
		private void ParseLine(string l)
		{
			string[] parts = l.Split('|');
			// A line with fewer than two fields, such as an empty line, is dropped.
			if(parts.Length >= 2)
			{
				CatalogFile cf = new CatalogFile();
				cf.basePath = parts[0];
				// A catalog line is basePath|relPath|archive|archive... SaveTreeNode writes
				// relPath with a leading separator, and exactly that one is cut here, so the full
				// path of an unknown-root entry keeps its own. Empty history fields are skipped.
				cf.relPath = parts[1].Length > 0 && parts[1][0] == Path.DirectorySeparatorChar ? parts[1].Substring(1) : parts[1];
				for(int i=2; i<parts.Length; i++)
					if(parts[i] != "")
						cf.historyList.Add(parts[i]);
				// For example, C:\data|\docs\a.txt|a1.zip|a2.zip gives basePath C:\data, relPath
				// docs\a.txt and two history entries. An unknown-root line such as
				// unknown|\C:\x\a.txt keeps C:\x\a.txt as its relPath.
				catalog.Add(cf);
			}
		}

		/// <summary>
		/// Writes every file leaf of the tree to the catalog file, overwriting it. Roots with no
		/// files write nothing, because the roots are rebuilt from the configured paths on load.
		/// </summary>
		private void SaveCatalogue()
		{
			// Check if catalog specified
			string fileName = Settings.Instance.CatalogName;
			if(fileName == "")
				fileName = GetAppDir() + "default.brc";

			lblStatus.Text = " Saving catalog...";
			Cursor = Cursors.WaitCursor;
			Application.DoEvents();
			ShowStatusProgress();
			// The writer replaces the file's previous contents. An exception while writing leaves
			// it unclosed and passes to the caller; the save menu catches it there.
			TextWriter s = new StreamWriter(fileName);
			// Iterate through all files and directories
			foreach(TreeNode root in tvCatalog.Nodes)
			{
				SaveTreeNode(s, root.Nodes, root.Text, "");
			}
			s.Close();
			HideStatusProgress();
			Cursor = Cursors.Default;
			lblStatus.Text = " Catalog saved.";
			Application.DoEvents();
		}

		/// <summary>
		/// Writes one line per childless node and recurses into the others, building relPath with a
		/// leading separator. Root C:\data, folder docs and leaf a.txt give C:\data|\docs\a.txt
		/// followed by the node's serialized history. Leaves of the unknown root write unknown|\
		/// followed by their full path.
		/// </summary>
		private void SaveTreeNode(TextWriter tw, TreeNodeCollection nodes, string basePath, string relPath)
		{
			foreach(FileTreeNode node in nodes)
			{
				// Any node without children is written as a file line, including a directory node
				// that has lost all its files.
				if(node.Nodes.Count == 0)
					tw.WriteLine(basePath + "|" + relPath + Path.DirectorySeparatorChar + node.Text + node.SerializeHistory());
				else
					SaveTreeNode(tw, node.Nodes, basePath, relPath + Path.DirectorySeparatorChar + node.Text);
			}
		}

		/// <summary>
		/// Only the tree is cleared and its roots recreated from the configured paths; the catalog
		/// file on disk changes at the next SaveCatalogue, and the flat catalog list is not
		/// touched. When asking, No is the default button.
		/// </summary>
		private void CommandDeleteCatalog(bool ask)
		{
			DialogResult dr = DialogResult.Yes;
			if(ask)
			{
				dr = MessageBox.Show(this, "Do you really want to delete the backup catalog?",
					this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			}
			if(dr == DialogResult.Yes)
			{
				// Clear treeview
				tvCatalog.Nodes.Clear();
				// Re-populate root nodes
				foreach(string path in Settings.Instance.PathList)
				{
                    // Roots get image 12. Every root starts empty until BuildTree or later backups
                    // fill it.
                    FileTreeNode ftn = new FileTreeNode(path, 12);
					tvCatalog.Nodes.Add(ftn);
				}
				if(tvCatalog.SelectedNode == null)
				{
					mnuRestoreSel.Enabled = false;
                    taskbar.Disable(TASK_ID_RESTORE_SELECTION);
				}
				else
				{
					mnuRestoreSel.Enabled = true;
                    taskbar.Enable(TASK_ID_RESTORE_SELECTION);
				}
				lblStatus.Text = " Catalog deleted.";
				Logger log = new Logger(LogAction.Info);
				log.Write(LogClass.Info, "Catalog deleted.");
			}
		}

		/// <summary>
		/// The detail panel and both restore-selection controls follow every selection change.
		/// </summary>
		private void tvCatalog_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			UpdateDetailView();
			if(tvCatalog.SelectedNode == null)
			{
				mnuRestoreSel.Enabled = false;
                taskbar.Disable(TASK_ID_RESTORE_SELECTION);
			}
			else
			{
				mnuRestoreSel.Enabled = true;
                taskbar.Enable(TASK_ID_RESTORE_SELECTION);
			}
		}

		/// <summary>
		/// File existence is checked lazily, only for the direct children of the node just
		/// expanded, which keeps large trees fast to load.
		/// </summary>
		private void tvCatalog_AfterExpand(object sender, TreeViewEventArgs e)
		{
			// Re-check file and folder existence
			Cursor = Cursors.WaitCursor;
			foreach(FileTreeNode node in e.Node.Nodes)
				node.CheckExistence();
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Shows type, latest backup version, time on disk and all versions for the selected node.
		/// The list's row index is the version index that the version context menu passes to
		/// restore and open, while the latest-version commands pass index 0.
		/// </summary>
		private void UpdateDetailView()
		{
			FileTreeNode node = tvCatalog.SelectedNode as FileTreeNode;
			if(node != null)
			{
				if(node.IsDirectory)
				{
					lblType.Text = "Directory";
					lblVersion.Visible = false;
					lblVersionDisk.Visible = false;
					lstVersions.Items.Clear();
					lstVersions.Enabled = false;
				}
				else
				{
					lblType.Text = "File";
					lblVersion.Text = node.LatestVersion;
					lblVersion.Visible = true;
					string absFileName = node.AbsolutePath;
					// Leaves of the unknown root read as unknown plus a separator plus their real
					// path, so the prefix is removed before the disk check: unknown\C:\x\a.txt
					// becomes C:\x\a.txt.
					if(absFileName.StartsWith(UNKNOWN_NODE_CAPTION))
					{
						// No base path stored, try to find it
						absFileName = absFileName.Remove(0, UNKNOWN_NODE_CAPTION.Length + 1); 
					}
					if(File.Exists(absFileName))
					{
						FileInfo fi = new FileInfo(absFileName);
						lblVersionDisk.Text = fi.LastWriteTime.ToShortDateString() + " " + fi.LastWriteTime.ToLongTimeString();
					}
					else
					{
						lblVersionDisk.Text = "missing";
					}
					lblVersionDisk.Visible = true;
					lstVersions.Enabled = true;
					lstVersions.Items.Clear();
					// Versions are listed in the order AllVersions returns them, with no sorting
					// here.
					lstVersions.Items.AddRange(node.AllVersions);
				}
			}
			else
			{
				lblType.Text = "";
				lblVersion.Visible = false;
				lblVersionDisk.Visible = false;
				lstVersions.Items.Clear();
				lstVersions.Enabled = false;
			}
		}

		/// <summary>
		/// Rebuilds the catalog from the archives in the target folder. Each archive's entry list
		/// goes through ArchiveLister, each entry is matched to a configured path, and entries with
		/// the same path gather one archive name each before BuildTree runs. The tree is cleared
		/// first, so an abort for a missing key or a cancel leaves only empty roots.
		/// </summary>
		private void CommandRebuildCatalog()
		{
			// Check backup location
			string tp = Settings.Instance.Target.GetTargetPath();
			if(tp == "" || !Directory.Exists(tp))
			{
				MessageBox.Show(this, 
					"Target path not found, cannot rebuild catalog:\n\n" + tp,
					this.Text,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return;
			}

            // Disable main menu
            SetControlsEnabled(false);

			// Initialize status display
			Cursor = Cursors.WaitCursor;
			lblStatus.Text = " Rebuilding catalog...";

			// Create logfile
			Logger log = new Logger(LogAction.Info);
			log.Write(LogClass.Info, "Rebuilding catalog...");

			// Create progress window
			TaskBAR.Forms.frmProgress frm = new TaskBAR.Forms.frmProgress(10);
			frm.Owner = this;
			frm.Left = Left + (Width - frm.Width) / 2;
			frm.Top = Top + (Height - frm.Height) / 2;
			frm.Title = "Rebuilding catalog...";
			frm.Show();
		
			// Delete old catalog
			CommandDeleteCatalog(false);
			// The flat list is emptied as well as the tree, so only archives found now contribute
			// entries.
			catalog.Clear();
			UpdateDetailView();

			// Get zip files in backup location
			DirectoryInfo di = new DirectoryInfo(tp);
			FileInfo[] archives = di.GetFiles("*.zip");
			// Archive names are tick counts, so name order is backup order; GetFiles does not sort
			// on every file system.
			Array.Sort(archives, delegate(FileInfo a, FileInfo b) { return string.CompareOrdinal(a.Name, b.Name); });

			// Iterate through archives
			int n=0; // archive count
			foreach(FileInfo f in archives)
			{
				n++;
				frm.Title = "Rebuilding catalog " + n + " of " + archives.Length.ToString() + "...";
				frm.Value = 0;
				Application.DoEvents();

				// Read archive file list
				lblStatus.Text = " Rebuilding catalog: Reading archive...";
				ArchiveLister arch = null;
				try
				{
					// A missing key aborts the whole rebuild. An invalid zip is reported and
					// skipped, leaving arch null so the file loop below does not run for it.
					arch = new ArchiveLister(f.FullName, currentKey);
				}
				catch(MissingKeyException)
				{
                    log.Write(LogClass.Error, f.FullName + " - (no key)");
					MessageBox.Show(this, "The archive " + f.Name + " is encrypted but no valid key is currently loaded. Cannot rebuild catalog.",
						this.Text,
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
					// This abort path restores the cursor and re-enables the controls itself,
					// because it returns before the common ending.
					frm.Close();
					frm = null;
					Cursor = Cursors.Default;
					lblStatus.Text = " Error.";
					SetControlsEnabled(true);
					return;
                }
                catch (ICSharpCode.SharpZipLib.SharpZipBaseException zex)
				{
                    log.Write(LogClass.Error, f.FullName + " - (invalid ZIP) - " + zex.Message);
					MessageBox.Show(this, "The file " + f.Name + " is not a valid ZIP archive. Continuing with other archives." +
						"\r\n\r\nException: " + zex.Message,
						this.Text,
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}
				// Process file list
				if(arch != null)
				{
					// The progress window restarts for each archive, measured in that archive's
					// entries.
					frm.Max = arch.List.Count;

					// Iterate through file list
					int m=0; // file count
					foreach(string file in arch.List)
					{
                        m++;
						lblStatus.Text = " Rebuilding catalog: Processing file " + m + " of " + arch.List.Count.ToString() + " ...";
                        
						// Build catalog file entry
						CatalogFile cf = new CatalogFile();
						bool baseFound = false;
						foreach(string basePath in Settings.Instance.PathList)
							if(file.ToLower().StartsWith(basePath.ToLower() + Path.DirectorySeparatorChar))
							{
								cf.basePath = basePath;
								// Removes the base path and any leading separators: base C:\data
								// and entry C:\data\docs\a.txt give docs\a.txt.
								cf.relPath = file.Remove(0, basePath.Length).TrimStart(new char[1] {Path.DirectorySeparatorChar});
								baseFound = true;
								break;
							}

						if(!baseFound)
						{
							// No base found, add unknown base
							cf.basePath = "";
							// An empty base path sends the entry to the unknown root in BuildTree,
							// under its full path.
							cf.relPath = file;
						}

						string archiveName = f.Name;

						bool addMode = false;
						foreach(CatalogFile tmpCatalogEntry in catalog)
						{
							// Matches ignore case. An archive is added to an existing entry in the
							// order of the archive names.
							if(tmpCatalogEntry.basePath.ToLower() == cf.basePath.ToLower() && tmpCatalogEntry.relPath.ToLower() == cf.relPath.ToLower())
							{
								tmpCatalogEntry.historyList.Add(archiveName);
								addMode = true;
								break;
							}
						}
						if(!addMode)
						{
							cf.historyList.Add(archiveName);
							catalog.Add(cf);
						}

						// Increase counter for progress bar
						frm.Increment();

						// Cancel file loop
						if(frm.Cancel)
							break;

					}
					// Logged once per archive whose entries were processed, including when a
					// cancel broke the file loop.
					log.Write(LogClass.Info, f.FullName + " - (parsed)");
				}
				// Cancel archive loop
				if(frm.Cancel)
					break;
			}
			// On cancel the gathered list is not turned into a tree, so the tree stays cleared.
			if(frm.Cancel)
			{
				frm.Close();
				frm = null;
				Cursor = Cursors.Default;
				lblStatus.Text = " Rebuild cancelled.";
				log.Write(LogClass.Warning, "Rebuild cancelled.");
			}
			else
			{
				// Regenerate tree nodes
				lblStatus.Text = " Building tree...";
				BuildTree();

				log.Write(LogClass.Info, "Rebuild done.");
				frm.Close();
				frm = null;
				Cursor = Cursors.Default;
				lblStatus.Text = " Ok.";
			}
            SetControlsEnabled(true);
		}

		/// <summary>
		/// Opens each archive in the target folder and runs its Verify. A failed check, a missing
		/// key or an invalid zip is recorded and the loop goes on; any other exception passes to
		/// the caller. The summary lists the recorded archives or confirms that all are ok.
		/// </summary>
		private void CommandVerify()
		{
			// Check backup location
			string tp = Settings.Instance.Target.GetTargetPath();
			if(tp == "" || !Directory.Exists(tp))
			{
				MessageBox.Show(this, 
					"Target path not found, cannot verify backup integrity:\n\n" + tp,
					this.Text,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return;
			}

			// Create logfile
			Logger log = new Logger(LogAction.Verify);

			// List of corrupt files
			List<string> corruptFiles = new List<string>();

            // Disable main menu
            SetControlsEnabled(false);

			// Initialize status display
			Cursor = Cursors.WaitCursor;
			lblStatus.Text = " Checking backup integrity...";

			// Get zip files in backup location
			DirectoryInfo di = new DirectoryInfo(tp);
			FileInfo[] archives = di.GetFiles("*.zip");

			// Create progress window
			TaskBAR.Forms.frmProgress frm = new TaskBAR.Forms.frmProgress(10);
			frm.Owner = this;
			frm.Left = Left + (Width - frm.Width) / 2;
			frm.Top = Top + (Height - frm.Height) / 2;
			frm.Title = "Checking backup integrity...";
			frm.Max = archives.Length;
			frm.Show();
			log.Write(LogClass.Info, "Verifying " + archives.Length.ToString() + " archives...");

			// Iterate through archives
			int n=0; // archive count
			foreach(FileInfo f in archives)
			{
				n++;
				frm.Title = "Checking backup integrity, " + n + " of " + archives.Length.ToString() + "...";
				Application.DoEvents();

				try
				{
					// Each archive gets its own Decompressor, closed once verification returns.
					Decompressor decompressor = new Decompressor(f.FullName, currentKey, false);
					if(!decompressor.Verify())
					{
						log.Write(LogClass.Error, f.FullName + " - (verify failed)");
						corruptFiles.Add(f.FullName + " - (verify failed)");
					}
					else
					{
						log.Write(LogClass.Info, f.FullName + " - (ok)");
					}
					decompressor.Close();
				}
				catch(MissingKeyException)
				{
					// A missing key is reported in the same list as corruption, because the
					// archive could not be checked.
					log.Write(LogClass.Error, f.FullName + " - (no valid key)");
					corruptFiles.Add(f.FullName + " - (no valid key)");
				}
				catch(ZipException zex)
				{
					log.Write(LogClass.Error, f.FullName + " - (invalid ZIP) - " + zex.Message);
					corruptFiles.Add(f.FullName + " - (invalid ZIP)");
				}
			
				// Increase counter for progress bar
				Application.DoEvents();
				frm.Increment();
				Application.DoEvents();

				// Cancel file loop
				if(frm.Cancel)
					break;
			}
			frm.Close();
			Cursor = Cursors.Default;

			if(frm.Cancel)
			{
				lblStatus.Text = " Integrity check cancelled.";
				log.Write(LogClass.Warning, "Verify cancelled.");
			}
			else if(corruptFiles.Count == 0)
			{
				lblStatus.Text = " Integrity check done, all archives are ok.";
				log.Write(LogClass.Info, "Verify done, all archives are ok.");

				MessageBox.Show(this, "All backup archives are ok.",
					this.Text,
					MessageBoxButtons.OK,
					MessageBoxIcon.Information);
			}
			else
			{
				lblStatus.Text = " Integrity check done, some archives are corrupt!";
				log.Write(LogClass.Warning, "Verify done, " + corruptFiles.Count.ToString() + " archives are corrupt!");

				string msg = "";
				// All problem lines are joined into one message box, one line each.
				foreach(string s in corruptFiles)
					msg += s + "\r\n";
				MessageBox.Show(this, "Some backup archives may be corrupt:\r\n\r\n" + msg,
					this.Text,
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}

            // Enable main menu
            SetControlsEnabled(true);
		}

		/// <summary>
		/// Recomputes the icons of every node through RefreshIcon, passing forceCheck unchanged,
		/// then refreshes the detail panel. Backup and undo pass false; the refresh menu and
		/// restore-all pass true.
		/// </summary>
		private void CommandRefresh(bool forceCheck)
		{
			Cursor = Cursors.WaitCursor;
			foreach(FileTreeNode ftn in tvCatalog.Nodes)
				RefreshNode(ftn, forceCheck);
			UpdateDetailView();
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Depth-first: the node's own icon first, then each child's.
		/// </summary>
		private void RefreshNode(FileTreeNode ftn, bool forceCheck)
		{
			ftn.RefreshIcon(forceCheck);
			foreach(FileTreeNode node in ftn.Nodes)
				RefreshNode(node, forceCheck);
		}

		/// <summary>
		/// The version menu opens only when a version row is selected, because its handlers need
		/// SelectedIndex.
		/// </summary>
		private void lstVersions_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right && lstVersions.SelectedIndex != -1)
			{
				mnuCtxRestore.Show(lstVersions, new Point(e.X, e.Y));
			}
		}

		/// <summary>
		/// A right click moves the selection to the clicked node only when some node is already
		/// selected. With no selection, the menu offers only adding a path. File-only and root-only
		/// items are shown or hidden to suit the node.
		/// </summary>
		private void tvCatalog_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				// Set selected node by mouse position
				if(tvCatalog.SelectedNode != null)
				{
					// GetNodeAt returns null on empty space; the current selection is then kept.
					TreeNode t = tvCatalog.GetNodeAt(e.X, e.Y);
					if(t != null)
						tvCatalog.SelectedNode = t;

					FileTreeNode ftn = tvCatalog.SelectedNode as FileTreeNode;
					if(ftn != null)
					{
						mnuContextRestore.Visible = true;
						mnuContextOpen.Visible = !ftn.IsDirectory;
						mnuContextSpacer.Visible = ftn.IsRootNode;
						mnuContextAddPath.Visible = ftn.IsRootNode;
						mnuContextDeletePath.Visible = ftn.IsRootNode;
						// The unknown root is not a configured path, so deleting it as a path is
						// disabled.
						mnuContextDeletePath.Enabled = !ftn.IsUnknownRoot;
						mnuContext.Show(tvCatalog, new Point(e.X, e.Y));
					}
				}
				else
				{
					mnuContextRestore.Visible = false;
					mnuContextOpen.Visible = false;
					mnuContextSpacer.Visible = false;
					mnuContextAddPath.Visible = true;
					mnuContextDeletePath.Visible = false;
					mnuContextDeletePath.Enabled = false;
					mnuContext.Show(tvCatalog, new Point(e.X, e.Y));
				}
			}
		}

		/// <summary>
		/// Restores the leaves below ftn, or below every root when ftn is null, at the version
		/// index the dialog returns. A leaf's destination is its path with the selected node's
		/// parent folder removed, appended to the chosen folder. Leaves without that version are
		/// skipped, and the restored count covers only successful extractions.
		/// </summary>
		private void CommandRestore(FileTreeNode ftn, int version)
		{
			// Check backup location
			string tp = Settings.Instance.Target.GetTargetPath();
			if(tp == "" || !Directory.Exists(tp))
			{
				MessageBox.Show(this, 
					"Target path not found, cannot restore:\n\n" + tp,
					this.Text,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return;
			}

			// Gather restore info
			List<FileTreeNode> leaves = new List<FileTreeNode>();
			// FillList collects only file leaves, so a directory selection becomes the list of
			// files beneath it.
			if(ftn == null)
			{
				// Restore all
				foreach(FileTreeNode root in tvCatalog.Nodes)
					FillList(root, leaves);
			}
			else
			{
				// Restore single file or directory
				FillList(ftn, leaves);
			}

			// Ask target path and version
			string name = "";
			string absPath = "";
			if(ftn != null)
			{
				// A leaf of the unknown root holds its full path as text: C:\x\a.txt gives name
				// a.txt and absPath C:\x\a.txt.
				if(ftn.AbsolutePath.StartsWith(UNKNOWN_NODE_CAPTION))
				{
					name = Path.GetFileName(ftn.Text);
					absPath = ftn.Text;
				}
				else
				{
					name = ftn.Text;
					absPath = ftn.AbsolutePath;
				}
			}
			string info = ftn == null ? "everything" : ftn.IsDirectory ? "directory" : "single file";
			info += ftn == null ? "" : " (" + name + ")";
			int fileCount = leaves.Count;
			string sourceDir = "";
			if(ftn != null)
			{
				// Removing name and trailing separators leaves the parent folder: absPath
				// C:\data\docs with name docs gives C:\data. Restore-all leaves sourceDir empty.
				sourceDir = absPath;
				// Strip name
				sourceDir = sourceDir.Remove(sourceDir.Length - name.Length, name.Length).TrimEnd(new Char[] {Path.DirectorySeparatorChar});
			}
			// A version list is offered only for a single file. For directories and restore-all,
			// the dialog's version index applies to every leaf.
			string[] versions = ftn == null ? null : ftn.IsDirectory ? null : ftn.AllVersions;
			TaskBAR.Forms.frmRestore frm = new TaskBAR.Forms.frmRestore(info, fileCount, versions, version, sourceDir);
			if(frm.ShowDialog() == DialogResult.OK)
			{
				// Logging
				Logger log = new Logger(LogAction.Restore);
				log.Write(LogClass.Info, "Restoring...");

				// Extract files
				string dest = frm.DestinationDir;
				// The dialog's choice replaces the version passed in, so the context menu's index
				// is only a preset.
				version = frm.VersionIndex;
				string tmpName, tmpFileName;
				DialogResult dlgResult;

                // Disable main menu
                SetControlsEnabled(false);

				// Create progress window
				Cursor = Cursors.WaitCursor;
				lblStatus.Text = " Restoring...";
				TaskBAR.Forms.frmProgress frmP = new TaskBAR.Forms.frmProgress(leaves.Count);
				frmP.Text = "Restoring...";
				frmP.Owner = this;
				frmP.Left = Left + (Width - frmP.Width) / 2;
				frmP.Top = Top + (Height - frmP.Height) / 2;
				frmP.Show();

				int nTotal = 0;
				bool error = false;
				foreach(FileTreeNode tmpFtn in leaves)
				{
					HistoryEntry he = tmpFtn.GetVersion(version);
					if(he != null)
					{
						// With sourceDir C:\data, leaf C:\data\docs\a.txt and destination D:\out,
						// the target file becomes D:\out\docs\a.txt.
						tmpName = tmpFtn.AbsolutePath;
						if(tmpName.StartsWith(UNKNOWN_NODE_CAPTION))
						{
							// Node in root dir "unknown/", must remove "unknown" element
							tmpName = tmpName.Remove(0, UNKNOWN_NODE_CAPTION.Length + 1);
						}

						// Calculate destination path (path handling is tricky!)
						tmpFileName = dest + tmpName.Remove(0, sourceDir.Length);

						frmP.Increment();
						
						// Check archive file
						string archive = Path.Combine(tp, he.Archive);
						// Abort stops the whole restore, Ignore skips this leaf, and OK means the
						// archive exists and can be opened.
						dlgResult = CheckArchive(archive, tmpName, log);
						if(dlgResult == DialogResult.Abort)
						{
							error = true;
							break;
						}
						else if(dlgResult == DialogResult.OK)
						{
							// Extract the found entry
							Decompressor decomp = null;
							try
							{
								decomp = new Decompressor(archive, currentKey, Settings.Instance.LeaveArchiveBit); 
							}
							catch(MissingKeyException)
							{
								log.Write(LogClass.Error, "Restore failed: The archive " + he.Archive + " is encrypted but no valid key is currently loaded.");
								MessageBox.Show(this, "Restore failed: The archive " + he.Archive + " is encrypted but no valid key is currently loaded.",
									"Task:BAR - Restore error",
									MessageBoxButtons.OK,
									MessageBoxIcon.Error);
								error = true;
								break;
							}
                            catch (ZipException zex)
							{
								log.Write(LogClass.Error, he.Archive + " - (invalid ZIP) - " + zex.Message);
								MessageBox.Show(this, "Restore failed: The file " + he.Archive + " is not a valid archive or may be corrupt.",
									"Task:BAR - Restore error",
									MessageBoxButtons.OK,
									MessageBoxIcon.Error);
								error = true;
								break;
							}

							// Check file
							if(CheckDestination(tmpFileName, he))
							{
								// Determine restore default date
								DateTime resDate = DateTime.Now;
								// Backup uses the time the version was recorded, Original passes
								// DateTime.MinValue instead of a real date, and any other setting
								// uses the current time.
								if(Settings.Instance.RestoreFileDate == Settings.RestoredFileDates.Backup)
									resDate = he.Timestamp;
								else if(Settings.Instance.RestoreFileDate == Settings.RestoredFileDates.Original)
									resDate = DateTime.MinValue;

								// Extract
								if(!decomp.ExtractFile(tmpName, tmpFileName, resDate))
								{
									log.Write(LogClass.Error, tmpName + " - (failed)");
									dlgResult = MessageBox.Show(this, "Failed to restore '" + tmpName + "'.",
										"Task:BAR - Restore error",
										MessageBoxButtons.OK,
										MessageBoxIcon.Error,
										MessageBoxDefaultButton.Button1);
								}
								else
								{
									log.Write(LogClass.Info, tmpName + " => " + tmpFileName + " - (restored)");
									nTotal ++;
								}
							}
							decomp.Close();
						}
						// Cancel and error are checked only after leaves that have the version,
						// and an ignored archive does not stop the loop.
						if(frmP.Cancel || error)
							break;
					}
				}
				frmP.Close();
				Cursor = Cursors.Default;

                // Enable main menu
                SetControlsEnabled(true);

				if(frmP.Cancel)
				{
					log.Write(LogClass.Warning, "Restore cancelled.");
					lblStatus.Text = " Restore cancelled.";
				}
				else if(error)
				{
					lblStatus.Text = " Error.";
				}
				else
				{
					log.Write(LogClass.Info, "Done, " + nTotal.ToString() + " files restored.");
					lblStatus.Text = " " + nTotal.ToString() + " files restored.";
				}

				// Update file existence display
				if(ftn == null)
					CommandRefresh(true);
				else
					RefreshNode(ftn, true);
			}
			// Update display with version info
			UpdateDetailView();
		}

		/// <summary>
		/// Returns OK once the archive file exists. While it is missing, the user is asked
		/// repeatedly: Retry checks again, while Abort or Ignore is returned at once. The failure
		/// is logged only on the first pass.
		/// </summary>
		private DialogResult CheckArchive(string archive, string absEntry, Logger log)
		{
			// Check archive file
			bool first = true;
			DialogResult dlgResult=DialogResult.OK;
			// The loop runs until the file appears or the user gives up; it has no retry limit.
			while(!File.Exists(archive))
			{
				if(first)
				{
					log.Write(LogClass.Error, "Failed to restore '" + absEntry + "' because archive does not exist: '" + archive + "'");
					first = false;
				}
				dlgResult = MessageBox.Show(this, "Failed to restore '" + absEntry + "' because backup archive does not exist: '" + archive + "'",
					"Task:BAR - Restore error",
					MessageBoxButtons.AbortRetryIgnore,
					MessageBoxIcon.Error,
					MessageBoxDefaultButton.Button1);
				if(dlgResult == DialogResult.Abort)
				{
					log.Write(LogClass.Error, "User choosed 'abort'.");
					return DialogResult.Abort;
				}
				else if(dlgResult == DialogResult.Ignore)
				{
					log.Write(LogClass.Error, "User choosed 'ignore'.");
					return DialogResult.Ignore;
				}
				// Retry falls through to another existence check, and the result is OK if the file
				// is now present.
				dlgResult = DialogResult.OK;
			}
			return dlgResult;
		}

		/// <summary>
		/// Extracts one version of a file to a new temporary file so the shell can open it. It
		/// returns true only when no error occurred and the temporary file exists. A node without
		/// the requested version leaves tempFile empty, so false comes back with no message.
		/// </summary>
		private bool ExtractToTemp(FileTreeNode restoreNode, int version, out string tempFile)
		{
			bool error = false;
			tempFile = "";

			// Check backup location
			string tp = Settings.Instance.Target.GetTargetPath();
			if(tp == "" || !Directory.Exists(tp))
			{
				MessageBox.Show(this, 
					"Target path not found, cannot restore:\n\n" + tp,
					this.Text,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				return false;
			}

			// Logging
			Logger log = new Logger(LogAction.Restore);
			log.Write(LogClass.Info, "Restoring to temp...");

			HistoryEntry he = restoreNode.GetVersion(version);
			if(he != null)
			{
				string tmpName = restoreNode.AbsolutePath;
				if(tmpName.StartsWith(UNKNOWN_NODE_CAPTION))
				{
					// Node in root dir "unknown/", must remove "unknown" element
					tmpName = tmpName.Remove(0, UNKNOWN_NODE_CAPTION.Length + 1);
				}

				// Calculate temporary file name
				string tmpFileName = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
				// The random base name keeps the original extension so the shell picks the right
				// program: a random base k3j2 and a.txt give k3j2.txt in the temp folder.
				tmpFileName = tmpFileName + Path.GetExtension(tmpName);
				tempFile = tmpFileName;

				// Check archive file
				string tmpArchive = Path.Combine(tp, he.Archive);
				DialogResult dlgResult = CheckArchive(tmpArchive, tmpName, log);
				if(dlgResult == DialogResult.OK)
				{
					// Extract the found entry
					Decompressor decomp = null;
					try
					{
						decomp = new Decompressor(Path.Combine(tp, he.Archive), currentKey, Settings.Instance.LeaveArchiveBit); 
					}
					catch(MissingKeyException)
					{
						log.Write(LogClass.Error, "Restore failed: The archive " + he.Archive + " is encrypted but no valid key is currently loaded.");
						MessageBox.Show(this, "Restore failed: The archive " + he.Archive + " is encrypted but no valid key is currently loaded.",
							"Task:BAR - Restore error",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
						error = true;
					}
                    catch (ZipException zex)
					{
						log.Write(LogClass.Error, he.Archive + " - (invalid ZIP) - " + zex.Message);
						MessageBox.Show(this, "Restore failed: The file " + he.Archive + " is not a valid archive or may be corrupt.",
							"Task:BAR - Restore error",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
						error = true;
					}
					if(!error)
					{
						// Extract with current date
						if(!decomp.ExtractFile(tmpName, tmpFileName, DateTime.Now))
						{
							error = true;
							log.Write(LogClass.Error, tmpName + " - (failed)");
							MessageBox.Show(this, "Failed to restore '" + tmpName + "'.",
								"Task:BAR - Restore error",
								MessageBoxButtons.OK,
								MessageBoxIcon.Error,
								MessageBoxDefaultButton.Button1);
						}
						else
						{
							log.Write(LogClass.Info, tmpName + " => " + tmpFileName + " - (restored)");
						}
					}
					if(decomp != null)
						decomp.Close();
				}
				else
				{
					log.Write(LogClass.Info, "Restore failed.");
					error = true;
				}
			}
			// The temporary file is not deleted here, because the program opened on it needs the
			// file after this method returns.
			return !error && File.Exists(tempFile);
		}

		/// <summary>
		/// Returns false only when the user declines to overwrite. That question appears only when
		/// AskBeforeOverwrite is set and the file on disk is newer than the backup version. Before
		/// overwriting, read-only, hidden and system flags are cleared so extraction can replace
		/// the file. A missing destination returns true at once.
		/// </summary>
		private bool CheckDestination(string fileName, HistoryEntry history)
		{
			// Handle existing files
			if(File.Exists(fileName))
			{
				// Get file info
				FileInfo fiDest = new FileInfo(fileName);

				// Check overwrite policy
				if(Settings.Instance.AskBeforeOverwrite && fiDest.LastWriteTime > history.Timestamp)
				{
					// file exists and is newer then the backup
					DialogResult dlgResult = MessageBox.Show(
						this,
						"The file \"" + fileName + "\" is newer then the version from the backup.\n\n" +
						"Current file date: " + fiDest.LastWriteTime.ToLongDateString() + " " + fiDest.LastWriteTime.ToLongTimeString() +
						"\nBackup file date: " + history.Timestamp.ToLongDateString() + " " + history.Timestamp.ToLongTimeString() + 
						"\n\nDo you want to overwrite the current (older) version?", 
						this.Text,
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question);
					if(dlgResult == DialogResult.No)
					{
						return false;
					}
				}

				// Remove read-only, hidden and system flags if exist
				if((fiDest.Attributes & (FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System)) != 0)
				{
					// Only the three blocking flags are removed; any other attributes stay as they
					// were.
					File.SetAttributes(fileName, fiDest.Attributes & ~FileAttributes.ReadOnly & ~FileAttributes.Hidden & ~FileAttributes.System);
				}
			}
			return true;
		}

		/// <summary>
		/// Collects childless non-directory nodes depth-first. A directory node without children
		/// adds nothing.
		/// </summary>
		private void FillList(FileTreeNode ftn, List<FileTreeNode> list)
		{
			if(ftn.Nodes.Count == 0 && !ftn.IsDirectory)
			{
				list.Add(ftn);
				return;
			}
			foreach(FileTreeNode node in ftn.Nodes)
			{
				FillList(node, list);
			}
		}

		/// <summary>
		/// The task bar starts the same commands as the menus; restore selection uses version index
		/// 0.
		/// </summary>
		private void taskbar_TaskClickedEvent(object sender, TaskEventArgs e)
		{
			switch(e.TaskIdx)
			{
                case TASK_ID_INC_BACKUP:
					CommandBackup(true);
					break;
                case TASK_ID_FULL_BACKUP:
					CommandBackup(false);
					break;
                case TASK_ID_RESTORE_SELECTION:
					if(tvCatalog.SelectedNode != null)
						CommandRestore((FileTreeNode)tvCatalog.SelectedNode, 0);
					break;
			}
		}

		/// <summary>
		/// Ignored while the task bar is disabled, so hovering cannot overwrite status text during
		/// long commands.
		/// </summary>
		private void taskbar_TaskHoover(object sender, TaskEventArgs e)
		{
			if(!taskbar.Enabled)
				return;
			switch(e.TaskIdx)
			{
                case TASK_ID_NOTHING:
					lblStatus.Text = "";
					break;
                case TASK_ID_INC_BACKUP:
					lblStatus.Text = " Incremental backup";
					break;
                case TASK_ID_FULL_BACKUP:
					lblStatus.Text = " Full backup";
					break;
                case TASK_ID_RESTORE_SELECTION:
					lblStatus.Text = " Restore selection";
					break;
			}
		}

		/// <summary>
		/// Brings the tree's roots in line with the configured paths. A new path gets a root and
		/// takes over any unknown-root leaves whose full path lies below it. A root whose path is
		/// gone has its files flattened into the unknown root, with full paths, and is then
		/// removed. Messages are pumped only now and then through the throttled DoEvents.
		/// </summary>
		private void SynchronizePathList()
		{
			// Display wait status
			Cursor = Cursors.WaitCursor;
			lblStatus.Text = " Synchronizing path list...";
			ShowStatusProgress();
			DoEvents(1);

			foreach(string settingPath in Settings.Instance.PathList)
			{
				// Check is path already exists in tree
				bool pathFound = false;
				foreach(TreeNode rootNode in tvCatalog.Nodes)
				{
					if(rootNode.Text.ToLower() == settingPath.ToLower())
					{
						pathFound = true;
						break;
					}
					// Pumps messages every 500th call of the shared counter; a call with 1 always
					// pumps.
					DoEvents(500);
				}

				if(!pathFound)
				{
					// Add new path
					FileTreeNode newNode = new FileTreeNode(settingPath, 12);
					tvCatalog.Nodes.Add(newNode);

					// Check if any unknown root nodes are filled with catalog entries on the new path
					if(ExistsUnknownRootNode())
					{
						List<FileTreeNode> removeList = new List<FileTreeNode>();
						FileTreeNode unknownNode = GetUnknownRootNode();

						// Iterate through nodes in unknown folder
						foreach(FileTreeNode tmpFTN in unknownNode.Nodes)
						{
							// With new path C:\data, the unknown leaf C:\data\docs\a.txt gives
							// relPath docs\a.txt, rebuilt as folder docs and leaf a.txt with its
							// history.
							if(tmpFTN.Text.ToLower().StartsWith(settingPath.ToLower() + Path.DirectorySeparatorChar))
							{
								// Found matching node, move it to the new root
								string relPath = tmpFTN.Text.Remove(0, settingPath.Length).TrimStart(new char[1] { Path.DirectorySeparatorChar });
								// The moved leaves are removed only after the loop, because
								// removing them during the foreach would change the collection
								// being enumerated.
								AddFileToTree(newNode.Nodes, relPath, tmpFTN.HistoryList, "");
								removeList.Add(tmpFTN);
							}
							DoEvents(500);
						}
						// Remove old nodes from unknown root dir
						foreach(FileTreeNode tmpFTN in removeList)
						{
							unknownNode.Nodes.Remove(tmpFTN);
							DoEvents(300);
						}
						// An unknown root emptied by the move is removed; GetUnknownRootNode
						// recreates it if it is needed again.
						if(unknownNode.Nodes.Count == 0)
							tvCatalog.Nodes.Remove(unknownNode);
					}
				}
			}

			// Collect list of nodes that are missing in settings
			List<FileTreeNode> nodesForRemoval = new List<FileTreeNode>();
			// Removals are collected first for the same reason: tvCatalog.Nodes cannot change
			// while it is being enumerated.
			foreach(FileTreeNode rootNode in tvCatalog.Nodes)
			{
				if(!rootNode.IsUnknownRoot)
				{
					bool pathFound = false;
					foreach(string settingPath in Settings.Instance.PathList)
					{
						if(rootNode.Text.ToLower() == settingPath.ToLower())
						{
							pathFound = true;
							break;
						}
						DoEvents(500);
					}
					if(!pathFound)
					{
						nodesForRemoval.Add(rootNode);
					}
				}
			}
			// Move entries to unknown root, then remove paths
			foreach(FileTreeNode ftnRemove in nodesForRemoval)
			{
				if(ftnRemove.Nodes.Count > 0)
				{
					FileTreeNode unknownNode = GetUnknownRootNode();
					// The first child is taken each time, because removing it shifts the rest down
					// until none remain.
					while(ftnRemove.Nodes.Count > 0)
					{
						FlattenNode(unknownNode, (FileTreeNode)ftnRemove.Nodes[0]);
						ftnRemove.Nodes[0].Remove();
						DoEvents(500);
					}
				}
				tvCatalog.Nodes.Remove(ftnRemove);
			}
			Cursor = Cursors.Default;
			lblStatus.Text = " Ok.";
			HideStatusProgress();
		}

		/// <summary>
		/// Copies every file leaf below node into root as one leaf named by its AbsolutePath, with
		/// its history. The directory structure is not kept.
		/// </summary>
		private void FlattenNode(FileTreeNode root, FileTreeNode node)
		{
			if(node.Nodes.Count == 0)
			{
				FileTreeNode ftn = new FileTreeNode(node.AbsolutePath, 6, node.HistoryList);
				root.Nodes.Add(ftn);
			}
			else
			{
				foreach(FileTreeNode tmpNode in node.Nodes)
				{
					FlattenNode(root, tmpNode);
				}
			}
		}
		/// <summary>
		/// Extracts the version to a temporary file and opens it with the shell's open verb. When
		/// no program is associated, that fails with a Win32Exception and the open-with dialog is
		/// shown instead.
		/// </summary>
		private void CommandOpenFromArchive(FileTreeNode ftn, int version)
		{
			string tmpFile;
			if(ExtractToTemp(ftn, version, out tmpFile))
			{
				// Open file (using windows shell verb "open")
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				p.StartInfo.UseShellExecute = true;
				p.StartInfo.Verb = "open";
				p.StartInfo.FileName = tmpFile;
				try
				{
					p.Start();
				}
				catch(System.ComponentModel.Win32Exception)
				{
					// No app is associated for opening the file, launch the open with... dialog
					try
					{
						// Cancelling the open-with dialog also raises Win32Exception, which is
						// caught so the cancel ends quietly.
						ShellHelper.ShellExecuteEx(tmpFile, "openas");
					}
					catch(System.ComponentModel.Win32Exception)
					{
						// The dialog was cancelled by the user, so continue...
					}
				}
			}
		}

		/// <summary>
		/// An unsaved change adds an asterisk: set file config.xml with Modified set gives Task:BAR
		/// [config.xml*].
		/// </summary>
		private void MakeWindowCaption()
		{
			this.Text = "Task:BAR [" + Path.GetFileName(Settings.Instance.FileName) + (Settings.Instance.Modified ? "*" : "") + "]";
		}

		/// <summary>
		/// Lets the user pick a transaction log file and, after a confirmation that defaults to No,
		/// undoes the backup it describes.
		/// </summary>
		private void CommandUndoBackup()
		{
            // The dialog starts in the set file's folder, and the file name is cleared so an
            // earlier choice is not offered again.
            openLogDialog.InitialDirectory = Path.GetDirectoryName(Settings.Instance.FileName);
            openLogDialog.FileName = "";
            if (openLogDialog.ShowDialog() == DialogResult.OK)
            {
				DialogResult res = MessageBox.Show(
						this,
						"The backup stored in this transaction logfile will be undone. The archive flag of all files contained in the backup will be set and the backup archive will be deleted.\r\n\r\n" +
						"Do you really wish to continue?",
						"Undo backup?",
						MessageBoxButtons.YesNo,
						MessageBoxIcon.Question,
						MessageBoxDefaultButton.Button2
						);
				if(res == DialogResult.Yes)
					CommandUndoBackup(openLogDialog.FileName, false);
            }
		}

		/// <summary>
		/// Resets the archive attribute of all backed up files and deletes the backup archive.
		/// </summary>
		/// <param name="logFile">The logfile to use for the undo process.</param>
		/// <param name="autoRollback">True if the rollback is an automatic action after an aborted backup.</param>
		private void CommandUndoBackup(string logFile, bool autoRollback)
		{
			// The log's first line is @C/ followed by a row count, and its second line is the
			// fixed header. A missing or zero count is treated like a wrong header. An empty file
			// makes the first StartsWith fail, which ends in the general catch below with an error
			// message.
			int rowCount = 0;
			StreamReader sr = null;
			try
			{
				sr = new StreamReader(logFile);
				// Read count row
				string row = sr.ReadLine();
				// Substring(3) skips the three prefix characters, so @C/120 gives a count of 120.
				if(row.StartsWith("@C/"))
				{
					int.TryParse(row.Substring(3), out rowCount);
				}

				// Read line 2 "TaskBAR backup transaction log" and check count
				row = sr.ReadLine();
				// The row count sets the progress window's maximum, and each following row
				// advances it by one.
				if(row == "@H/TaskBAR backup transaction log" && rowCount > 0)
				{
					// Create progress window
					TaskBAR.Forms.frmProgress frmP = new TaskBAR.Forms.frmProgress(rowCount);
					frmP.Title = "Rollback...";
					frmP.Owner = this;
					frmP.Left = Left + (Width - frmP.Width) / 2;
					frmP.Top = Top + (Height - frmP.Height) / 2;
					frmP.Show();
					Application.DoEvents();

					// Read row 3
					int lastFileRow = 0;
					string archive = "";
					bool success = false;
					row = sr.ReadLine();
					while(row != null)
					{
						// The @A, @F and @S rows are recognised by two characters, but their
						// values also start at index 3, so each prefix is taken to be three
						// characters long: @F/C:\data\a.txt gives C:\data\a.txt.
						if(row.StartsWith("@V/"))
						{
							// Version
							int.TryParse(row.Substring(3), out lastFileRow);
						}
						else if(row.StartsWith("@A"))
						{
							// Archive name
							archive = row.Substring(3);
						}
						else if(row.StartsWith("@F"))
						{
							// Backup file entry
							bool tryAgain = true;
							// Each file is retried until it succeeds or the user picks Ignore;
							// Abort closes the log and leaves the method, so the archive is not
							// deleted and the view is not refreshed.
							while(tryAgain)
							{
								// Set archive bit
								try
								{
									FileInfo f = new FileInfo(row.Substring(3));
									File.SetAttributes(f.FullName, f.Attributes | FileAttributes.Archive);
									// Catalog histories hold archive names without folders, so
									// only the file name of the @A value is matched.
									RemoveFileVersionFromCatalog(f, Path.GetFileName(archive));
									tryAgain = false;
								}
								catch(Exception err)
								{
									DialogResult res = MessageBox.Show(this,
										"Cannot set archive bit of file\r\n\"" + row.Substring(3) + "\".\r\n\r\n(" + err.Message + ")",
										"Undo error",
										MessageBoxButtons.AbortRetryIgnore,
										MessageBoxIcon.Error,
										MessageBoxDefaultButton.Button3);
									// Ignore is the default button, so pressing Enter skips just
									// this file.
									if(res == DialogResult.Abort)
									{
										sr.Close();
										return;
									}
									else if(res == DialogResult.Ignore)
									{
										tryAgain = false;
									}
								}
							}
						}
						else if(row.StartsWith("@S"))
						{
							// END tag reached
							if(!row.Substring(3).StartsWith("ok"))
							{
								// Backup failed, do nothing -> abort reading
								break;
							}
							else
							{
								// An @S row ends reading either way; only a value starting with ok
								// counts as a complete backup.
								success = true;
								break;
							}
						}
						frmP.Increment();
						row = sr.ReadLine();
					}
					frmP.Close();

					// Delete temporary archive
					try
					{
						// The archive is deleted whether or not the end row said ok, using the @A
						// value exactly as written in the log.
						File.Delete(archive);
					}
					catch(Exception err)
					{
						MessageBox.Show(this,
							"Deleting the backup archive failed:\r\n" + archive + "\r\n\r\n(" + err.Message + ")",
							"Deleting archive failed",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
					}
					// An automatic rollback after a cancelled backup shows no closing message;
					// CommandBackup sets its own status text.
					if(!autoRollback)
					{
						if(!success)
						{
							MessageBox.Show(this,
								"Undo done. The backup does not seem to be complete.",
								"Undo done - incomplete backup",
								MessageBoxButtons.OK,
								MessageBoxIcon.Information);
						}
						else
						{
							CommandRefresh(false);
							MessageBox.Show(this,
								"Undo done.",
								"Undo done",
								MessageBoxButtons.OK,
								MessageBoxIcon.Information);
						}
					}
				}
				else
				{
					// Header does not match
					MessageBox.Show(this,
						"The selected file is not a TaskBAR backup transaction logfile.",
						"Invalid header",
						MessageBoxButtons.OK,
						MessageBoxIcon.Error);
				}

				sr.Close();
			}
			catch(Exception err)
			{
				if(sr != null)
					sr.Close();
				MessageBox.Show(this,
					"An exception occured while undoing backup:\r\n\r\n" + err.Message,
					"Undo error",
					MessageBoxButtons.OK,
					MessageBoxIcon.Error);
			}
			CommandRefresh(false);
		}

		/// <summary>
		/// After a set loads, LoadCatalogue replaces the tree with that set's catalog; the previous
		/// tree is not written out here. The remembered set location changes only when the load
		/// succeeds.
		/// </summary>
		private void mnuFileLoad_Click(object sender, System.EventArgs e)
		{
			if(lastSetPath != "")
				openSetDialog.InitialDirectory = lastSetPath;
			if(openSetDialog.ShowDialog(this) == DialogResult.OK)
			{
				if(LoadSet(openSetDialog.FileName))
				{
					// The catalog depends on the newly loaded settings, so it is read only after
					// LoadSet has returned true.
					LoadCatalogue();
					// Update title bar
					lastSetPath = Path.GetDirectoryName(openSetDialog.FileName);
					lastSetFile = Path.GetFileName(openSetDialog.FileName);
					lblStatus.Text = " Set file \"" + lastSetFile + "\" loaded.";
				}
				else
					lblStatus.Text = " Loading failed.";
			}
		}

		/// <summary>
		/// Saves the catalog, then the settings, to their current files. An exception from either
		/// is caught and shown, and the status line reports the failure.
		/// </summary>
		private void mnuFileSave_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Save set with current file name
				SaveCatalogue();
				Settings.Instance.Save();
				lastSetFile = Path.GetFileName(Settings.Instance.FileName);
				lblStatus.Text = " Set file \"" + lastSetFile + "\" saved.";
				MakeWindowCaption();
			}
			catch(System.Exception excep)
			{
				MessageBox.Show(this, 
					"An error occured while saving: " + excep.Message,
					this.Text,
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				lblStatus.Text = " Saving failed.";
			}
		}

		/// <summary>
		/// The catalog is renamed to match the new set file with a .brc extension, so
		/// D:\sets\home.xml pairs with D:\sets\home.brc. The name changes before both saves, so
		/// SaveCatalogue writes to the new file.
		/// </summary>
		private void mnuFileSaveAs_Click(object sender, System.EventArgs e)
		{
			// Show current path and filename
			if(lastSetPath != "")
				saveSetDialog.InitialDirectory = lastSetPath;
			saveSetDialog.FileName = lastSetFile;
			if(saveSetDialog.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					// The name is changed before the try can fail, so a failed save still leaves
					// the new catalog name in the settings.
					Settings.Instance.CatalogName = Path.ChangeExtension(saveSetDialog.FileName, ".brc");
					SaveCatalogue();
					Settings.Instance.Save(saveSetDialog.FileName);
					// Update title bar
					lastSetPath = Path.GetDirectoryName(saveSetDialog.FileName);
					lastSetFile = Path.GetFileName(saveSetDialog.FileName);
					lblStatus.Text = " Set file saved as \"" + lastSetFile + "\"";
					MakeWindowCaption();
				}
				catch(Exception excep)
				{
					MessageBox.Show(this, 
						"An error occured while saving: " + excep.Message,
						this.Text,
						MessageBoxButtons.OK, 
						MessageBoxIcon.Error);
					lblStatus.Text = " Saving failed.";
				}
			}
		}

		/// <summary>
		/// Settings dialogs follow one pattern: OK with changes marks the set as modified, and the
		/// caption is redrawn after any OK.
		/// </summary>
		private void mnuFileTarget_Click(object sender, System.EventArgs e)
		{
			// Show target options form
			TaskBAR.Forms.frmTarget frm = new TaskBAR.Forms.frmTarget();
			if(frm.ShowDialog(this) == DialogResult.OK)
			{
				if(frm.IsDirty)
				{
					Settings.Instance.Modified = true;
				}
				MakeWindowCaption();
			}
		}

		private void mnuFileSettings_Click(object sender, System.EventArgs e)
		{
			// Show general options form
			TaskBAR.Forms.frmSettings frm = new TaskBAR.Forms.frmSettings();
			if(frm.ShowDialog(this) == DialogResult.OK)
			{
				if(frm.IsDirty)
				{
					Settings.Instance.Modified = true;
				}
				MakeWindowCaption();
			}
		}

		private void mnuFileDeleteCatalog_Click(object sender, System.EventArgs e)
		{
			CommandDeleteCatalog(true);
		}

		private void mnuFileRebuild_Click(object sender, System.EventArgs e)
		{
			CommandRebuildCatalog();
		}

		private void mnuFileVerify_Click(object sender, System.EventArgs e)
		{
			CommandVerify();
		}

		private void mnuFileRefresh_Click(object sender, System.EventArgs e)
		{
			CommandRefresh(true);
		}

		private void mnuFileExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void mnuBackupDo_Click(object sender, System.EventArgs e)
		{
			CommandBackup(true);
		}

		private void mnuBackupFull_Click(object sender, System.EventArgs e)
		{
			CommandBackup(false);
		}

		private void mnuBackupUndo_Click(object sender, System.EventArgs e)
		{
			CommandUndoBackup();
		}

		/// <summary>
		/// Paths are synchronized after every OK, even without changes, so the tree roots always
		/// match the list the dialog leaves behind.
		/// </summary>
		private void mnuBackupPaths_Click(object sender, System.EventArgs e)
		{
			// Show paths form
            TaskBAR.Forms.frmPathList frm = new TaskBAR.Forms.frmPathList();
			if(frm.ShowDialog(this) == DialogResult.OK)
			{
				// Synchronizing before marking the set as modified keeps the tree up to date even
				// when the dialog reports no changes.
				SynchronizePathList();
				if(frm.IsDirty)
				{
					Settings.Instance.Modified = true;
				}
				MakeWindowCaption();
			}
		}

		private void mnuBackupFilter_Click(object sender, System.EventArgs e)
		{
            TaskBAR.Forms.frmFilter frm = new TaskBAR.Forms.frmFilter();
			if(frm.ShowDialog() == DialogResult.OK)
			{
				if(frm.IsDirty)
				{
					Settings.Instance.Modified = true;
				}
				MakeWindowCaption();
			}
		}

		private void mnuRestoreSel_Click(object sender, System.EventArgs e)
		{
			if(tvCatalog.SelectedNode != null)
				CommandRestore((FileTreeNode)tvCatalog.SelectedNode, 0);
		}

		private void mnuRestoreAll_Click(object sender, System.EventArgs e)
		{
			CommandRestore(null, 0);
		}

		/// <summary>
		/// Loads a key file and remembers its path on success. The dialog starts at the last key
		/// file, with the all-files filter when that file does not end in .key, so it is still
		/// listed.
		/// </summary>
		private void mnuEncryptionLoadFile_Click(object sender, System.EventArgs e)
		{
			openKeyDialog.FileName = Settings.Instance.LastKeyFile;
			if(Settings.Instance.LastKeyFile != "" && Path.GetExtension(Settings.Instance.LastKeyFile).ToLower() != ".key")
				openKeyDialog.FilterIndex = 2;
			else
				openKeyDialog.FilterIndex = 1;
			if(openKeyDialog.ShowDialog(this) == DialogResult.OK)
			{
				// Load key
				if(currentKey.LoadFromFile(openKeyDialog.FileName))
				{
					Settings.Instance.LastKeyFile = openKeyDialog.FileName;
				};
			}
			// Runs even when the dialog was cancelled, so the Forget menu always reflects the key
			// now held.
			mnuEncryptionForgetKey.Enabled = currentKey.IsValid;
		}

		private void mnuEncryptionLoadPw_Click(object sender, System.EventArgs e)
		{
			// Display password form
            TaskBAR.Forms.frmKeyPassword frm = new TaskBAR.Forms.frmKeyPassword();
			if(frm.ShowDialog(this) == DialogResult.OK)
			{
				// Load key
				currentKey.LoadFromPassword(frm.Password);
				mnuEncryptionForgetKey.Enabled = currentKey.IsValid;
			}
		}

		/// <summary>
		/// The new key is written to the chosen file as a small XML document with its length and
		/// hex data. It is not loaded as the current key, and cancelling the dialog discards it.
		/// </summary>
		private void mnuEncryptionGenerateKey_Click(object sender, System.EventArgs e)
		{
			// Generate new key
			Key myKey = new Key();
			myKey.GenerateNewKey();

			// Save new key to key file
			if(saveKeyDialog.ShowDialog(this) == DialogResult.OK)
			{
				// File.CreateText overwrites an existing file at the chosen path.
				TextWriter tw = File.CreateText(saveKeyDialog.FileName);
				tw.WriteLine("<?xml version=\"1.0\"?>");
				tw.WriteLine("<TaskBAR>");
				tw.WriteLine("  <Key length=\"" + myKey.Length.ToString() + "\">");
				tw.WriteLine("    <data>" + myKey.HexString + "</data>");
				tw.WriteLine("  </Key>");
				tw.WriteLine("</TaskBAR>");
				tw.Close();
			}
		}

		/// <summary>
		/// A fresh Key replaces the loaded one, and the Forget menu follows its validity.
		/// </summary>
		private void mnuEncryptionForgetKey_Click(object sender, System.EventArgs e)
		{
			currentKey = new Key();
			mnuEncryptionForgetKey.Enabled = currentKey.IsValid;
		}

		private void mnuEncryptionSettings_Click(object sender, System.EventArgs e)
		{
			// Show encryption settings form
			TaskBAR.Forms.frmEncryptionSettings frm = new TaskBAR.Forms.frmEncryptionSettings();
			if(frm.ShowDialog() == DialogResult.OK)
			{
				if(frm.IsDirty)
				{
					Settings.Instance.Modified = true;
				}
				MakeWindowCaption();
			}
		}

		private void mnuHelpAbout_Click(object sender, System.EventArgs e)
		{
			TaskBAR.Forms.frmAbout frm = new TaskBAR.Forms.frmAbout();
			frm.ShowDialog();
		}

		/// <summary>
		/// Opens the project's web page through the shell's open verb.
		/// </summary>
		private void mnuHelpLink_Click(object sender, System.EventArgs e)
		{
			string url = "http://project.example";
			ShellHelper.ShellExecuteEx(url, "open");
		}

		/// <summary>
		/// Restores the version chosen in the list; its row index is passed as the version index.
		/// </summary>
		private void mnuCtxRestoreVersion_Click(object sender, System.EventArgs e)
		{
			if(tvCatalog.SelectedNode != null && lstVersions.SelectedIndex != -1)
			{
				// Restore version
				CommandRestore((FileTreeNode)tvCatalog.SelectedNode, lstVersions.SelectedIndex);
			}
		}

		private void mnuCtxRestoreOpen_Click(object sender, System.EventArgs e)
		{
			FileTreeNode ftn = tvCatalog.SelectedNode as FileTreeNode;
			if(ftn != null && lstVersions.SelectedIndex != -1)
			{
				// Open version
				CommandOpenFromArchive(ftn, lstVersions.SelectedIndex);
			}
		}

		private void mnuContextRestore_Click(object sender, System.EventArgs e)
		{
			if(tvCatalog.SelectedNode != null)
			{
				// Restore version
				CommandRestore((FileTreeNode)tvCatalog.SelectedNode, 0);
			}
		}

		private void mnuContextOpen_Click(object sender, System.EventArgs e)
		{
			FileTreeNode ftn = tvCatalog.SelectedNode as FileTreeNode;
			if(ftn != null)
			{
				// Open latest version
				CommandOpenFromArchive(ftn, 0);
			}
		}

		/// <summary>
		/// Adds a folder as a new backup path. The path is lower-cased, an existing equal root is
		/// just selected, and a path nested in an existing root, or holding one, is refused.
		/// Appending a separator to both sides keeps c:\data2 from counting as nested in c:\data,
		/// while c:\data\docs is refused.
		/// </summary>
		private void mnuContextAddPath_Click(object sender, System.EventArgs e)
		{
			// Add new path to paths list
			if(folderBrowser.ShowDialog() == DialogResult.OK)
			{
				// The lower-cased path is what goes into the path list and becomes the root
				// caption.
				string newPath = folderBrowser.SelectedPath.ToLower();
				foreach(TreeNode rootNode in tvCatalog.Nodes)
				{
					if(rootNode.Text.ToLower() == newPath.ToLower())
					{
						tvCatalog.SelectedNode = rootNode;
						tvCatalog.Focus();
						return;
					}
					else if((rootNode.Text.ToLower() + Path.DirectorySeparatorChar).StartsWith(newPath + Path.DirectorySeparatorChar) || (newPath + Path.DirectorySeparatorChar).StartsWith(rootNode.Text.ToLower() + Path.DirectorySeparatorChar))
					{
						// The conflicting root is selected after the message so the user can see
						// which path blocks the new one.
						MessageBox.Show(
							this,
							"The new path must not be a subfolder of an already existing path and no existing path must be a subfolder of the new path." +
							"\r\rNew path: " + newPath + "\r\rExisting path: " + rootNode.Text.ToLower(),
							"Cannot add path",
							MessageBoxButtons.OK,
							MessageBoxIcon.Error);
						tvCatalog.SelectedNode = rootNode;
						tvCatalog.Focus();
						return;
					}
				}
				// The path is added to the settings first, and SynchronizePathList then builds its
				// root and moves matching unknown-root leaves into it.
				Settings.Instance.PathList.Add(newPath);
				SynchronizePathList();
				Settings.Instance.Modified = true;
				MakeWindowCaption();
			}
		}

		/// <summary>
		/// Removes the first configured path equal to the selected root's text, ignoring case.
		/// SynchronizePathList then moves that root's files into the unknown root. It runs even
		/// when no path matched.
		/// </summary>
		private void mnuContextDeletePath_Click(object sender, System.EventArgs e)
		{
			if(tvCatalog.SelectedNode != null)
			{
				for(int j=0; j<Settings.Instance.PathList.Count; j++)
				{
					if(Settings.Instance.PathList[j].ToLower() == tvCatalog.SelectedNode.Text.ToLower())
					{
						Settings.Instance.PathList.RemoveAt(j);
						Settings.Instance.Modified = true;
						MakeWindowCaption();
						break;
					}
				}
				// Synchronizing after removal moves the deleted root's files into the unknown
				// root, so their histories stay in the catalog.
				SynchronizePathList();
			}
		}

		#region Status bar progress bar management
		/// <summary>
		/// Marquee style is for work of unknown length, and it ignores the percentage helpers.
		/// </summary>
		private void ShowStatusProgress()
		{
			pgStatus.Style = ProgressBarStyle.Marquee;
			pgStatus.Visible = true;
		}
		/// <summary>
		/// Switches to block style and resets the counters. max is in caller units, such as catalog
		/// entries or bytes, while the bar itself always runs from 0 to 100.
		/// </summary>
		private void ShowStatusProgress(long max)
		{
			progMax = max;
			progVal = 0;
			pgStatus.Style = ProgressBarStyle.Blocks;
			pgStatus.Value = 0;
			pgStatus.Maximum = 100;
			pgStatus.Visible = true;
		}
		private void HideStatusProgress()
		{
			pgStatus.Visible = false;
		}
		private void UpdateStatusProgressInc()
		{
			progVal ++;
			// Multiplying before dividing keeps integer precision: progVal 3 and progMax 12 give
			// 300 / 12 = 25, while dividing first would give 0.
			pgStatus.Value = (int)(100 * progVal / progMax);
            if (splashScreen.Visible)
                splashScreen.ProgressValue = pgStatus.Value;
		}
		private void UpdateStatusProgressInc(long increment)
		{
			progVal += increment;
			pgStatus.Value = (int)(100 * progVal / progMax);
            if (splashScreen.Visible)
                splashScreen.ProgressValue = pgStatus.Value;
		}
		/// <summary>
		/// Sets an absolute position in the same units as progMax, instead of adding to the current
		/// one.
		/// </summary>
		private void UpdateStatusProgressAbs(long value)
		{
			progVal = value;
			pgStatus.Value = (int)(100 * progVal / progMax);
            if (splashScreen.Visible)
                splashScreen.ProgressValue = pgStatus.Value;
		}
		#endregion

		/// <summary>
		/// Runs before frmMain_Closed. Cancel keeps the window open, so the catalog save in Closed
		/// is skipped as well. Yes saves the settings, and No closes without saving them.
		/// </summary>
		private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			if(Settings.Instance.Modified)
			{
				DialogResult res = MessageBox.Show(
					this,
					"Settings have been changed. Do you want to save them?",
					"Task:BAR - Save settings?",
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button1
					);
				// Settings.Instance.Save writes to the set file currently loaded.
				if(res == DialogResult.Yes)
					Settings.Instance.Save();
				else if(res == DialogResult.Cancel)
					e.Cancel = true;
			}
		}

        /// <summary>
        /// Pumps messages only when the shared counter is a multiple of modValue. With 500 that
        /// happens at counts 500, 1000 and so on. Because the counter is never reset, the first
        /// pump in a new loop can come sooner.
        /// </summary>
        private void DoEvents(long modValue)
        {
			// Stop blocking of machine if processing
			// huge amounts of files and directories
            eventCounter ++;
            // A modValue of 1 pumps on every call.
            if ((eventCounter % modValue) == 0)
            {
                System.Windows.Forms.Application.DoEvents();
            }
		}
	}
}
