/*
 * Custom control that draws a vertical stack of task images from an ImageList, using three images
 * per task: normal at i*3, disabled at i*3+1 and hover at i*3+2. Each row is the image height plus
 * verticalSpace high. The mouse handlers turn a y position into a task index, track the hovered
 * and pressed task, and raise TaskHoover and TaskClicked. Disabled tasks are drawn greyed and
 * cannot be hovered or clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TaskBAR
{
	/// <summary>
	/// Summary description for Taskbar.
	/// </summary>
	public class Taskbar : System.Windows.Forms.UserControl
	{
		private ImageList imageList;
		int mouseDownItem = -1;
		/// <summary>
		/// Enabled flag per task, all set true in the constructor. There are 100 slots, so an index
		/// of 100 or more passed to Disable or Enable throws IndexOutOfRangeException.
		/// </summary>
		bool[] imageState = new bool[100];
		int verticalSpace = 2;
		int hooverItem = -1;

		public event TaskClicked TaskClicked;
		public event TaskHoover TaskHoover;

		public Taskbar()
		{
			InitializeComponent();

			for(int i = 0;i < imageState.Length;i++)
			{
				imageState[i] = true;
			}
		}

		public ImageList ImageList
		{
			get
			{
				return imageList;
			}
			set
			{
				imageList = value;
			}
		}

		public int VerticalSpace
		{
			get
			{
				return verticalSpace;
			}
			set
			{
				verticalSpace = value;
				// Row positions depend on the spacing, so the whole control is repainted.
				this.Refresh();
			}
		}

		#region Diable methods

		public void Disable(int index)
		{
			if(imageState[index])
			{
				imageState[index] = false;
				// Repaints only that task's row.
				this.Invalidate(GetTaskRect(index, index));
			}
		}

		public void Enable(int index)
		{
			if(!imageState[index])
			{
				imageState[index] = true;
				this.Invalidate(GetTaskRect(index, index));
			}
		}

        #endregion
		#region Method / control events

		private void InitializeComponent()
		{
			// 
			// Taskbar
			// 
			this.SuspendLayout();
			this.Name = "Taskbar";
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Taskbar_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Taskbar_MouseMove);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Taskbar_Paint);
			this.MouseLeave += new System.EventHandler(this.Taskbar_MouseLeave);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Taskbar_MouseUp);
			this.ResumeLayout(false);
		}

		private void Taskbar_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			int x = 0;
			int y = 0;

			if(imageList != null)
			{
				// Draws Images.Count / 3 tasks. Any leftover one or two images are ignored.
				for(int i = 0;i < imageList.Images.Count / 3;i++)
				{
					if(imageState[i])
					{
						if(i == hooverItem)
						{
							e.Graphics.DrawImage(imageList.Images[i * 3 + 2], x, y);
						}
						else
						{
							e.Graphics.DrawImage(imageList.Images[i * 3 + 0], x, y);
						}
					}
					else
					{
						e.Graphics.DrawImage(imageList.Images[i * 3 + 1], x, y);
					}

					y += imageList.Images[i * 3 + 0].Height + verticalSpace;
				}
			}
		}

		private void Taskbar_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left && imageList != null)
			{
				int selTask = GetSelectedTask(e.X, e.Y);
		
				// A click counts only when the button is released over the same task it was
				// pressed on, and not over empty space or a disabled task (-1).
				if(selTask == mouseDownItem && selTask != -1)
				{
					mouseDownItem = -1;

					if(TaskClicked != null)
						TaskClicked(this, new TaskEventArgs(selTask));
				}
			}
		}

		private void Taskbar_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int selTask = GetSelectedTask(e.X, e.Y);

			if(selTask != hooverItem)
			{
				// Invalidates one band spanning the old and new hover rows so both redraw. Going
				// from -1 to 2 with height 32 and spacing 2 gives a band from y=-34 to y=102,
				// which covers rows 0 to 2.
				Invalidate(GetTaskRect(hooverItem, selTask));

				hooverItem = selTask;

				if(TaskHoover != null)
					TaskHoover(this, new TaskEventArgs(hooverItem));
			}
		}

		private int GetSelectedTask(int x, int y)
		{
			int selTask = -1;

			if(imageList != null)
			{
				// Integer division maps y to a row, with the gap below each image counting as that
				// task. For example, y=70 with height 32 and spacing 2 gives 70/34 = 2.
				selTask = y / (imageList.ImageSize.Height + verticalSpace);

				// Rows past the last task, and disabled tasks, return -1.
				if(selTask < 0 || selTask > imageList.Images.Count / 3 - 1 || !imageState[selTask])
					selTask = -1;
			}

			return selTask;
		}

		private Rectangle GetTaskRect(int taskIdx1, int taskIdx2)
		{
			Rectangle rect = new Rectangle();

			if(imageList != null)
			{
				int pos1 = (taskIdx1 < taskIdx2) ? taskIdx1 : taskIdx2;
				int pos2 = (taskIdx1 < taskIdx2) ? taskIdx2 : taskIdx1;

				int yPos1 = pos1 * (imageList.ImageSize.Height + verticalSpace);
				// Uses pos2 + 1 so that the band includes the whole of the lower row.
				int yPos2 = (pos2 + 1) * (imageList.ImageSize.Height + verticalSpace);

				rect.X = 0;
				rect.Width = this.Width;

				rect.Y = yPos1;
				rect.Height = yPos2 - yPos1;

				return rect;
			}

			// Without an image list, the whole control is invalidated.
			rect.X = 0;
			rect.Y = 0;
			rect.Width = this.Width;
			rect.Height = this.Height;

			return rect;
		}

		private void Taskbar_MouseLeave(object sender, System.EventArgs e)
		{
			if(hooverItem != -1)
			{
				Invalidate(GetTaskRect(hooverItem, hooverItem));

				hooverItem = -1;

				if(TaskHoover != null)
					TaskHoover(this, new TaskEventArgs(hooverItem));
			}
		}

		private void Taskbar_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Remembered so that MouseUp can require the release to land on the same task.
			mouseDownItem = GetSelectedTask(e.X, e.Y);
		}

        #endregion

    }

	/// <summary>
	/// Carries a task index for TaskClicked and TaskHoover. In hover events, -1 means no task.
	/// </summary>
	public class TaskEventArgs : EventArgs
	{
		private int taskIdx;

		public TaskEventArgs(int taskIdx)
		{
			this.taskIdx = taskIdx;
		}

		public int TaskIdx
		{
			get
			{
				return taskIdx;
			}
		}
	}
}
