/*
 * Checks that TargetDescriptor finds a drive by its volume label without regard to case, builds
 * the target path on that drive's root, and gives an empty string for an unknown label.
 */
using System.IO;
using TaskBAR;
using Xunit;

namespace TaskBAR.Tests
{
	public class TargetDescriptorTests
	{
		[Fact]
		public void DriveIsFoundByNameCaseAsideAndTargetLiesBelowIt()
		{
			DriveInfo drive = DriveInfo.GetDrives()[0];
			TargetDescriptor target = new TargetDescriptor();
			target.useMediaName = true;
			target.mediaName = drive.VolumeLabel.ToUpper();
			target.absPath = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "backup");

			string found = target.GetDriveByName(drive.VolumeLabel.ToUpper());

			// The expected root ends in one separator, such as "C:\" or "/".
			Assert.Equal(drive.RootDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, found);
			Assert.Equal(found + "backup", target.GetTargetPath());
			Assert.Equal("", target.GetDriveByName("no drive has this name"));
		}
	}
}
