/*
 * Builds a target path by swapping the stored drive root for whichever drive currently carries a
 * given volume label, which it finds by querying WMI logical disks.
 */
using System;
using System.IO;
using System.Management;


namespace TaskBAR
{
	/// <summary>
	/// Summary description for TargetDescriptor.
	/// </summary>
	public class TargetDescriptor
	{
		public bool useMediaName;
		public string mediaName = "";
		public string absPath = "";
		public string tempPath = "";


		/// <summary>
		/// For example, absPath "E:\Backup\x" with the volume found at "F:\" gives "F:\Backup\x".
		/// If no such volume is found, the result is "[label]:\Backup\x".
		/// </summary>
		public string GetTargetPath()
		{
			if(useMediaName)
			{
				string destRoot = Path.GetPathRoot(absPath);
				string destDrive = GetDriveByName(mediaName);
				if(destDrive != "")
				{
					return destDrive + absPath.Substring(destRoot.Length);
				}
				else
				{
					return "[" + mediaName + "]:\\" + absPath.Substring(destRoot.Length);
				}
			}
			else
			{
				return absPath;
			}
		}


		/// <summary>
		/// Compares labels without regard to case and returns the first match's name plus a
		/// separator, or "" when nothing matches.
		/// </summary>
		public string GetDriveByName(string name)
		{
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * From Win32_LogicalDisk "))
			using (ManagementObjectCollection logical_Disks = searcher.Get())
			{
				foreach (ManagementObject disk in logical_Disks)
				{
					using (disk)
					{
						if(disk["VolumeName"]!=null && disk["VolumeName"].ToString().ToLower() == name.ToLower())
						{
							if(disk["Name"]!=null)
								return disk["Name"].ToString() + Path.DirectorySeparatorChar;
							else
								return "";
						}
					}
				}
			}
			return "";
		}
	}
}
