using System;

namespace TaskBAR
{
	/// <summary>
	/// Trieb the archive files names to get a value of type DateTime
	/// </summary>
	public class HistoryEntry
	{
		private string archiveFile;
		DateTime ts;
	
		/// <summary>
		/// Expects the name to start with a tick count before the first dot, e.g. "12345.zip" gives
		/// new DateTime(12345).
		/// </summary>
		public HistoryEntry(string file)
		{
			archiveFile = file;
			int i = file.IndexOf(".");
			// Without a dot the timestamp is default(DateTime); a non-numeric prefix makes
			// long.Parse throw.
			if (i != -1)
			{
				// determime the timestamp of this entry
				long lTicks = long.Parse(file.Substring(0, i));
				ts = new DateTime(lTicks);
			}
			else
			{
				ts = new DateTime();
			}
		}

		/// <summary>
		/// Return the archive file name
		/// </summary>
		public string Archive
		{
			get
			{
				return archiveFile;
			}
		}

		/// <summary>
		/// Return the timestamp of this the archive
		/// </summary>
		public DateTime Timestamp
		{
			get
			{
				return ts;
			}
		}
	}
}
