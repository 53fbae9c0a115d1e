/*
 * Reads and writes a small binary block of per-file extra data made of records that each start
 * with a one-byte id. The record handled here holds one FileAttributes value for each directory
 * level of a file's original path. The constructor decodes the block into directoryAttrList, and
 * SerializeData encodes that list back into serializedData. ApplyDirectoryAttributes uses the list
 * when a file is restored, to recreate its directories and reapply their attributes.
 */
namespace TaskBAR
{
    using System.Collections.Generic;
    using System.IO;
    using System.Windows.Forms;

    public class FileExtraData
    {
        /// <summary>
        /// Each value is the first byte of a record; only DirectoryAttribute is read or written by
        /// this class.
        /// </summary>
        private enum ContentIds
        {
            DirectoryAttribute = 1,
            ACL = 2
        }

        private byte[] serializedData;
        /// <summary>
        /// False only when the constructor received null, in which case ApplyDirectoryAttributes
        /// does nothing.
        /// </summary>
        private bool valid;
        private List<FileAttributes> directoryAttrList = new List<FileAttributes>();

        public FileExtraData(byte[] extraData)
        {
            valid = (extraData != null);
            if (valid)
            {
                MemoryStream ms = new MemoryStream(extraData);
                BinaryReader br = new BinaryReader(ms);
                try
                {
                    // Records are read until the stream ends. A truncated record throws
                    // EndOfStreamException, which is an IOException, so parsing stops but
                    // attributes already read are kept.
                    while (ms.Position < ms.Length)
                    {
                        ContentIds id = (ContentIds)br.ReadByte();
                        switch (id)
                        {
                            case ContentIds.DirectoryAttribute:
                                DeserializeDirectoryAttributes(br);
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private void DeserializeDirectoryAttributes(BinaryReader br)
        {
            // The record layout is an Int32 count followed by that many UInt32 attribute values,
            // little-endian as BinaryReader reads them. A repeated record replaces the earlier
            // list.
            directoryAttrList.Clear();
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                uint attr = br.ReadUInt32();
                directoryAttrList.Add((FileAttributes)attr);
            }
        }

        private void SerializeData()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            // The record is written only when the setting is on; otherwise serializedData ends up
            // as an empty array.
            if (Settings.Instance.SaveDirectoryAttributes)
            {
                bw.Write((byte)ContentIds.DirectoryAttribute);
                bw.Write(directoryAttrList.Count);
                foreach (FileAttributes attr in directoryAttrList)
                {
                    bw.Write((uint)attr);
                }
            }

            // GetBuffer returns the stream's whole internal buffer, which can be longer than the
            // data written, so only ms.Length bytes are copied.
            serializedData = new byte[ms.Length];
            System.Array.Copy(ms.GetBuffer(), serializedData, ms.Length);
        }

        public void ApplyDirectoryAttributes(string originalPath, string currentPath)
        {
            if (valid)
            {
                List<DirAttr> applyList = new List<DirAttr>();

                // Both paths lose their roots and are split on backslashes, so C:\data\docs
                // becomes data and docs.
                originalPath = originalPath.Remove(0, Path.GetPathRoot(originalPath).Length);

                string root = Path.GetPathRoot(currentPath);
                currentPath = currentPath.Remove(0, root.Length);

                string[] origPaths = originalPath.Split('\\');
                string[] curPaths = currentPath.Split('\\');

                // Attributes are applied only when there is exactly one stored value for each
                // segment of the original path.
                if (origPaths.Length == directoryAttrList.Count)
                {
                    // Segments are matched from the deepest end while the names agree
                    // case-insensitively. For example, original C:\data\docs with two values and
                    // current D:\restore\data\docs pair docs with value 1 at D:\restore\data\docs
                    // and data with value 0 at D:\restore\data, then stop, leaving restore
                    // untouched.
                    for (int i = origPaths.Length - 1, j = curPaths.Length - 1; (i >= 0) && (j >= 0); i--, j--)
                    {
                        if (origPaths[i].ToLower() != curPaths[j].ToLower())
                            break;

                        string s = root;
                        for (int d = 0; d <= j; d++)
                        {
                            s = Path.Combine(s, curPaths[d]);
                        }

                        // Existence is recorded before CreateDirectory runs, so directories
                        // created by this call count as new.
                        applyList.Add(new DirAttr(s, directoryAttrList[i], Directory.Exists(s)));
                    }

                    Directory.CreateDirectory(Path.Combine(root, currentPath));

                    foreach (DirAttr da in applyList)
                    {
                        FileInfo fi = new FileInfo(da.Dir);

                        // New directories take the stored attributes outright. Existing ones
                        // change only when they differ and either confirmation is turned off or
                        // the user answers Yes.
                        if (!da.IsExisting) 
                            fi.Attributes = da.Attr;
                        else if (fi.Attributes != da.Attr)
                        {
                            DialogResult dr = DialogResult.Yes;

                            if (Settings.Instance.AskOverwriteDirAttr) 
                                dr = System.Windows.Forms.MessageBox.Show
                                    ("Change directory attributes of existing directory \"" + da.Dir + "\"?" + "\r\n\r\n" +
                                    "Existing attributes: " + fi.Attributes + "\r\n" +
                                    "New attributes: " + da.Attr,
                                    "Overwrite directory attributes?",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question,
                                    MessageBoxDefaultButton.Button1);
                            
                            if (dr == DialogResult.Yes)fi.Attributes = da.Attr;
                        }
                    }
                }
            }
        }

        public byte[] GetExtraData()
        {
            return serializedData;
        }

        public bool HasExtraData
        {
            get { return serializedData.Length != 0; }
        }

        struct DirAttr
        {
            private string dir;
            private FileAttributes attr;
            private bool isExisting;

            public DirAttr(string dir, FileAttributes attr, bool isExisting)
            {
                this.dir = dir;
                this.attr = attr;
                this.isExisting = isExisting;
            }

            public string Dir
            {
                get { return dir; }
            }

            public FileAttributes Attr
            {
                get { return attr;}
            }

            public bool IsExisting
            {
                get { return isExisting; }
            }

        }

    }
}
