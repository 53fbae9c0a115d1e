// Stand-in for the framework's WMI classes (System.Management), whose Get() Mono does not implement.
// It answers the one query the program makes, Win32_LogicalDisk, from this machine's mounted drives.
// It holds nothing to release, so Dispose does nothing.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
	/// <summary>
	/// Runs a WMI query; only the class Win32_LogicalDisk is answered.
	/// </summary>
	public class ManagementObjectSearcher : IDisposable
	{
		private string queryString;

		public ManagementObjectSearcher(string queryString)
		{
			this.queryString = queryString;
		}

		/// <summary>
		/// One object per mounted drive: "Name" is its root without the closing separator, as WMI
		/// gives "C:", and "VolumeName" its label (under Mono the mount point).
		/// </summary>
		public ManagementObjectCollection Get()
		{
			if(queryString.IndexOf("Win32_LogicalDisk", StringComparison.OrdinalIgnoreCase) == -1)
				throw new NotSupportedException("Only Win32_LogicalDisk can be queried: " + queryString);
			List<ManagementObject> disks = new List<ManagementObject>();
			foreach(DriveInfo drive in DriveInfo.GetDrives())
			{
				ManagementObject disk = new ManagementObject();
				disk.Properties["Name"] = drive.Name.TrimEnd(Path.DirectorySeparatorChar);
				disk.Properties["VolumeName"] = drive.VolumeLabel;
				disks.Add(disk);
			}
			return new ManagementObjectCollection(disks);
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The objects a query returned.
	/// </summary>
	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		private List<ManagementObject> objects;

		internal ManagementObjectCollection(List<ManagementObject> objects)
		{
			this.objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return objects.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// One WMI object; its properties are read by name, and a missing one reads as null.
	/// </summary>
	public class ManagementObject : IDisposable
	{
		internal Dictionary<string, object> Properties = new Dictionary<string, object>();

		public object this[string propertyName]
		{
			get
			{
				object value;
				Properties.TryGetValue(propertyName, out value);
				return value;
			}
		}

		public void Dispose()
		{
		}
	}
}
