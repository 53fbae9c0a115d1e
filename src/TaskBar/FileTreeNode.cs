using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace TaskBAR
{
	public class FileTreeNode : TreeNode
	{
		const int	imgOffsetExisting = 2;
		const int	imgOffsetMissing = 4; 

		private bool	isDirectory;
		private bool	isUnknownRoot;
		private bool	isChecked;
		private bool	isExisting;
		private int		baseImgIdx;

		private ArrayList historyList = new ArrayList();


		/// <param name="text"></param>
		/// <param name="imageIndex"></param>
		public FileTreeNode(string text, int imageIndex) : base(text, imageIndex, imageIndex+1) {
			baseImgIdx = imageIndex;
			isDirectory = true;
		}

		
		/// <param name="text"></param>
		/// <param name="imageIndex"></param>
		/// <param name="archive"></param>
		public FileTreeNode(string text, int imageIndex, string archive) : base(text, imageIndex, imageIndex+1) {
			baseImgIdx = imageIndex;
			isDirectory = false;
			if (archive != "")
				AddVersion(archive);
		}
		
		
		/// <param name="text"></param>
		/// <param name="imageIndex"></param>
		/// <param name="historyList"></param>
		public FileTreeNode(string text, int imageIndex, ArrayList historyList) : base(text, imageIndex, imageIndex+1) {
			baseImgIdx = imageIndex;
			isDirectory = false;

			if (historyList != null) {
				foreach(object entry in historyList) {
					HistoryEntry he = entry as HistoryEntry;
					if (he != null)
						AddVersion(he);
				    // String entries are converted to HistoryEntry objects, so historyList only
				    // ever holds HistoryEntry objects.
				    string entryStr = entry as string; // marks old filename format, backward compatibilty
                    if (entryStr != null)
                        AddVersion(entryStr);
				}
			}
		}

		
		
		public void CheckExistence()
		{
			if (!isChecked) {
				string path = AbsolutePath;
				// Nodes under the unknown-root caption carry that caption as a path prefix, which
				// is stripped before checking the disk.
				if (path.StartsWith(frmMain.UNKNOWN_NODE_CAPTION)) {
					path = path.Remove(0, frmMain.UNKNOWN_NODE_CAPTION.Length + 1);
				}

				if (isDirectory)
					isExisting = Directory.Exists(path);
				else
					isExisting = File.Exists(path);

				// The image list is laid out as pairs from baseImgIdx: +0 unchecked, +2 existing,
				// +4 missing. Each selected image is the next index.
				this.ImageIndex = baseImgIdx + (isExisting == true ? imgOffsetExisting : imgOffsetMissing);
				this.SelectedImageIndex = this.ImageIndex + 1;
				isChecked = true;
			}
		}


		/// <param name="forceCheck"></param>
		public void RefreshIcon(bool forceCheck) {
			// Root nodes keep their icon. Children are only checked on disk while their parent is
			// expanded, so collapsed branches cause no file-system calls.
			if (!IsRootNode) {
				if (forceCheck)
					isChecked = false;
				
				if (this.Parent != null && this.Parent.IsExpanded) {
					CheckExistence();
				}
				else {
					this.ImageIndex = baseImgIdx;
					this.SelectedImageIndex = this.ImageIndex + 1;
				}
			}
		}


        /// <summary>
        /// Node has no parent.
        /// </summary>
        public bool IsRootNode {
            get { return Parent == null; }
        }


		/// <summary>
		/// Remove item by archive name and compare it to the timestamps.
		/// </summary>
		/// <param name="archive"></param>
		public void RemoveVersion(string archive) {
			// Entries are matched by timestamp parsed from the archive name, not by the name
			// string. Only the first match is removed.
			HistoryEntry existing = null;
			HistoryEntry current = new HistoryEntry(archive);
			bool found = false;
			foreach(object entry in historyList) {
				existing = entry as HistoryEntry;
				if (existing != null && existing.Timestamp == current.Timestamp) {
					found = true;
					break;
				}
			}
			if (found)
				historyList.Remove(existing);
		}

		
		/// <summary>
		/// Add archive version to version list.
		/// </summary>
		/// <param name="archive"></param>
		public void AddVersion(string archive) {
			this.AddVersion(new HistoryEntry(archive));

		}

		/// <summary>
		/// Add archive version to version list.
		/// </summary>
		/// <param name="entry"></param>
		public void AddVersion(HistoryEntry entry) {
			this.historyList.Add(entry);
		}

		
		/// <summary>
		/// Get an archive version by index.
		/// </summary>
		/// <param name="index">Version index.</param>
		/// <returns>Archive version, when index is valid, otherwise null.</returns>
		public HistoryEntry GetVersion(int index) {
			// Index 0 is the newest version, because entries are appended oldest first.
			if (index >= 0 && index < historyList.Count)
				return (HistoryEntry)historyList[historyList.Count-1-index];
			else
				return null;
		}


		/// <summary>
		/// Serialize history to a form in which all versions are enclosed by
		/// version markers '|'.
		/// </summary>
		/// <returns>Serialized string.</returns>
		public string SerializeHistory() {
			// An empty history serializes as "|". Two versions give "|a|b|".
			string serialized = "|";
			foreach(HistoryEntry current in historyList)
				serialized += current.Archive + "|";
			
			return serialized;
		}


		
		/// <summary>
		/// Is file or directory.
		/// </summary>
		public bool IsDirectory {
			get { return isDirectory; }
		}

		
		/// <summary>
		/// Latest version.
		/// </summary>
		public string LatestVersion {
			get {
				if (historyList.Count == 0)
					return "-";
				
				HistoryEntry entry = (HistoryEntry)historyList[historyList.Count-1];
				return entry.Timestamp.ToShortDateString() + " " + entry.Timestamp.ToLongTimeString();
			}
		}

		
		/// <summary>
		/// Since this is a list started from index 0, the latest version is last in list,
		/// and we want to represent it in tree first hence reverse the order.
		/// </summary>
		public string[] AllVersions {
			get {
				int k=historyList.Count-1;
				string[] str = new string[historyList.Count];
				foreach (HistoryEntry i in historyList) {
					str[k] = i.Timestamp.ToShortDateString() + " " + i.Timestamp.ToLongTimeString();
					k--;
				}
				return str;
			}
		}


		public ArrayList HistoryList {
			get { return historyList; }
		}


		public bool IsUnknownRoot {
			get { return isUnknownRoot; }
			set { isUnknownRoot = value; }
		}


		public string AbsolutePath {
			get {
				string path = this.Text;
				FileTreeNode node = this;
				while (node.Parent != null) {  // climb back up the path
					node = (FileTreeNode)node.Parent;
					// The empty check keeps an empty root caption from producing a leading
					// separator.
					path = node.Text + (path==""?"":Path.DirectorySeparatorChar.ToString()) + path;
				}

				return path;
			}
		}
	}
}
