/*
 * Checks the shared Settings object and the dialogs that edit it: a set saved to XML and loaded
 * back, a set without a last key file, the encryption and path-list dialogs, and values kept in
 * the registry. The dialog tests find controls by name with Controls.Find(..., true), which also
 * searches nested containers, and press their buttons with PerformClick.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using TaskBAR;
using TaskBAR.Forms;
using Xunit;

// Settings is one instance for the whole program, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaskBAR.Tests
{
	public class SettingsTests
	{
		private static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void SavedSetLoadsBackItsPathsTargetFilterAndBehaviourOrder()
		{
			string dir = NewFolder();
			// s is the shared instance, so Load overwrites the very values that were just saved.
			Settings s = Settings.Instance;
			s.CatalogName = Path.Combine(dir, "set.brc");
			File.WriteAllText(s.CatalogName, "");
			s.PathList.Clear();
			// These paths are only strings; nothing is created on disk.
			s.PathList.Add("/data/docs");
			s.ExcludePathList.Add("/data/docs/cache");
			s.SingleFileList.Add("/data/single.txt");
			s.Target.absPath = "/backup";
			s.ExcludedExtensions = "log;";
			s.HiddenFiles = true;
			s.BehaviourDec = new int[] { 4, 1, 2, 3 };
			s.EnableEncryption = false;
			s.Save(Path.Combine(dir, "set.xml"));

			s.Load(Path.Combine(dir, "set.xml"));

			Assert.Equal(new[] { "/data/docs" }, s.PathList);
			Assert.Equal(new[] { "/data/docs/cache" }, s.ExcludePathList);
			Assert.Equal(new[] { "/data/single.txt" }, s.SingleFileList);
			Assert.Equal("/backup", s.Target.absPath);
			Assert.Equal("log;", s.ExcludedExtensions);
			Assert.True(s.HiddenFiles);
			Assert.Equal(new[] { 4, 1, 2, 3 }, s.BehaviourDec);
			Assert.False(s.EnableEncryption);
			// CatalogName is expected back as the full path of set.brc in the same folder.
			Assert.Equal(s.CatalogName, new FileInfo(Path.Combine(dir, "set.brc")).FullName);
		}

		[Fact]
		public void SetWithoutLastKeyFileLeavesItEmptyForLoadKeyFromFile()
		{
			string file = Path.Combine(NewFolder(), "set.xml");
			// A root element with no children stands for a set written without LastKeyFile.
			File.WriteAllText(file, "<TaskBAR></TaskBAR>");
			// A leftover value that Load is expected to clear to an empty string.
			Settings.Instance.LastKeyFile = "/keys/other.key";

			Settings.Instance.Load(file);

			Assert.Equal("", Settings.Instance.LastKeyFile);
		}

		[Fact]
		public void EncryptionSettingsOkStoresKeyFileAndNewBehaviourOrder()
		{
			Settings.Instance.BehaviourDec = new int[] { 1, 2, 3, 4 };
			frmEncryptionSettings frm = new frmEncryptionSettings();
			frm.Show();
			frm.Controls.Find("txtKeyFile", true)[0].Text = "/keys/default.key";
			ListBox lstDec = (ListBox)frm.Controls.Find("lstDec", true)[0];
			// Moving the last entry up turns { 1, 2, 3, 4 } into { 1, 2, 4, 3 }.
			lstDec.SelectedIndex = 3;
			((Button)frm.Controls.Find("cmdDecUp", true)[0]).PerformClick();

			((Button)frm.Controls.Find("cmdOk", true)[0]).PerformClick();

			Assert.Equal(DialogResult.OK, frm.DialogResult);
			Assert.True(frm.IsDirty);
			Assert.Equal("/keys/default.key", Settings.Instance.DefaultKeyFile);
			Assert.Equal(new[] { 1, 2, 4, 3 }, Settings.Instance.BehaviourDec);
		}

		[Fact]
		public void PathListWritesRemovalOnlyOnOk()
		{
			Settings.Instance.PathList.Clear();
			Settings.Instance.PathList.Add("/data/a");
			Settings.Instance.PathList.Add("/data/b");
			frmPathList frm = new frmPathList();
			frm.Show();
			((ListBox)frm.Controls.Find("lstPaths", true)[0]).SelectedIndex = 0;
			((Button)frm.Controls.Find("cmdRemovePaths", true)[0]).PerformClick();
			// Removing a path changes only the dialog's list until Ok is pressed.
			Assert.Equal(2, Settings.Instance.PathList.Count);

			((Button)frm.Controls.Find("cmdOk", true)[0]).PerformClick();

			Assert.True(frm.IsDirty);
			// After Ok only the second path is left, and the dialog reports a change through
			// IsDirty.
			Assert.Equal(new[] { "/data/b" }, Settings.Instance.PathList);
		}

		[Fact]
		public void WindowPositionWrittenToRegistryIsReadBack()
		{
			RegistrySettings rs = new RegistrySettings(Registry.CurrentUser, "Software/TaskBAR.Tests");
			rs.WriteValue("", "Left", 123);
			rs.WriteValue("", "SetFile", "set.xml");

			// A second instance reads what the first wrote, so the values are kept in the registry
			// and not in the object.
			RegistrySettings again = new RegistrySettings(Registry.CurrentUser, "Software/TaskBAR.Tests");
			Assert.Equal(123, again.ReadValue("", "Left", 0));
			Assert.Equal("set.xml", again.ReadValue("", "SetFile", "config.xml"));
			// Top was never written, so the given default comes back.
			Assert.Equal(7, again.ReadValue("", "Top", 7));
			// The test key is removed so later runs start without it.
			Registry.CurrentUser.DeleteSubKeyTree("Software\\TaskBAR.Tests");
		}
	}
}
