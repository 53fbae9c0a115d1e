/*
 * Wraps a FileInfo with backup flags: whether to include the file, its name inside an archive, and
 * whether backing it up failed. Files over 4294967296 bytes (2^32) start out excluded and marked
 * too large.
 */
using System.IO;

namespace TaskBAR
{
	/// <summary>
	/// Summary description for BackupFileInfo.
	/// </summary>
	/// 

	public class BackupFileInfo
	{
		private FileInfo	fileInfo;
		private bool		include;
		private string		archiveName;
		private bool		toLarge;
		private bool		failed;

		public BackupFileInfo(FileInfo fileInfo)
		{
			this.fileInfo = fileInfo;
			// Exactly 4294967296 bytes is still included. ToLarge has no setter, so it stays as
			// set here even if Include is changed later.
			include = (fileInfo.Length <= 4294967296L);
			toLarge = !include;
			failed = false;
		}
	
		public FileInfo FI
		{
			get
			{
				return fileInfo;
			}
			set
			{
				fileInfo = value;
			}
		}

		public bool Include
		{
			get
			{
				return include;
			}
			set
			{
				include = value;
			}
		}
		public string ArchiveName
		{
			get
			{
				return archiveName;
			}
			set
			{
				archiveName = value;
			}
		}
		public bool ToLarge
		{
			get
			{
				return toLarge;
			}
		}
		public bool Failed
		{
			get
			{
				return failed;
			}
			set
			{
				failed = value;
			}
		}
	}
}
