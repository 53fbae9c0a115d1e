/*
 * A ListView row built from column strings that also carries, through BFI, the BackupFileInfo it
 * shows.
 */
using System.Windows.Forms;


namespace TaskBAR.Forms
{
	internal class FileListViewItem : ListViewItem
	{
		private BackupFileInfo	bfi;

		public FileListViewItem(string[] items) : base( items ) {

		}

		public BackupFileInfo BFI {
			get { return this.bfi; }
			set { this.bfi = value; }
		}
	}
}
