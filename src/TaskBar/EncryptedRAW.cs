using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;


namespace TaskBAR
{
	/// <summary>
	/// Uses the native functions provided by Windows to backup
	/// certain files and directories in an encrypted format. 
	/// </summary>
	public class EncryptedRAW
	{
		// Native functions provided by Advapi32.dll
		// for loading and saving encrypted files as "raw" data
		private const uint GENERIC_READ = 0x80000000;
		private const uint OPEN_EXISTING = 0x00000003;
		private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
		private const uint CREATE_FOR_IMPORT = 0x00000001;
		private const uint CREATE_FOR_DIR = 0x00000002;
		private const uint OVERWRITE_HIDDEN = 0x00000004;

		private const int ERROR_SUCCESS = 0;
		private const int BUFFER_SIZE = 4096;

		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		// Delegates to provide callback functions for Read/Write
		private delegate int ExportCallBack( IntPtr pbdata, uint pvCallbackContext, int ulLength);
		private delegate int ImportCallBack( IntPtr pbdata, uint pvCallbackContext,ref int ulLength);
		// Re-usable function to read/write encrypted file as raw data
		[DllImport("advapi32.dll", SetLastError=true)]
		private static extern int WriteEncryptedFileRaw( [MarshalAs(UnmanagedType.FunctionPtr)] ImportCallBack pfImportCallback,		
			uint pvCallbackContext, IntPtr pvContext );
		[DllImport("advapi32.dll", SetLastError=true)]
		private static extern int ReadEncryptedFileRaw([MarshalAs(UnmanagedType.FunctionPtr)] ExportCallBack pfExportCallback,		
			uint pvCallbackContext, IntPtr pvContext );
		[DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
		public static extern int OpenEncryptedFileRaw(
			[MarshalAs(UnmanagedType.LPTStr)] string lpFileName,
			uint ulFlags, out IntPtr pvContext  );
		[DllImport("advapi32.dll", SetLastError=true)]
		public static extern void CloseEncryptedFileRaw( IntPtr pvContext );

		// File streams for reading/writing
		private Stream stream;
		private int bytesWritten;

		/// <summary>
		/// Writes the raw encrypted bytes of an encrypted file to the stream without decrypting it;
		/// returns false if the file cannot be opened raw.
		/// </summary>
		public bool Backup(string source, Stream destination)
		{
			this.stream = destination;
			bytesWritten = 0;
			IntPtr efsHandle;

			// Open the file for backup
			if (OpenEncryptedFileRaw(
					source,
					0,
					out efsHandle ) != ERROR_SUCCESS)
			{
				// Error while opening the file. GetLastError() will contain more info
				return false;
			}

			// Read encrypted file and copy contents to stream
			ExportCallBack cb = new ExportCallBack(ReadCallBack);
			// ReadEncryptedFileRaw calls ReadCallBack once per chunk until the whole file is
			// exported; the delegate must stay referenced for the duration of the call, which the
			// local cb does.
			bool success = (ReadEncryptedFileRaw(cb, 
				0, // context
				efsHandle) == ERROR_SUCCESS);

			// Close open raw file handle
			CloseEncryptedFileRaw( efsHandle );

			destination.Flush();

			return (success);
		}

		private byte[] buffdata = new byte[BUFFER_SIZE];

		/// <summary>
		/// Grows the shared buffer when a chunk exceeds 4096 bytes, so later chunks reuse the
		/// larger array.
		/// </summary>
		private int ReadCallBack(IntPtr pbdata, uint pvCallbackContext, int ulLength)
		{
			if (ulLength > buffdata.Length)
			{
				buffdata = new byte[ulLength];
			}
			Marshal.Copy( pbdata, buffdata, 0, ulLength );
			stream.Write( buffdata, 0, ulLength );
			this.bytesWritten += ulLength;
			return ERROR_SUCCESS; 
		}



		/// <summary>
		/// Recreates an encrypted file at destination from raw data previously written by Backup.
		/// </summary>
		public bool Restore(Stream source, string destination)
		{
			this.stream = source;
			this.bytesWritten = 0;
			IntPtr efsHandle;

			// Open raw file to start restore
			int rv = OpenEncryptedFileRaw(
				destination,
				CREATE_FOR_IMPORT, 
				out efsHandle );
			if (rv != ERROR_SUCCESS)
			{
				// Error while opening the file. GetLastError() will contain more info
				return false;
			}

			// Open backup file and write contents to encrypted file
			ImportCallBack cb = new ImportCallBack(WriteCallBack);
			bool success = (WriteEncryptedFileRaw(
				cb, 
				0,//context 
				efsHandle ) == ERROR_SUCCESS);

			// Close open raw file handle
			CloseEncryptedFileRaw( efsHandle );

			return (success);
		}

		/// <summary>
		/// Returning a length of 0 tells the import that the source stream is exhausted; each call
		/// copies at most the buffer size or the requested length, whichever is smaller.
		/// </summary>
		public int WriteCallBack( IntPtr pbdata, uint pvCallbackContext, ref int ulLength)
		{
			// Copy data from open file stream into pbData buffer
			int size = Math.Min( buffdata.Length, ulLength);
			int xferBytes = this.stream.Read(buffdata, 0, size );
			Marshal.Copy(buffdata, 0, pbdata, xferBytes );
			ulLength = xferBytes;
			this.bytesWritten += xferBytes;

			return ERROR_SUCCESS;
		}
	}
}
