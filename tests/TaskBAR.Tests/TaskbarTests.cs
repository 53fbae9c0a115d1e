/*
 * Checks Taskbar's click handling: Click raises the protected OnMouseDown and OnMouseUp through
 * reflection at x 5 and a given y, and TaskClicked records each reported index.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using TaskBAR;
using Xunit;

namespace TaskBAR.Tests
{
	public class TaskbarTests
	{
		private static void Click(Taskbar bar, int y)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 5, y, 0);
			foreach(string method in new[] { "OnMouseDown", "OnMouseUp" })
				typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { e });
		}

		[Fact]
		public void ClickReportsTheTaskUnderThePointerAndNothingBelowTheTasks()
		{
			Taskbar bar = new Taskbar();
			bar.ImageList = new ImageList();
			bar.ImageList.ImageSize = new Size(32, 32);
			for(int i = 0; i < 6; i++)
				bar.ImageList.Images.Add(new Bitmap(32, 32));
			List<int> clicked = new List<int>();
			bar.TaskClicked += delegate(object sender, TaskEventArgs e) { clicked.Add(e.TaskIdx); };

			Click(bar, 40);
			Click(bar, 200);
			bar.Disable(0);
			Click(bar, 10);

			// With 32-pixel images, y 40 is expected to hit task 1, y 200 lies below the six
			// tasks, and y 10 falls on the disabled task 0, so only 1 is reported.
			Assert.Equal(new[] { 1 }, clicked);
		}
	}
}
