/*
 * Shows a progress window in one of two modes, chosen by the constructor. Caption mode hides the
 * bar and counts directories and files in two labels. Bar mode hides the labels and steps a bar
 * from 0 up to a given maximum. The Cancel button only sets a flag, so the caller doing the work
 * must poll Cancel between steps.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TaskBAR.Forms
{
	/// <summary>
	/// Summary description for frmProgress.
	/// </summary>
	public class frmProgress : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ProgressBar pgMain;
		private int callCounter = 0;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Label lblDir;
		private System.Windows.Forms.Label lblFile;
		private bool cancel = false;
		private int files = 0;
		private int directories = 0;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Caption mode hides the bar because the directory label sits on top of it.
		/// </summary>
		public frmProgress(string caption)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.Text = caption;
			this.pgMain.Visible = false;
		}

		/// <summary>
		/// Bar mode hides the labels for the same overlap and sets the range to 0..max.
		/// </summary>
		public frmProgress(int max)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			this.lblFile.Visible = false;
			this.lblDir.Visible = false;
			this.pgMain.Minimum = 0;
			this.pgMain.Value = 0;
			this.pgMain.Maximum = max;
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


		public void AddFile()
		{
			this.files++;
			this.lblFile.Text = "Files: " + this.files.ToString();
		}

		public void AddPath()
		{
			this.directories++;
			this.lblDir.Text = "Directories: " + this.directories.ToString();
		}

		/// <summary>
		/// Stops at Maximum, so the ProgressBar never rejects the value. Every 101st step pumps the
		/// message loop, which lets the window repaint and a Cancel click be handled; for example,
		/// when the counter reaches 101, DoEvents runs and the counter restarts from 0.
		/// </summary>
		public void Increment()
		{
			if(this.pgMain.Value < this.pgMain.Maximum)
			{
				this.pgMain.Value+= 1;
				this.callCounter++;
				if (this.callCounter > 100)
				{
					Application.DoEvents();
					this.callCounter = 0;
				}
			}
		}

		public int Value
		{
			get
			{
				return this.pgMain.Value;
			}
			set
			{
				this.pgMain.Value = value;
			}
		}

		public int Max
		{
			get
			{
				return this.pgMain.Maximum;
			}
			set
			{
				this.pgMain.Maximum = value;
			}
		}


		/// <summary>
		/// Property is used by other classes to set the title of the window.
		/// </summary>
		public string Title
		{
			set
			{
				this.Text = value;
			}
			get
			{
				return this.Text;
			}
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pgMain = new System.Windows.Forms.ProgressBar();
			this.cmdCancel = new System.Windows.Forms.Button();
			this.lblDir = new System.Windows.Forms.Label();
			this.lblFile = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pgMain
			// 
			this.pgMain.Location = new System.Drawing.Point(16, 16);
			this.pgMain.Name = "pgMain";
			this.pgMain.Size = new System.Drawing.Size(312, 24);
			this.pgMain.TabIndex = 0;
			// 
			// cmdCancel
			// 
			this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cmdCancel.Location = new System.Drawing.Point(248, 56);
			this.cmdCancel.Name = "cmdCancel";
			this.cmdCancel.TabIndex = 1;
			this.cmdCancel.Text = "Cancel";
			this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
			// 
			// lblDir
			// 
			this.lblDir.Location = new System.Drawing.Point(16, 24);
			this.lblDir.Name = "lblDir";
			this.lblDir.Size = new System.Drawing.Size(120, 16);
			this.lblDir.TabIndex = 2;
			this.lblDir.Text = "Directories:";
			// 
			// lblFile
			// 
			this.lblFile.Location = new System.Drawing.Point(16, 48);
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size(120, 16);
			this.lblFile.TabIndex = 3;
			this.lblFile.Text = "Files:";
			// 
			// frmProgress
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cmdCancel;
			this.ClientSize = new System.Drawing.Size(338, 120);
			this.ControlBox = false;
			this.Controls.Add(this.lblFile);
			this.Controls.Add(this.lblDir);
			this.Controls.Add(this.cmdCancel);
			this.Controls.Add(this.pgMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmProgress";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Backing up...";
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Disabling the button blocks repeat clicks; the work stops only once the caller reads
		/// Cancel.
		/// </summary>
		private void cmdCancel_Click(object sender, System.EventArgs e)
		{
			this.cancel = true;
			this.cmdCancel.Enabled = false;
		}

		public bool Cancel
		{
			get
			{
				return this.cancel;
			}
		}
	}
}
