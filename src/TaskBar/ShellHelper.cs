using System;
using System.Diagnostics;

namespace TaskBAR
{
	/// <summary>
	/// Runs shell verbs on files.
	/// </summary>
	public class ShellHelper
	{
		/// <summary>
		/// Runs the shell verb (such as "open" or "openas") on the file or address. Throws
		/// Win32Exception when the shell cannot run it or the user cancels its dialog.
		/// </summary>
		public static void ShellExecuteEx(string file, string verb)
		{
			ProcessStartInfo info;
			if(Environment.OSVersion.Platform == PlatformID.Unix)
			{
				// Mono's shell execute does not reach the desktop's opener on every machine, so it
				// is started itself; it knows no verbs.
				info = new ProcessStartInfo("xdg-open", "\"" + file + "\"");
				info.UseShellExecute = false;
			}
			else
			{
				info = new ProcessStartInfo(file);
				info.Verb = verb;
				info.UseShellExecute = true;
				info.ErrorDialog = true;
			}
			Process.Start(info);
		}
	}
}
