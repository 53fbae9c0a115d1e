/*
 * Builds and parses a fixed 16-byte archive header made of seven magic bytes, a two-byte version
 * and one byte recording whether the archive was keyed by password, by file or not at all. The Key
 * constructor fills the buffer for WriteHeader. The parameterless constructor followed by
 * ReadHeader fills the fields from a stream, and IsValid, HasKey and IsFromPassword report what
 * was read.
 */
using System.IO;


namespace TaskBAR
{
	public class ArchivHeader
	{
		private const string magic = "TaskBAR";
		private int versionH = 1;
		private int versionL = 0;
		private const int KEY_TYPE_NONE = 0;
		private const int KEY_TYPE_PASSWORD = 1;
		private const int KEY_TYPE_FILE = 2;
		private int keyType;
		/// <summary>
		/// Bytes 0-6 hold the magic, 7 and 8 the version and 9 the key type, while bytes 10-15 stay
		/// zero.
		/// </summary>
		private byte[] data = new byte[16];
		private bool isValid;

		public ArchivHeader() {
			this.keyType = KEY_TYPE_NONE;
			this.isValid = false;
		}

		/// <summary>
		/// A null key is written as KEY_TYPE_NONE, so HasKey is false for it.
		/// </summary>
		public ArchivHeader(Key key) {
			if( key != null ) {
				if( key.IsFromPassword ) {
					this.keyType = KEY_TYPE_PASSWORD;
				} else {
					this.keyType = KEY_TYPE_FILE;
				}
			} else {
				this.keyType = KEY_TYPE_NONE;
			}
			for( int i=0; i<ArchivHeader.magic.Length; i++ ) {
				this.data[i] = (byte) magic[i];
			}
			this.data[ArchivHeader.magic.Length] = (byte) this.versionH;
			this.data[ArchivHeader.magic.Length+1] = (byte) this.versionL;
			this.data[ArchivHeader.magic.Length+2] = (byte) this.keyType;
		}

		public bool IsValid {
			get { return isValid; }
		}

		public bool HasKey {
			get { return this.keyType != KEY_TYPE_NONE; }
		}

		public bool IsFromPassword {
			get { return this.keyType == KEY_TYPE_PASSWORD; }
		}

		public bool WriteHeader(Stream stream) {
			stream.Write(data, 0, data.Length);
			return true;
		}

		public bool ReadHeader(Stream stream) {
			this.isValid = false;
			// A read shorter than 16 bytes, or any magic byte that does not match, returns false
			// with isValid still false and the version and key fields unchanged.
			if (stream.Read(data, 0, data.Length) == data.Length) {
				for ( int i=0; i<(ArchivHeader.magic.Length); i++ ) {
					if ( this.data[i] != (byte) magic[i] ) {
						return false;
					}
				}
				this.versionH = this.data[ArchivHeader.magic.Length];
				this.versionL = this.data[ArchivHeader.magic.Length+1];
				this.keyType = this.data[ArchivHeader.magic.Length+2];

				this.isValid = true;
			}
			return this.isValid;
		}
	}
}
