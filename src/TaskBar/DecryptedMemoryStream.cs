/*
 * Drains a CryptoStream into memory in 4096-byte chunks until Read returns 0. It then rewinds to
 * position 0 so callers read the plaintext from the start.
 */
using System.IO;
using System.Security.Cryptography;


namespace TaskBAR
{
	public class DecryptedMemoryStream : MemoryStream
	{
		public DecryptedMemoryStream(CryptoStream cryptoStream)
		{
			byte[] buffer = new byte[4096];
			while( true )
			{
				int bytesRead = cryptoStream.Read(buffer, 0, buffer.Length);
				if (bytesRead == 0)
					break;
				this.Write(buffer, 0, bytesRead);
			}
			this.Seek(0, SeekOrigin.Begin);
		}
	}
}
