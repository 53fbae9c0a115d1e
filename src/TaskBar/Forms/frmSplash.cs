/*
 * Borderless splash screen that shows the product version, a task caption and a progress bar. The
 * owner pushes progress through ProgressValue and Task, then calls HideProgress. The form closes
 * once both the one-second timer has ticked and HideProgress has filled the bar, whichever comes
 * last. canClose records which of the two happened first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

namespace TaskBAR.Forms
{
	/// <summary>
	/// Summary description for frmSplash.
	/// </summary>
	public class frmSplash : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer tmrSplash;
		private System.Windows.Forms.ProgressBar pgSplash;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.Label lblTask;
		/// <summary>
		/// Set by the timer tick when the bar is not yet full, so that HideProgress knows it may
		/// close at once.
		/// </summary>
		private bool canClose = false;

		public frmSplash()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSplash));
			this.tmrSplash = new System.Windows.Forms.Timer(this.components);
			this.pgSplash = new System.Windows.Forms.ProgressBar();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblTask = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// tmrSplash
			// 
			this.tmrSplash.Interval = 1000;
			this.tmrSplash.Tick += new System.EventHandler(this.tmrSplash_Tick);
			// 
			// pgSplash
			// 
			this.pgSplash.BackColor = System.Drawing.Color.Black;
			this.pgSplash.Location = new System.Drawing.Point(12, 118);
			this.pgSplash.Name = "pgSplash";
			this.pgSplash.Size = new System.Drawing.Size(276, 20);
			this.pgSplash.TabIndex = 0;
			// 
			// lblVersion
			// 
			this.lblVersion.AutoSize = true;
			this.lblVersion.BackColor = System.Drawing.Color.Transparent;
			this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblVersion.Location = new System.Drawing.Point(12, 83);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(97, 16);
			this.lblVersion.TabIndex = 1;
			this.lblVersion.Text = "Version 0.0.0";
			// 
			// lblTask
			// 
			this.lblTask.AutoSize = true;
			this.lblTask.BackColor = System.Drawing.Color.Transparent;
			this.lblTask.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTask.Location = new System.Drawing.Point(12, 99);
			this.lblTask.Name = "lblTask";
			this.lblTask.Size = new System.Drawing.Size(76, 16);
			this.lblTask.TabIndex = 2;
			this.lblTask.Text = "Loading...";
			// 
			// frmSplash
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.ClientSize = new System.Drawing.Size(300, 150);
			this.Controls.Add(this.lblTask);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.pgSplash);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "frmSplash";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "frmSplash";
			this.Load += new System.EventHandler(this.frmSplash_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void frmSplash_Load(object sender, System.EventArgs e)
		{
			lblVersion.Text = "Version: " + Application.ProductVersion;
			lblTask.Text = "";
			pgSplash.Value = 0;
			pgSplash.Maximum = 100;
			tmrSplash.Enabled = true;
			this.TopMost = true;
		}

		/// <summary>
		/// Fires only once. If progress is still below maximum, it records that the minimum display
		/// time has passed and leaves closing to HideProgress. Otherwise it closes now.
		/// </summary>
		private void tmrSplash_Tick(object sender, System.EventArgs e)
		{
			tmrSplash.Enabled = false;
			if(this.pgSplash.Value < pgSplash.Maximum)
			{
				canClose = true;
				return;
			}
			Close();
		}

		public int ProgressValue
		{
			set
			{
				// Refresh repaints immediately instead of waiting for the message loop. It is
				// skipped when the value is unchanged.
				if(value != pgSplash.Value)
				{
					pgSplash.Value = value;
					pgSplash.Refresh();
				}
			}
		}

		public string Task
		{
			set
			{
				lblTask.Text = value;
				lblTask.Refresh();
			}
		}

		public void HideProgress()
		{
			// Filling the bar lets a later timer tick close the form. If the tick has already
			// happened, the form closes here.
			pgSplash.Value = pgSplash.Maximum;
			if(canClose)
			{
			    Close();
			}
		}
	
	}
}
