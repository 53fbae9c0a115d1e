using Microsoft.Win32;

namespace TaskBAR
{
	/// <summary>
	/// Reads and writes the program's values below a registry key. The path is given with '/'
	/// between its keys; a section names a subkey of it, and "" the key itself.
	/// </summary>
	public class RegistrySettings
	{
		private RegistryKey root;
		private string path;

		public RegistrySettings(RegistryKey root, string path)
		{
			this.root = root;
			this.path = path.Replace('/', '\\');
		}

		/// <summary>
		/// Returns the stored string, or defaultValue when the key or value is missing.
		/// </summary>
		public string ReadValue(string section, string name, string defaultValue)
		{
			return Read(section, name, defaultValue).ToString();
		}

		/// <summary>
		/// Returns the stored number, or defaultValue when the key or value is missing or not a
		/// number.
		/// </summary>
		public int ReadValue(string section, string name, int defaultValue)
		{
			object value = Read(section, name, defaultValue);
			return value is int ? (int)value : defaultValue;
		}

		public void WriteValue(string section, string name, string value)
		{
			Write(section, name, value);
		}

		public void WriteValue(string section, string name, int value)
		{
			Write(section, name, value);
		}

		private string KeyPath(string section)
		{
			return section == "" ? path : path + "\\" + section;
		}

		private object Read(string section, string name, object defaultValue)
		{
			RegistryKey key = root.OpenSubKey(KeyPath(section));
			if(key == null)
				return defaultValue;
			object value = key.GetValue(name, defaultValue);
			key.Close();
			return value;
		}

		private void Write(string section, string name, object value)
		{
			RegistryKey key = root.CreateSubKey(KeyPath(section));
			key.SetValue(name, value);
			key.Close();
		}
	}
}
