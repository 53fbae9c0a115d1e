using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace TaskBAR
{
	/// <summary>
	/// Summary description for Decompressor.
	/// </summary>
	public class Decompressor
	{
		private FileStream fileStream = null;
		private ZipFile zipFile = null;
		private bool leaveArchiveBit;
		private int version;

		/// <summary>
		/// Creates a new <see cref="Decompressor"/> type
		/// </summary>
		/// <param name="archivName">name of the archive to process</param>
		/// <exception cref="MissingFileException">Thrown if the file cannot be found</exception>
		public Decompressor(string archivName, Key key, bool leaveArchiveBit)
		{
			this.leaveArchiveBit = leaveArchiveBit;
			// Parameter checks
			if (File.Exists(archivName) == false)
			{
				// throw exception
				throw new MissingFileException();
			}
			// Open file
			fileStream = File.OpenRead(archivName);
			// Look at header
			Behaviours behave = new Behaviours(fileStream, key);
			try
			{
				behave.CheckHeader();
				if (behave.IsEncrypted)
				{
					// The zip is read from memStream, so behave.Stream is no longer needed after this.
					DecryptedMemoryStream memStream = new DecryptedMemoryStream(behave.Stream);
					behave.Stream.Close();
					zipFile = new ZipFile(memStream);
				}
				else
				{
					// Create file handler
					zipFile = new ZipFile(fileStream);
				}
			}
			catch (CryptographicException e)
			{
				// A damaged encrypted archive, such as a cut one, is reported like a damaged zip.
				fileStream.Close();
				throw new ZipException(e.Message);
			}
			catch
			{
				// No Decompressor is returned to close the archive, so it is closed here.
				fileStream.Close();
				throw;
			}
			// Get the taskbar version which is stored in the archivs comment
			string[] commentParts = zipFile.ZipFileComment.Split(',');
			// A comment not starting with "TB" or with fewer than four parts leaves version at 0,
			// which selects ExtractBefore006.
			if (commentParts.Length >= 4 && commentParts[0] == "TB")
			{
				// will be 3 bytes to hold the version e.g.: 005 or 123
				try
				{
					// "TB,1,2,3" gives 1*1000 + 2*100 + 3 = 1203; if any part fails to parse,
					// version stays 0.
					version = int.Parse(commentParts[1]) * 1000 + 
						int.Parse(commentParts[2]) * 100 +
						int.Parse(commentParts[3]);
				}
				catch(Exception)
				{
					// do nothing 
				}
			}
		}

		/// <summary>
		/// Verfify compresseddata against internal checksums if any exist
		/// </summary>
		/// <returns>false if this archive is corrupted or true if verification was succesful</returns>
		public bool Verify()
		{
			return zipFile.TestArchive(true);
		}

		/// <summary>
		/// Extract the file specified by entryName
		/// </summary>
		/// <param name="entryName">Name of the entry in the zip archive</param>
		/// <param name="destName">destination name of the restored file</param>
		/// <param name="fileDate">file date for destination file</param>
		public bool ExtractFile(string entryName, string destName, DateTime fileDate)
		{
			ZipEntry entry = zipFile.GetEntry(entryName);
			if (entry != null)
			{
				// DateTime.MinValue means no date was given, so the date stored in the entry is
				// used.
				if (fileDate == DateTime.MinValue)
				{
					fileDate = entry.DateTime;
				}
				try
				{
					// Archives written below version 6 are plain copies; newer ones go through the
					// EFS raw or NTFS backup format written by Compressor.AddFile.
					if (version < 6)
					{
						ExtractBefore006(entry, destName, fileDate);
					}
					else
					{
						Extract(entry, destName, fileDate);
					}
					return true;
				}
				catch (UnknownRestoreException)
				{
					return false;
				}
				catch (Win32Exception)
				{
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Close the archive and release
		/// </summary>
		public void Close()
		{
			// Close the file
			zipFile.Close();
			if (fileStream != null)
			{
				fileStream.Close();
			}
		}

		private void Extract(ZipEntry entry, string destName, DateTime fileDate)
		{
			// create directory
			string destPath = Path.GetDirectoryName(destName);
			Directory.CreateDirectory(destPath);
			// create file
			Stream istr = zipFile.GetInputStream(entry);
			// The Encrypted attribute picks the same path that Compressor.AddFile used when
			// writing this entry.
			if ((entry.ExternalFileAttributes & (int) FileAttributes.Encrypted) == (int) FileAttributes.Encrypted)
			{
				// restore encrypted files
				EncryptedRAW rawBackup = new EncryptedRAW();
				if (rawBackup.Restore(istr, destName) == false)
				{
					throw new UnknownRestoreException();
				}
			}
			else
			{
				NTFSBackupFile backupFile = new NTFSBackupFile(destName, false);
				try
				{
					backupFile.Restore(istr);
				}
				finally 
				{
					backupFile.Dispose();
				}
			}
			// File date 
			File.SetLastWriteTime(destName, fileDate);
			// File attributes
			FileAttributes fa = (FileAttributes)entry.ExternalFileAttributes;
			// Unless told to keep it, the archive bit is cleared so the restored file does not
			// look changed.
			if (leaveArchiveBit == false)
			{
				fa = fa & ~(FileAttributes.Archive);
			}
			File.SetAttributes(destName, fa);
		}
		private void ExtractBefore006(ZipEntry entry, string destName, DateTime fileDate)
		{
			// create directory
			string destPath = Path.GetDirectoryName(destName);
			// Handle ExtraData
			FileExtraData fed = new FileExtraData(entry.ExtraData);
			// Directory attributes from the extra data are applied before the directory is
			// created.
			fed.ApplyDirectoryAttributes(Path.GetDirectoryName(entry.Name), destPath);
			// Extract
			Directory.CreateDirectory(destPath);
			FileStream fstr = File.Create(destName);
			try
			{
				Stream istr = zipFile.GetInputStream(entry);
				int size = 2048;
				byte[] buffer = new byte[2048];
				// Copies in 2048-byte chunks until Read returns 0.
				while (size > 0) 
				{
					size = istr.Read(buffer, 0, buffer.Length);
					// append it
					if (size > 0)
					{
						fstr.Write(buffer, 0, size);
					}
				}
			}
			finally
			{
				fstr.Close();
			}
			File.SetLastWriteTime(destName, fileDate);
			FileAttributes fa = (FileAttributes)entry.ExternalFileAttributes;
			if (leaveArchiveBit == false)
			{
				fa = fa & ~(FileAttributes.Archive);
			}
			File.SetAttributes(destName, fa);
		}
	}
	public class UnknownRestoreException : Exception 
	{
		public UnknownRestoreException()
		{
		}
	}
}
