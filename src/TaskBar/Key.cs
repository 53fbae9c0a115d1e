using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;

namespace TaskBAR
{
	/// <summary>
	/// A class for handling keys.
	/// </summary>
	public class Key
	{
		private bool fromPassword;
		private bool valid;
		private byte[] keyData;
		private bool isDefault;

		public Key( )
		{
			valid = false;
			fromPassword = false;
			isDefault = false;
		}

		/// <summary>
		/// Load a key from a xml file.
		/// </summary>
		/// <param name="fileName">The xml file.</param>
		/// <returns>True if the key is valid.</returns>
		public bool LoadFromFile( string fileName )
		{
			// All flags are reset first, so a file with no usable key yields false.
			valid = false;
			fromPassword = false;
			isDefault = false;

			// Only XmlException is caught. Other errors reach the caller, such as a missing file
			// or a non-numeric length.
			try
			{
				XmlDocument xmlDoc = new XmlDocument( );
				// With no resolver, external DTDs and entities are not fetched during loading.
				xmlDoc.XmlResolver = null;
				xmlDoc.Load( fileName );

				foreach( XmlNode rootNode in xmlDoc.ChildNodes )
				{
					// Only a root element named "TaskBAR" is read. Each valid Key/data pair
					// overwrites an earlier one.
					if( rootNode.NodeType == XmlNodeType.Element &&  rootNode.Name == "TaskBAR" )
					{
						foreach( XmlNode node in rootNode.ChildNodes )
						{
							if ( node.Name == "Key" )
							{
								#region Load the keyfile

								// Read the key length
								int keyLen = 0;
								if ( node.Attributes["length"] != null )
								{
									keyLen = int.Parse( node.Attributes["length"].Value );
								}
					
								if ( keyLen > 0 )
								{
									// Calculate the key
									byte[] byKey = new byte[ keyLen ];

									foreach( XmlNode keyNode in node.ChildNodes )
									{
										if ( keyNode.Name == "data" )
										{
											// Data must hold exactly two hex digits per byte; a
											// length of 16 needs 32 characters. Any other size is
											// ignored.
											string sKeyData = keyNode.InnerText;

											// Check sizes
											if ( sKeyData.Length == keyLen * 2 )
											{
												// Convert the hex string into bytes
												for ( int i = 0; i < keyLen; i++ )
												{
													byKey[i] = byte.Parse( sKeyData.Substring( i * 2, 2 ), System.Globalization.NumberStyles.HexNumber );
												}

												keyData = byKey;
												valid = true;
												// Case-insensitive path comparison. A relative and
												// an absolute spelling of the same file do not
												// match.
												isDefault = (fileName.ToLower() == Settings.Instance.DefaultKeyFile.ToLower());
											}							
										}
									}
								}

								#endregion
							}
						}

					}
				}
			}
			catch( System.Xml.XmlException )
			{
				// Not handled.
			}

			return valid;
		}

		/// <summary>
		/// Derive a key from a password.
		/// </summary>
		/// <param name="password">The password.</param>
		/// <returns>True if successful.</returns>
		public bool LoadFromPassword( string password )
		{
			//Using a password to create encrpytion key
			PasswordDeriveBytes passwordBasedKey = new PasswordDeriveBytes( password, System.Text.Encoding.ASCII.GetBytes( password ) );

			// 32 bytes make a 256-bit key. The same password always yields the same key.
			keyData = passwordBasedKey.GetBytes(32);
			valid = true;
			fromPassword = true;
			isDefault = false;
			return valid;
		}

		public void GenerateNewKey( )
		{
			// Generate a random key
			RijndaelManaged alg = new RijndaelManaged( );
			// Random key of the algorithm's default size, 256 bits.
			alg.GenerateKey( );
			keyData = alg.Key;
			valid = true;
			fromPassword = false;
			isDefault = false;
		}

		public bool IsValid
		{
			get { return valid; }
		}

		public bool IsFromPassword
		{
			get { return fromPassword; }
		}

		public byte[] KeyData
		{
			get { return keyData; }
		}

