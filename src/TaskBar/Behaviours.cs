using System;
using System.IO;
using System.Security.Cryptography;

namespace TaskBAR
{
	/// <summary>
	/// Summary description for Behaviours.
	/// </summary>
	public class Behaviours
	{
		public const int LoadDefaultKey		= 1;
		public const int PromptForPassword	= 2;
		public const int OpenFileDialog		= 3;
		public const int ShowError			= 4;
		public const int Plaintext			= 5;
		public const int UseCurrentKey		= 6;

		private CryptoStream decStream;
		private Stream stream;
		private Key key;
		private Key currentKey;
		private int nextBehaviour = 0;
		private bool continueUnencrypted = false;
		private bool tryUnencrypted = true;

		/// <summary>
		/// Constructor for decryption
		/// </summary>
		/// <param name="stream"></param>
		/// <param name="key"></param>
		public Behaviours(Stream stream, Key key) 
		{
			this.stream = stream;
			this.key = key;
			currentKey = key;
		}

		/// <summary>
		/// Constructor for encryption
		/// </summary>
		/// <param name="key"></param>
		public Behaviours(Key key) 
		{
			this.key = key;
			currentKey = key;
		}

		/// <summary>
		/// For decryption, checks the archiv header of an existing, the first found and more or less 
		/// suitable key. If the key does not work, all behaviours of the constructors 
		/// dialect will be applied.
		/// </summary>
		/// <returns></returns>
		public bool CheckHeader()
		{
			// Loops until a header reads as valid. Each failed try moves one step through
			// BehaviourDec, and after the last step MissingKeyException is thrown, so this ends
			// either with true or with that exception.
			while (!HeaderOk()) 
			{
				ApplyNextDecryptionBehaviour();
			}
			return true;
		}

		/// <summary>
		/// Builds an encryption key using the behaviours of the constructor for encryption.
		/// </summary>
		/// <returns></returns>
		public bool CheckEncryptionKey() 
		{
			// create a dummy
			key = new Key();

			// Stops once a key is valid or the Plaintext step has been applied.
			while (!key.IsValid && !continueUnencrypted) 
			{
				ApplyNextEncryptionBehaviour();
			}
			return true;
		}

		private bool HeaderOk()
		{
			ArchivHeader header = new ArchivHeader();

			// If we have a stream containing data, there might be a header waiting for us.
			stream.Seek(0, SeekOrigin.Begin);

			// First we check if there is a plaintext archive
			if (tryUnencrypted) 
			{
				// The plaintext check runs only on the first call. Once it fails, tryUnencrypted
				// stays false and later calls only test keys.
				header.ReadHeader(stream);
				if (header.IsValid) 
				{
					// A null key marks the archive as plaintext, so IsEncrypted reads false and
					// EncryptionKey returns null.
					key = null;
					return true;
				} 
				else 
				{
					// Rewind so that decryption starts again at the first byte.
					stream.Seek(0, SeekOrigin.Begin);
					tryUnencrypted = false;
				}
			}

			// then we check for an encrypted archive
			if (key != null && key.IsValid) 
			{
				// A wrong key shows up either as a CryptographicException or as an invalid header.
				// Both make this call return false, so the next behaviour is tried.
				try 
				{
					if (stream.Length > 0) 
					{
						decStream = key.GetDecryptStream(stream);
						header.ReadHeader(decStream);
					}
				} 
				catch (System.Security.Cryptography.CryptographicException) { }
				return header.IsValid;
			} 
			else 
			{
				return false;
			}
		}

		/// <summary>
		/// Goes through the loadBehaviour from settings and applies all behaviours from
		/// the current point until the first success.
		/// </summary>
		private void ApplyNextDecryptionBehaviour()
		{
			// nextBehaviour advances after every applied step, whether or not the key it produced
			// works.
			if (nextBehaviour < Settings.Instance.BehaviourDec.Length) 
			{
				switch (Settings.Instance.BehaviourDec[nextBehaviour]) 
				{
					case LoadDefaultKey:
						key = DoLoadDefaultKey();
						break;
						//======================================
					case PromptForPassword:
						key = DoPromptForPassword();
						break;
						//======================================
					case OpenFileDialog:
						key = DoLoadFromFile();
						break;
						//======================================
					case ShowError:
						// ShowError ends the search at once, even if later entries follow. Codes
						// not listed here only advance the index.
						throw new MissingKeyException();
				}
				nextBehaviour++;
			} 
			else 
			{
				throw new MissingKeyException();
			}
		}
	
