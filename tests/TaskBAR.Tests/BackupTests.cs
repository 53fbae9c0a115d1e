/*
 * Exercises backup, restore, verify and the catalog end to end on a throwaway folder. The
 * constructor builds a two-file source tree and points the shared Settings at a target beside it.
 * Backup prepares and saves every source file into one archive, which the tests read back through
 * Decompressor, ArchiveLister and VerifyBackups. The catalog tests drive frmMain's private methods
 * by reflection through Call, starting from MainWithEmptyCatalogOfSource. Because
 * Settings.Instance is shared, each test writes the settings it relies on first, and some put
 * values back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using TaskBAR;
using TaskBAR.Forms;
using Xunit;

namespace TaskBAR.Tests
{
	/// <summary>
	/// Backup, restore, verify and the catalog, on files made in a temporary folder.
	/// </summary>
	public class BackupTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own random folder, and
		/// archives and logs from one test never meet another's.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		private readonly string source;
		private readonly string target;

		public BackupTests()
		{
			source = Path.Combine(dir, "docs");
			target = Path.Combine(dir, "target");
			// Creating docs/sub also creates docs; the tree then holds a short text file and a
			// 20000-byte binary, the two files later counted.
			Directory.CreateDirectory(Path.Combine(source, "sub"));
			Directory.CreateDirectory(target);
			File.WriteAllText(Path.Combine(source, "a.txt"), "first file");
			byte[] data = new byte[20000];
			// A fixed seed gives the same bytes on every run.
			new Random(1).NextBytes(data);
			File.WriteAllBytes(Path.Combine(source, "sub", "b.bin"), data);
			// The transaction log goes beside the set file.
			Settings.Instance.CatalogName = Path.Combine(dir, "set.brc");
			// The Target fields below are set after Save, so they live only in memory and not in
			// set.xml.
			Settings.Instance.Save(Path.Combine(dir, "set.xml"));
			Settings.Instance.Target.absPath = target;
			// With no media name and no temporary folder, archives land straight in absPath, which
			// Archive relies on.
			Settings.Instance.Target.useMediaName = false;
			Settings.Instance.Target.tempPath = "";
		}

		private string[] SourceFiles()
		{
			// The tree is read afresh on each call, so files a test adds later are included.
			return Directory.GetFiles(source, "*", SearchOption.AllDirectories);
		}

		private BackupJob Backup(Key key, bool encryption)
		{
			// Prepares every file found now, then saves them with a progress form sized to the
			// prepared count and closes that form once Save returns.
			BackupJob job = new BackupJob(Settings.Instance.Target, false, key, true);
			foreach(string file in SourceFiles())
				job.PrepareFile(new FileInfo(file));
			frmProgress frm = new frmProgress(job.PreparedFiles.Count);
			job.Save(frm, encryption);
			frm.Close();
			return job;
		}

		private string Archive(BackupJob job)
		{
			return Path.Combine(target, job.OutputFile);
		}

		private void AssertRestoresEveryFile(string archive, Key key)
		{
			Decompressor decompressor = new Decompressor(archive, key, true);
			foreach(string file in SourceFiles())
			{
				// Keeps the path below dir under dir/restored; for example dir/docs/sub/b.bin
				// restores to dir/restored/docs/sub/b.bin, and the +1 skips the separator after
				// dir.
				string dest = Path.Combine(dir, "restored", file.Substring(dir.Length + 1));
				Assert.True(decompressor.ExtractFile(file, dest, DateTime.MinValue));
				Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(dest));
			}
			decompressor.Close();
		}

		[Fact]
		public void FullBackupWritesArchiveAndLogAndRestoresEveryFile()
		{
			BackupJob job = Backup(new Key(), false);

			Assert.True(File.Exists(Archive(job)));
			// The test pins the first line, the fourth line naming the archive, an @F line for
			// b.bin and a last line of @S/ok.
			string[] log = File.ReadAllLines(job.TransactionLog);
			Assert.Equal("@C/0000000002", log[0]);
			Assert.Equal("@A/" + Archive(job), log[3]);
			Assert.Contains("@F/" + Path.Combine(source, "sub", "b.bin"), log);
			Assert.Equal("@S/ok", log[log.Length - 1]);
			Assert.True(job.VerifyBackups());
			// A null key is enough for an archive saved without encryption.
			AssertRestoresEveryFile(Archive(job), null);
		}

		[Fact]
		public void FileThatVanishedBeforeBackupIsReportedAsFailed()
		{
			BackupJob job = new BackupJob(Settings.Instance.Target, false, new Key(), true);
			string gone = Path.Combine(source, "a.txt");
			job.PrepareFile(new FileInfo(gone));
			// The file is prepared while it exists and deleted before Save, so Save finds it gone.
			File.Delete(gone);
			frmProgress frm = new frmProgress(1);

			job.Save(frm, false);

			// Save moves the vanished file out of PreparedFiles into FailedFiles, and it must be
			// the only failure.
			Assert.Equal(gone, Assert.Single(job.FailedFiles).FI.FullName);
			Assert.Empty(job.PreparedFiles);
		}

		[Fact]
		public void PasswordEncryptedBackupRestoresWithKeyAndNeedsOne()
		{
			Key key = new Key();
			key.LoadFromPassword("secret");
			BackupJob job = Backup(key, true);

			using(FileStream fs = File.OpenRead(Archive(job)))
			{
				ArchivHeader header = new ArchivHeader();
				// Read without the key, the encrypted archive does not parse as a plain header.
				Assert.False(header.ReadHeader(fs));
			}
			AssertRestoresEveryFile(Archive(job), key);
			// Both source files are listed once the key is given.
			Assert.Equal(2, new ArchiveLister(Archive(job), key).List.Count);

			Settings.Instance.BehaviourDec = new int[] { Behaviours.ShowError, 1, 2, 3 };
			// With ShowError first in BehaviourDec, an empty key makes the constructor throw
			// instead of restoring.
			Assert.Throws<MissingKeyException>(() => new Decompressor(Archive(job), new Key(), true));

			// A backup whose behaviours give no key ends with MissingKeyException, not in a loop.
			Settings.Instance.KeyUseMediaName = false;
			Settings.Instance.DefaultKeyFile = Path.Combine(dir, "missing.key");
			Settings.Instance.BehaviourEnc = new int[] { Behaviours.LoadDefaultKey };
			Behaviours behaviours = new Behaviours(new Key());
			// The check runs on a task with a ten-second wait, so a loop fails the wait instead of
			// hanging the run.
			Task check = Task.Run(() => Assert.Throws<MissingKeyException>(() => behaviours.CheckEncryptionKey()));
			Assert.True(check.Wait(10000));
			// BehaviourEnc is given a fixed six-entry order again because later tests share
			// Settings.
			Settings.Instance.BehaviourEnc = new int[] { 1, 6, 5, 2, 3, 4 };
		}

		[Fact]
		public void ArchiveListerListsEveryBackedUpFile()
		{
			BackupJob job = Backup(new Key(), false);

			ArchiveLister lister = new ArchiveLister(Archive(job), new Key());

			// Sorted sets compare the names without regard to order.
			Assert.Equal(new SortedSet<string>(SourceFiles()), new SortedSet<string>(lister.List));
		}

		[Fact]
		public void DamagedArchiveFailsVerify()
		{
			BackupJob job = Backup(new Key(), false);
			byte[] zip = File.ReadAllBytes(Archive(job));
			// The stored data of the first entry starts after the 16-byte archive header, the
			// 30-byte local header and the entry's name.
			int data = 16 + 30 + zip[16 + 26] + zip[16 + 27] * 256 + zip[16 + 28] + zip[16 + 29] * 256;
			// zip[16+26..27] and zip[16+28..29] are the little-endian name and extra field
			// lengths; with a 40-byte name and no extra field, data is 86 and byte 88 is flipped.
			zip[data + 2] ^= 0xFF;
			File.WriteAllBytes(Archive(job), zip);

			// Verify must notice the flipped byte and return false.
			Decompressor decompressor = new Decompressor(Archive(job), null, true);
			Assert.False(decompressor.Verify());
			decompressor.Close();

			// A cut encrypted archive is reported as a damaged zip, which verify and restore expect.
			Key key = new Key();
			key.LoadFromPassword("secret");
			BackupJob encrypted = Backup(key, true);
			// Cutting the last five bytes damages the encrypted archive.
			using(FileStream fs = new FileStream(Archive(encrypted), FileMode.Open))
				fs.SetLength(fs.Length - 5);
			Assert.Throws<ICSharpCode.SharpZipLib.Zip.ZipException>(() => new Decompressor(Archive(encrypted), key, true));
		}

		/// <summary>
		/// Picks a private instance method by the runtime types of args, so no argument may be
		/// null, and returns the method's result, or null for a void method.
		/// </summary>
		private static object Call(frmMain frm, string method, params object[] args)
		{
			List<Type> types = new List<Type>();
			foreach(object arg in args)
				types.Add(arg.GetType());
			MethodInfo m = typeof(frmMain).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, types.ToArray(), null);
			return m.Invoke(frm, args);
		}

		private frmMain MainWithEmptyCatalogOfSource()
		{
			Settings.Instance.PathList.Clear();
			Settings.Instance.PathList.Add(source);
			// The catalog file is emptied on disk before the form is built, and the form's catalog
			// is then deleted too.
			File.WriteAllText(Settings.Instance.CatalogName, "");
			frmMain frm = new frmMain();
			Call(frm, "CommandDeleteCatalog", false);
			return frm;
		}

		[Fact]
		public void CatalogKeepsSecondVersionOnOneNodeAcrossSaveAndLoad()
		{
			// One file below the configured path and one outside it, which goes to the unknown root.
			FileInfo inPath = new FileInfo(Path.Combine(source, "sub", "b.bin"));
			// dir/docs2.txt lies beside docs, not below it, though its name starts with "docs".
			string outsideFile = source + "2.txt";
			File.WriteAllText(outsideFile, "single");
			FileInfo outside = new FileInfo(outsideFile);
			frmMain frm = MainWithEmptyCatalogOfSource();
			// Each file is recorded in 100.zip and then in 200.zip, giving it two versions.
			foreach(string archive in new[] { "100.zip", "200.zip" })
			{
				Call(frm, "UpdateFileInCatalog", inPath, archive);
				Call(frm, "UpdateFileInCatalog", outside, archive);
			}

			// A save followed by a load must keep both versions of both files.
			Call(frm, "SaveCatalogue");
			Call(frm, "LoadCatalogue");

			foreach(FileInfo fi in new[] { inPath, outside })
			{
				FileTreeNode node = (FileTreeNode)Call(frm, "FileInCatalog", fi);
				Assert.NotNull(node);
				Assert.Equal(2, node.HistoryList.Count);
				// Version 0 is the newest, 200.zip, recorded last.
				Assert.Equal("200.zip", node.GetVersion(0).Archive);
			}
			// Two files with two versions each make two lines in the catalog file.
			Assert.Equal(2, File.ReadAllLines(Settings.Instance.CatalogName).Length);

			// A path added now stands behind the unknown root, and its files are still found under
			// it. Its name starts like the first path's, and the outside file's name like its own.
			string later = source + "2";
			Directory.CreateDirectory(later);
			File.WriteAllText(Path.Combine(later, "c.txt"), "later");
			FileInfo laterFile = new FileInfo(Path.Combine(later, "c.txt"));
			Settings.Instance.PathList.Add(later);
			// SynchronizePathList applies the changed PathList to the tree.
			Call(frm, "SynchronizePathList");
			Call(frm, "UpdateFileInCatalog", laterFile, "100.zip");
			Call(frm, "UpdateFileInCatalog", laterFile, "200.zip");
			FileTreeNode laterNode = (FileTreeNode)Call(frm, "FileInCatalog", laterFile);
			Assert.Equal(2, laterNode.HistoryList.Count);
			// A configured path's node has the path itself as its text.
			Assert.Equal(later, laterNode.Parent.Text);
			// docs2.txt starts like docs2 yet stays under the unknown root.
			Assert.True(((FileTreeNode)((FileTreeNode)Call(frm, "FileInCatalog", outside)).Parent).IsUnknownRoot);

			// A path taken out of the list is gone, and its files stand under the unknown root.
			Settings.Instance.PathList.Remove(source);
			Call(frm, "SynchronizePathList");
			FileTreeNode moved = (FileTreeNode)Call(frm, "FileInCatalog", inPath);
			Assert.True(((FileTreeNode)moved.Parent).IsUnknownRoot);
			// The moved file keeps both its versions.
			Assert.Equal(2, moved.HistoryList.Count);
			foreach(TreeNode root in moved.TreeView.Nodes)
				Assert.NotEqual(source, root.Text);
			frm.Dispose();
		}

		[Fact]
		public void RebuildPutsAnArchivedFileUnderItsOwnPath()
		{
			// A second path whose name starts like the first one's.
			string sibling = source + "2";
			Directory.CreateDirectory(sibling);
			FileInfo file = new FileInfo(Path.Combine(sibling, "c.txt"));
			File.WriteAllText(file.FullName, "sibling");
			frmMain frm = MainWithEmptyCatalogOfSource();
			Settings.Instance.PathList.Add(sibling);
			BackupJob job = new BackupJob(Settings.Instance.Target, false, new Key(), true);
			job.PrepareFile(file);
			// The backup runs after sibling is added to PathList.
			job.Save(new frmProgress(1), false);

			Call(frm, "CommandRebuildCatalog");

			// Rebuilding from the archives must place c.txt under docs2, not under docs, whose
			// name is a prefix of it.
			Assert.Equal(sibling, ((FileTreeNode)Call(frm, "FileInCatalog", file)).Parent.Text);
			frm.Dispose();
		}

		[Fact]
		public void FilterLeavesOutExcludedExtensionsAndExcludedFilesCaseAside()
		{
			frmMain frm = new frmMain();
			// CheckFilter is called with a job set in the private field currentBackupJob.
			typeof(frmMain).GetField("currentBackupJob", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(frm, new BackupJob(Settings.Instance.Target, false, new Key(), true));
			string kept = Path.Combine(source, "c.txt");
			File.WriteAllText(kept, "kept");
			// Extensions are separated by semicolons; the list may end with one.
			Settings.Instance.ExcludedExtensions = "log;bin;";
			Settings.Instance.ExcludedFiles.Clear();
			Settings.Instance.ExcludedFiles.Add(Path.Combine(source, "A.TXT"));
			// A size limit of 2048 MB or more still keeps small files.
			Settings.Instance.FilterSize = true;
			Settings.Instance.MaxAllowedSize = 2048;

			// b.bin is left out by its extension, a.txt by the upper-case excluded name, and c.txt
			// is kept.
			Assert.False((bool)Call(frm, "CheckFilter", new FileInfo(Path.Combine(source, "sub", "b.bin"))));
			Assert.False((bool)Call(frm, "CheckFilter", new FileInfo(Path.Combine(source, "a.txt"))));
			Assert.True((bool)Call(frm, "CheckFilter", new FileInfo(kept)));
			// The filter settings are put back for the tests that follow.
			Settings.Instance.ExcludedExtensions = "";
			Settings.Instance.ExcludedFiles.Clear();
			Settings.Instance.FilterSize = false;
			frm.Dispose();
		}

		[Fact]
		public void UndoDeletesTheArchiveAndTakesOnlyItsVersionOutOfTheCatalog()
		{
			frmMain frm = MainWithEmptyCatalogOfSource();
			BackupJob first = Backup(new Key(), false);
			string[] firstFiles = SourceFiles();
			// A file that only the second backup holds.
			string added = Path.Combine(source, "sub", "new.txt");
			File.WriteAllText(added, "new");
			// The second backup goes through a temporary folder, and undo deletes it on the target.
			Settings.Instance.Target.tempPath = Path.Combine(dir, "tmp");
			Directory.CreateDirectory(Settings.Instance.Target.tempPath);
			BackupJob second = Backup(new Key(), false);
			// Both jobs' files are recorded in the catalog, each under its archive name.
			foreach(BackupJob job in new[] { first, second })
				foreach(BackupFileInfo bfi in job.PreparedFiles)
					Call(frm, "UpdateFileInCatalog", bfi.FI, bfi.ArchiveName);

			// The second backup is undone through its transaction log.
			Call(frm, "CommandUndoBackup", second.TransactionLog, true);

			Assert.False(File.Exists(Archive(second)));
			Assert.True(File.Exists(Archive(first)));
			// A file that only the undone backup held leaves the catalog entirely.
			Assert.Null(Call(frm, "FileInCatalog", new FileInfo(added)));
			foreach(string file in firstFiles)
			{
				FileTreeNode node = (FileTreeNode)Call(frm, "FileInCatalog", new FileInfo(file));
				Assert.Single(node.HistoryList);
				// Every file of the first backup is expected to share one archive name and to keep
				// it as its only version.
				Assert.Equal(first.PreparedFiles[0].ArchiveName, node.GetVersion(0).Archive);
			}
			frm.Dispose();
		}
	}
}
