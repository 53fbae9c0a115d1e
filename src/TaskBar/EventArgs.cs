/*
 * Declares the log action and severity enums and two delegate types that take TaskEventArgs.
 */
namespace TaskBAR
{
	public enum	LogAction	{ Backup, Restore, Verify, Info }
	public enum LogClass	{ Info, Warning, Error }
	public delegate void TaskClicked(object sender, TaskEventArgs e);
	public delegate void TaskHoover(object sender, TaskEventArgs e);
}