		/// <summary>
		/// Goes through the saveBehaviour from settings and applies all behaviours from
		/// the current point until the first success.
		/// </summary>
		private void ApplyNextEncryptionBehaviour() 
		{
			if (nextBehaviour < Settings.Instance.BehaviourEnc.Length) 
			{
				switch (Settings.Instance.BehaviourEnc[nextBehaviour]) 
				{
					case LoadDefaultKey:
						key = DoLoadDefaultKey();
						break;
						//======================================
					case OpenFileDialog:
						key = DoLoadFromFile();
						break;
						//======================================
					case PromptForPassword:
						key = DoPromptForPassword();
						break;
						//======================================
					case Plaintext:
						key = new Key();
						// Lets CheckEncryptionKey stop with an empty key instead of asking
						// further.
						continueUnencrypted = true;
						break;
						//======================================
					case UseCurrentKey:
						// Reuses the key that was passed to the constructor.
						key = currentKey;
						break;
						//======================================
					case ShowError:
						throw new MissingKeyException();
				}
				nextBehaviour++;
			}
			else
			{
				// No behaviour gave a key, as in decryption.
				throw new MissingKeyException();
			}
		}
	
		/// <summary>
		/// Use this property AFTER calling CheckEncryptionKey to examine
		/// the validity of the current key.
		/// </summary>
		public bool IsEncrypted 
		{
			get 
			{
				return (key != null && key.IsValid);
			}
		}

		public Key EncryptionKey 
		{
			get 
			{
				return key;
			}
		}

		public CryptoStream Stream 
		{
			get 
			{
				return decStream;
			}
		}

		/// <summary>
		/// Loads a key from a password prompted by user
		/// </summary>
		/// <returns></returns>
		private Key DoPromptForPassword() 
		{
			// On cancel or a CryptographicException a fresh, unloaded Key is still returned, never
			// null, so callers test IsValid.
			Key key = new Key();
			Forms.frmKeyPassword frmPass = new Forms.frmKeyPassword();

			if (frmPass.ShowDialog() == System.Windows.Forms.DialogResult.OK) 
			{
				try 
				{
					key.LoadFromPassword(frmPass.Password);
				} 
				catch (System.Security.Cryptography.CryptographicException) { }
			}
			return key;
		}

		/// <summary>
		/// loads a key by prompting the user with an OpenFileDialog
		/// </summary>
		/// <returns></returns>
		private Key DoLoadFromFile()
		{
			Key key = new Key();
			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.CheckFileExists = true;
			dlg.CheckPathExists = true;
			dlg.DefaultExt = "key";
			dlg.Filter = "Key files (*.key)|*.key|All files (*.*)|*.*";
			dlg.FilterIndex = 0;
			dlg.Multiselect = false;
			dlg.Title = "Load key file";

			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK && System.IO.File.Exists(dlg.FileName)) 
			{
				try 
				{
					key.LoadFromFile(dlg.FileName);
				} 
				catch (System.Security.Cryptography.CryptographicException) { }
			}
			return key;
		}

		/// <summary>
		/// Tries to load the default key, keeping in mind the media name.
		/// </summary>
		/// <returns></returns>
		private Key DoLoadDefaultKey() 
		{
			Key key = new Key();
			string path = Settings.Instance.DefaultKeyFile;

			// Keeps the configured path but swaps its drive letter for wherever the labelled
			// volume is mounted now.
			if (Settings.Instance.KeyUseMediaName) 
			{
				TargetDescriptor td = new TargetDescriptor();
				string drive = "";
				bool promptUser = false;

				// Looks up the drive only once unless KeyPromptIfMissing is set and the user keeps
				// choosing Retry.
				do 
				{
					drive = td.GetDriveByName(Settings.Instance.KeyMediaName);
					if (drive == "" && Settings.Instance.KeyPromptIfMissing) 
					{
						System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(null, @"The default key could not be loaded because no drive with the name """ + Settings.Instance.KeyMediaName + @""" could be found. Try again?", "Drive not found", System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Error);
						promptUser = (dr == System.Windows.Forms.DialogResult.Retry);
					}
				} while (drive == "" && promptUser != false);
				if (drive != "") 
				{
					// get rid of drive prefix
					int p = path.IndexOf(@":\");
					// Example: path "E:\keys\a.key" and drive "G:\" give ":\keys\a.key", then "G"
					// + that = "G:\keys\a.key". A path without a drive prefix stays unchanged.
					if (p > 0) 
					{
						path = path.Substring(p);

						// prepend the currently known location of the drive
						p = drive.IndexOf(@":\");
						if (p > 0) 
						{
							path = drive.Substring(0, p) + path;
						}
					}

				}
			}

			// A missing file also yields the empty key.
			if (System.IO.File.Exists(path)) 
			{
				try 
				{
					key.LoadFromFile(path);
				} 
				catch (System.Security.Cryptography.CryptographicException) { }
			}
			return key;
		}
	}
}