		public bool IsDefault
		{
			get { return isDefault; }
		}

		/// <summary>
		/// The initialization vector.
		/// </summary>
		public byte[] IV
		{
			// A new array on every call, so a caller that changes it cannot affect later streams.
			// It is 16 bytes, one 128-bit block.
			get 
			{
				// Initial vector
				return new byte[]{0x0F, 0x6F, 0x13, 0x2E, 
									 0x35, 0xC2, 0xCD, 0xF9, 
									 0x05, 0x46, 0x9C, 0xEA, 
									 0xA8, 0x4B, 0x73, 0xCC };
			}
		}

		public int Length
		{ 
			// keyData stays null until a load or generate succeeds, and this throws until then;
			// HexString does too.
			get { return keyData.Length; }
		}

		public string HexString
		{
			get 
			{ 
				string str = "";

				foreach( byte b in keyData )
				{
					// Two uppercase hex digits per byte, the same form LoadFromFile parses: {0x0A,
					// 0xFF} gives "0AFF".
					str += b.ToString( "X2" );
				}
				
				return str;
			}
		}

		/// <summary>
		/// The caller owns the returned stream. Closing it also closes inputStream.
		/// </summary>
		public CryptoStream GetDecryptStream( Stream inputStream )
		{
			RijndaelManaged rm = new RijndaelManaged( );
				
			// Create a CryptoStream, pass it the input stream, and decrypt
			// it with the Rijndael class using the key, initialization vector(iv).
			return new CryptoStream( inputStream, rm.CreateDecryptor( keyData, IV ), CryptoStreamMode.Read );
		}

		public CryptoStream GetEncryptStream( Stream outputStream )
		{
			RijndaelManaged rm = new RijndaelManaged( );
				
			// Create a CryptoStream, pass it the DestinationStream, and Encrpyt it with the Rijndael class using the key, initialization vector(iv).
			return new CryptoStream( outputStream, rm.CreateEncryptor( keyData, IV ), CryptoStreamMode.Write );
		}
	}

	/// <summary>
	/// List the content of an archive.
	/// </summary>
	public class ArchiveLister
	{
		List<string> list = new List<string>( );

		/// <summary>
		/// Create a list.
		/// </summary>
		/// <param name="fileName">The archive.</param>
		/// <param name="key">Key to decrypt the archive.</param>
		public ArchiveLister( string fileName, Key key )
		{
			if ( File.Exists( fileName ) )
			{
				ZipInputStream zin = null;
				FileStream fs = File.OpenRead( fileName );

				Behaviours bh = new Behaviours( fs, key );
				try
				{
					bh.CheckHeader( );

					if ( bh.IsEncrypted )
					{
						zin = new ZipInputStream( bh.Stream );
					}
					else
					{
						zin = new ZipInputStream( fs );
					}

					// List the content of the archive.
					try
					{
						// A wrong key shows up as CryptographicException while reading. It is
						// swallowed, so List keeps the entries read before it, possibly none.
						ZipEntry ze;
						while ( ( ze = zin.GetNextEntry( ) ) != null )
						{
							// Directory entries are skipped, so List holds file entry names as
							// stored in the archive.
							if ( !ze.IsDirectory )
							{
								list.Add( ze.Name );
							}
						}

						zin.Close( );
					}
					catch ( CryptographicException )
					{
						// Wrong key. No handling required.
					}
				}
				finally
				{
					// fs is closed on every path, including when the listing stopped early.
					fs.Close( );
				}
			}
			else
			{
				throw new MissingFileException( );
			}
		}

		public ICollection<string> List
		{
			get { return list; }
		}
	}

	/// <summary>
	/// A custom exception indicating an invalid/missing key.
	/// </summary>
	public class MissingKeyException : Exception
	{
		public MissingKeyException( )
		{
		}
	}

	/// <summary>
	/// A custom exception indicating a missing file.
	/// </summary>
	public class MissingFileException : Exception
	{
		public MissingFileException( )
		{
		}
	}
}
