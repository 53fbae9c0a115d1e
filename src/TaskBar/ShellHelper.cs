using System.Diagnostics;

namespace TaskBAR
{
	/// <summary>
	/// Runs shell verbs on files.
	/// </summary>
	public class ShellHelper
	{
		/// <summary>
		/// Runs the shell verb (such as "open" or "openas") on the file. Throws Win32Exception when
		/// the shell cannot run it or the user cancels its dialog.
		/// </summary>
		public static void ShellExecuteEx(string file, string verb)
		{
			ProcessStartInfo info = new ProcessStartInfo(file);
			info.Verb = verb;
			info.UseShellExecute = true;
			info.ErrorDialog = true;
			Process.Start(info);
		}
	}
}
