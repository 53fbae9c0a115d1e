using System;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace TaskBAR{
	/// <summary>
	/// This class encapsulates operations with Win32 Backup API.
	/// </summary>
	public class NTFSBackupFile : IDisposable
	{
		#region Constants

		/// <summary>
		/// Buffer size for the backup/restore operations.
		/// </summary>
		private const int BUFFER_SIZE = 4096;

		/// <summary>
		/// GENERIC_READ (for BackupRead)
		/// </summary>
		private const uint GENERIC_READ = 0x80000000;

		/// <summary>
		/// GENERIC_WRITE (for BackupWrite)
		/// </summary>
		private const uint GENERIC_WRITE = 0x40000000;

		/// <summary>
		/// OPEN_EXISTING (for BackupRead)
		/// </summary>
		private const uint OPEN_EXISTING = 3;

		/// <summary>
		/// CREATE_ALWAYS (for BackupWrite)
		/// </summary>
		private const uint CREATE_ALWAYS = 2;		

		/// <summary>
		/// WRITE_DAC (for backup with SecurityAttributes option)
		/// </summary>
		private const uint WRITE_DAC = 0x00040000;

		/// <summary>
		/// WRITE_OWNER (for backup with SecurityAttributes option)
		/// </summary>
		private const uint WRITE_OWNER = 0x00080000;

		/// <summary>
		/// ACCESS_SYSTEM_SECURITY (for backup with SecurityAttributes option)
		/// </summary>
		private const uint ACCESS_SYSTEM_SECURITY = 0x01000000;

		/// <summary>
		/// FILE_FLAG_BACKUP_SEMANTICS (for both)
		/// </summary>
		private const uint FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;

		/// <summary>
		/// The INVALID_HANDLE_VALUE value (for CreateFile)
		/// </summary>
		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		#endregion Constants

		#region Fields

		/// <summary>
		/// Represents file handle.
		/// </summary>
		private IntPtr m_handle;

		#endregion Fields

		#region Win32 API prototypes

		/// <summary>
		/// The CreateFile function creates or opens a file or I/O device.
		/// </summary>
		/// <param name="path">Name of the file or device to be created or opened.</param>
		/// <param name="desiredAccess">The requested access to the file or device, 
		/// which can be read, write, or both.</param>
		/// <param name="shareMode">The requested sharing mode of the file or device.</param>
		/// <param name="securityAttributes">Ignored; must be System.IntPtr.Zero.</param>
		/// <param name="creationDisposition">The creation disposition.</param>
		/// <param name="flagsAndAttributes">Specifies file attributes and flags for the file.</param>
		/// <param name="templateHandle">A handle to a template file that supplies file attributes and 
		/// extended attributes for the file being created.</param>
		/// <returns>If the function succeeds, the return value is an open handle to a specified file, device, 
		/// named pipe, or mail slot. If the function fails, the return value is INVALID_HANDLE_VALUE. 
		/// To get extended error information, call the GetLastError function.</returns>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr CreateFile(
			string path,
			uint desiredAccess,
			uint shareMode,
			IntPtr securityAttributes,
			uint creationDisposition,
			uint flagsAndAttributes,
			IntPtr templateHandle);

		/// <summary>
		/// The CloseHandle function closes an open object handle.
		/// </summary>
		/// <param name="handle">Specifies an open object handle.</param>
		/// <returns>If the function succeeds, the return value is nonzero.
		/// If the function fails, the return value is zero.</returns>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// The BackupRead function reads data from a file associated with a handle returned by CreateFile function.
		/// </summary>
		/// <param name="handle">A handle returned by CreateFile function.</param>
		/// <param name="bufferPtr">A pointer to the buffer that receives the data read from a file.</param>
		/// <param name="bytesToRead">The number of bytes to be read from the file.</param>
		/// <param name="bytesRead">A pointer to the variable that receives the actual number of bytes read.</param>
		/// <param name="abort">Indicates whether the operation should stop.</param>
		/// <param name="processSecurity">Indicates whether to back up security data. </param>
		/// <param name="context">A pointer to a private input structure used by the function.</param>
		/// <returns>If the function succeeds, the return value is nonzero.
		/// If the function fails, the return value is zero.</returns>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern unsafe bool BackupRead(
			IntPtr handle, 
			byte* bufferPtr,
			uint bytesToRead, 
			out uint bytesRead, 
			bool abort, 
			bool processSecurity, 
			ref IntPtr context);

		/// <summary>
		/// The BackupWrite function restores a file or directory that was backed up using BackupRead 
		/// function. 
		/// </summary>
		/// <param name="handle">A handle to a file or directory in which to restore backed up data.</param>
		/// <param name="bufferPtr">A pointer to a buffer that contains the data to be restored.</param>
		/// <param name="bytesToWrite">The number of bytes to be restored to the file.</param>
		/// <param name="bytesWritten">A pointer to the variable that receives the actual number of bytes restored 
		/// to the file or directory.</param>
		/// <param name="abort">Indicates whether the operation should stop.</param>
		/// <param name="processSecurity">Indicates whether to restore security data.</param>
		/// <param name="context">A pointer to a private input structure used by the function.</param>
		/// <returns>If the function succeeds, the return value is nonzero.
		/// If the function fails, the return value is zero.</returns>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern unsafe bool BackupWrite(
			IntPtr handle, 
			byte* bufferPtr,
			uint bytesToWrite, 
			out uint bytesWritten, 
			bool abort, 
			bool processSecurity, 
			ref IntPtr context);

		#endregion Win32 API prototypes

		#region Ctor & Dtor

		/// <summary>
		/// Initializes a new instance of the NTFSBackupFile class.
		/// </summary>
		/// <param name="path">The file's path.</param>
		/// <param name="backup">If true, file will be opened for backup (read-only), otherwise file will
		/// be openned for restore (write-only).</param>
		public NTFSBackupFile(string path, bool backup)
		{
			uint desiredAccess = 0;
			uint mode = 0;
			if (backup)
			{
				desiredAccess = GENERIC_READ;
				mode = OPEN_EXISTING;
			}
			else
			{
				// Restore passes processSecurity true, which writes the owner and ACL back, so the
				// handle needs WRITE_DAC and WRITE_OWNER as well as GENERIC_WRITE.
				desiredAccess = GENERIC_WRITE | WRITE_DAC | WRITE_OWNER;
				// CREATE_ALWAYS replaces any existing file at path.
				mode = CREATE_ALWAYS;
			}

			//open file handle using Win32 API
			m_handle = CreateFile(
				path, 
				desiredAccess, 
				0, 
				IntPtr.Zero, 
				mode, 
				FILE_FLAG_BACKUP_SEMANTICS, 
				IntPtr.Zero);
			// Share mode 0 makes the open fail while another handle has the file open.
			// FILE_FLAG_BACKUP_SEMANTICS lets the open use the backup and restore privileges when
			// the process holds them. Win32Exception takes its code from the last error, which
			// SetLastError keeps.
			if (INVALID_HANDLE_VALUE == m_handle)
			{
				//retrieve the last error and throw detailed exception
				throw new Win32Exception();
			}
		}

		/// <summary>
		/// Closes the file handle.
		/// </summary>
		public void Dispose()
		{
			if (IntPtr.Zero != m_handle)
			{
				if (!CloseHandle(m_handle))
				{
					//retrieve the last error and throw it
					throw new Win32Exception();
				}
			}
		}

		#endregion Ctor & Dtor

		#region Public methods

		/// <summary>
		/// Backs up a file to some stream.
		/// </summary>
		/// <param name="destination">The destination stream.</param>
		public unsafe void Backup(Stream destination)
		{
			byte[] buffer = new Byte[BUFFER_SIZE];
			// The buffer stays pinned for the whole loop, because BackupRead writes through the
			// raw pointer.
			fixed (byte* p = &buffer[0])
			{
				uint bytesRead = 0;
				// context must start as zero and be passed back unchanged on every call.
				// BackupRead keeps its position in the stream there.
				IntPtr context = IntPtr.Zero;
				try
				{
					do
					{
						// With processSecurity true the output is the BackupRead stream format,
						// holding data and security sections, not the plain file bytes. Only Restore
						// or BackupWrite reads it back.
						if (!BackupRead(
							m_handle, 
							p, 
							(uint)buffer.Length, 
							out bytesRead, 
							false, 
							true, 
							ref context))
						{
							throw new Win32Exception();
						}
						// A zero count marks the end. Writing zero bytes does nothing, and the loop
						// then exits.
						destination.Write(buffer, 0, (int)bytesRead);
					}
					while (bytesRead != 0);
				}
				catch
				{
					// A failed read or write still frees the context before the error goes on.
					BackupRead(IntPtr.Zero, null, 0, out bytesRead, true, true, ref context);
					throw;
				}

				//free up context resources
				if (!BackupRead(IntPtr.Zero, null, 0, out bytesRead, true, true, ref context))
				{
					throw new Win32Exception();
				}
			}

			//ensure everything is saved to the backup file
			destination.Flush();    
		}

		/// <summary>
		/// Restores a file from some stream.
		/// </summary>
		/// <param name="source">The backup stream to restore from.</param>
		public unsafe void Restore(Stream source)
		{
			//max size for the memory block
			byte[] buffer = new Byte[BUFFER_SIZE];

			//copy data block by block
			fixed (byte* pBuffer = &buffer[0])
			{
				uint bytesRead = 0;
				uint bytesWritten = 0;
				// context follows the same rule as in Backup: it starts at zero and is passed back
				// unchanged.
				IntPtr context = IntPtr.Zero;
				try
				{
					do
					{
						// When the source is used up, one last BackupWrite with length 0 still runs
						// before the loop ends.
						bytesRead = (uint)source.Read(buffer, 0, buffer.Length);
						// A partial write counts as failure just like a false return.
						if (!BackupWrite(m_handle, pBuffer, bytesRead, out bytesWritten, false, true, ref context) 
							|| bytesRead != bytesWritten)
						{
							//retrieve the last error and throw it
							throw new Win32Exception();
						}
					}
					while (bytesRead != 0);
				}
				catch
				{
					// A failed read or write still frees the context before the error goes on.
					BackupWrite(IntPtr.Zero, null, 0, out bytesWritten, true, true, ref context);
					throw;
				}

				//free up context resources
				if (!BackupWrite(IntPtr.Zero, null, 0, out bytesWritten, true, true, ref context))
				{
					throw new Win32Exception();
				}
			}

		}

		#endregion Public methods
	}
}
