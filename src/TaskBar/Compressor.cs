using System;
using System.Reflection;
using System.IO;
using System.Security.Cryptography;

using ICSharpCode.SharpZipLib.Checksums;
using ICSharpCode.SharpZipLib.Zip;

namespace TaskBAR
{
	/// <summary>
	/// Summary description for Compressor.
	/// </summary>
	public class Compressor
	{
		// Defines the file system on the host that was used for creating the archiv
		private const int HOST_SYSTEM_NTFS = 10; 
		// encryption stream for output
		private CryptoStream encStream = null;
		// Output stream to write zip file
		private ZipOutputStream outputStream;
		// Output file stream :-)
		private FileStream fileStream = null;


		/// <summary>
		/// Constructor for a new zip archive file
		/// </summary>
		/// <param name="outputFileName">The zip file to create</param>
		public Compressor(string outputFileName, Key key)
		{
			// Create header for archiv
			ArchivHeader header = new ArchivHeader(key);
			if (key != null && key.IsValid)
			{
				// ecrypted stream
				fileStream = File.Create(outputFileName);
				// Both branches write the header first, so its bytes come before any zip data in
				// the file.
				encStream = key.GetEncryptStream(fileStream);
				// Write header into file
				header.WriteHeader(encStream);
				// Use a ZIP ouptut stream
				// and ICSharpCode.SharpZip lib
				outputStream = new ZipOutputStream(encStream);
			}
			else
			{
				fileStream = File.Create(outputFileName);
				// Write header into file
				header.WriteHeader(fileStream);
				// No encryption
				outputStream = new ZipOutputStream(fileStream);
			}
			// Set compression mode to deflate by default (0=store, 9=compress)
			outputStream.SetLevel(6);
			// Set comment for ZIP files to indicate its authority
			Version taskbarVersion = Assembly.GetExecutingAssembly().GetName().Version;
			// Decompressor parses this comment, e.g. version 1.2.3 gives "TB,1,2,3"; changing the
			// format changes how archives are extracted.
			outputStream.SetComment("TB," + taskbarVersion.Major + "," + taskbarVersion.Minor + "," + taskbarVersion.Build);
		}

		/// <summary>
		/// Add the given file by its FileInfo object
		/// </summary>
		/// <param name="fi">file info for this file</param>
		public void AddFile(FileInfo fi)
		{
			// Use backup semantic
			ZipEntry entry = new ZipEntry(fi.FullName);
			// The write time and attributes stored here are reapplied on restore.
			entry.DateTime = fi.LastWriteTime;
			entry.ExternalFileAttributes = (int)fi.Attributes;
			try
			{
				// SharpZipLib's ArgumentOutOfRangeException here is reported as
				// ArchiveSizeException.
				outputStream.PutNextEntry(entry);
			}
			catch (ArgumentOutOfRangeException)
			{
				throw new ArchiveSizeException();
			}
			// Encrypted files are stored as EFS raw data; Decompressor.Extract chooses its restore
			// path from the same attribute.
			if ((fi.Attributes & FileAttributes.Encrypted) == FileAttributes.Encrypted)
			{
				EncryptedRAW rawBackup = new EncryptedRAW();
				if (rawBackup.Backup(fi.FullName, outputStream) == false)
				{
					throw new UnknownBackupException();
				}
			}
			else
			{
				// Read NTFS ACL's and Alternate data streams if any
				NTFSBackupFile backupFile = new NTFSBackupFile(fi.FullName, true);
				try
				{
					backupFile.Backup(outputStream);
				}
				finally
				{
					backupFile.Dispose();
				}
			}
		}

		/// <summary>
		/// Store the created zip file to disk and close it
		/// </summary>
		public void Save()
		{
			try
			{
				// Close the file
				outputStream.Close();
				// The zip stream is closed first so its trailing data is written before the encryption
				// stream is closed.
				if (encStream != null)
				{
					encStream.Close();
				}
			}
			finally
			{
				// A failed write, such as on a full disk, still releases the archive file.
				fileStream.Close();
			}
		}
	}
	public class ArchiveSizeException : Exception 
	{
		public ArchiveSizeException():base()
		{
		}
	}
	public class UnknownBackupException : Exception 
	{
		public UnknownBackupException():base()
		{
		}
	}
}
