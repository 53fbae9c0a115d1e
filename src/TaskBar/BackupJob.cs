/*
 * Collects files into a backup job, writes them into one or more zip archives through Compressor,
 * and records the run in a transaction log. PrepareFile is called for each candidate first and
 * builds preparedFiles and the running size. Callers such as frmFiles may then clear Include on
 * entries. Save walks the prepared list, adds each included file, starts a new archive whenever
 * Compressor throws ArchiveSizeException, and moves the finished archives from the temporary path
 * to the target. VerifyBackups has to follow Save, since it reopens the archive paths Save
 * recorded, using the key Save chose.
 */
namespace TaskBAR
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using Forms;
    using System.Windows.Forms;

    public class BackupJob
    {
        private string outputFile = "";
        private string outputPath = "";
        private TargetDescriptor target;
        private Compressor compressor;
        private bool incremental = true;
        private List<BackupFileInfo> preparedFiles;
        private List<BackupFileInfo> failedFiles;
        private List<string> failedDirectories;
        /// <summary>
        /// Full paths of every archive Save opens, in creation order. After a move they are
        /// replaced by the destination paths, and VerifyBackups reads whichever set is current.
        /// </summary>
        private List<string> archiveNames;
        private long preparedSize;
        private Key key;
        /// <summary>
        /// Null unless Save ran with encryption. The same value is handed to Compressor and later
        /// to Decompressor, so verification reads the archives the way they were written.
        /// </summary>
        private Key keyForBackup;
        private bool leaveArchiveBit;
        private bool filesOver4GB;
        private string transactionLog = "";

        public BackupJob(TargetDescriptor target, bool incremental, Key key, bool leaveArchiveBit)
        {
            this.target = target;
            this.incremental = incremental;
            this.key = key;
            this.leaveArchiveBit = leaveArchiveBit;

            // When a temporary path is set, archives are written there and moved to the target
            // path at the end of Save; otherwise they go straight to the target.
            if (!string.IsNullOrEmpty(target.tempPath)) outputPath = target.tempPath;
            else outputPath = target.GetTargetPath();

            // The trailing separator is required because archive paths are built by plain
            // concatenation, as outputPath + outputFile, not with Path.Combine.
            if (!outputPath.EndsWith(Path.DirectorySeparatorChar.ToString())) outputPath += Path.DirectorySeparatorChar;

            // The first archive name is fixed here, so OutputFile is known before Save runs; Save
            // replaces it each time an archive fills up.
            outputFile = CreateOutputFileName();
            preparedFiles = new List<BackupFileInfo>();
            failedFiles = new List<BackupFileInfo>();
            failedDirectories = new List<string>();
            archiveNames = new List<string>();

            preparedSize = 0;
        }

        public void PrepareFile(FileInfo fi)
        {
            // The cast makes the product a long: 4 * 1024 * 1024 * 1024 = 4,294,967,296, which
            // would overflow int. A file of exactly that size does not set the flag.
            if (fi.Length > (long)4 * 1024 * 1024 * 1024)
                filesOver4GB = true;

            preparedFiles.Add(new BackupFileInfo(fi));
            preparedSize += fi.Length;
        }

        public long PreparedSize
        {
            get { return preparedSize; }
        }

        public bool VerifyBackups()
        {
            bool hasErrors = false;
            Logger lgr = new Logger(LogAction.Verify);

            lgr.Write(LogClass.Info, "Verifying backup...");

            // Each archive is checked on its own, so a failing or throwing archive is logged and
            // the rest are still verified. The result is true only when none failed, and with no
            // archives the loop is skipped and true is returned.
            foreach (string zipFile in archiveNames)
            {
                try
                {
                    Decompressor dcmp = new Decompressor(zipFile, keyForBackup, false);
                    if (dcmp.Verify())
                        lgr.Write(LogClass.Info, zipFile + " - (ok)");
                    else
                    {
                        lgr.Write(LogClass.Error, zipFile + " - (verify failed)");
                        hasErrors = true;
                    }
                    dcmp.Close();
                }
                catch (Exception e)
                {
                    lgr.Write(LogClass.Error, zipFile + " - (Exception: " + e.Message + ")");
                    hasErrors = true;
                }
            }

            lgr.Write(LogClass.Info, "Verify done.");

            return !hasErrors;
        }

        public void Save(Forms.frmProgress frm)
        {
            Save(frm, false);
        }

        public void Save(Forms.frmProgress frm, bool encryption)
        {
            Logger lgr = new Logger(LogAction.Backup);

            lgr.Write(LogClass.Info, "Creating archive " + outputPath + outputFile);
            // Kept for VerifyBackups; the same choice is passed again whenever a full archive is
            // replaced by a new one.
            keyForBackup = encryption ? key : null;
            compressor = new Compressor(outputPath + outputFile, keyForBackup);
            archiveNames.Add(outputPath + outputFile);

            // The transaction log goes next to the settings file. It is named from the Timestamp
            // of a HistoryEntry built from the first archive name, in the form yyyy-MM-dd
            // HH-mm-ss.btl, and an existing file of that name is overwritten.
            string logName = Path.GetDirectoryName(Settings.Instance.FileName);
            string transFile = new HistoryEntry(outputFile).Timestamp.ToString("yyyy-MM-dd HH-mm-ss") + ".btl";
            transactionLog = Path.Combine(logName, transFile);
            StreamWriter transLog = new StreamWriter(transactionLog, false);
            try
            {
                // The count is padded to ten digits so this line always has the same length. On
                // cancel it is overwritten in place, for example as @C/0000000042, without
                // shifting the rest of the log.
                transLog.WriteLine("@C/{0:d10}", preparedFiles.Count);
                transLog.WriteLine("@H/TaskBAR backup transaction log");
                transLog.WriteLine("@V/1");
                transLog.WriteLine("@A/" + Path.Combine(outputPath, outputFile));
                transLog.Flush();

                int includedCount = 0;

                foreach (BackupFileInfo bfi in preparedFiles)
                {
                    bool retry;

                    if (bfi.Include)
                    {
                        // Counted before the add is tried, so files that later fail are still part
                        // of the count written on cancel.
                        includedCount++;

                        transLog.WriteLine("@F/" + bfi.FI.FullName);
                        transLog.Flush();

                        // The loop repeats only after an archive-size overflow, adding the same
                        // file again to the fresh archive. Any of the three failure catches ends
                        // it with the file marked Failed; other exceptions leave Save entirely.
                        do
                        {
                            retry = false;
                            try
                            {
                                compressor.AddFile(bfi.FI);

                                bfi.ArchiveName = outputFile;
                                lgr.Write(LogClass.Info, bfi.FI.FullName + " - (added)");
                            }
                            catch (ArchiveSizeException)
                            {
                                lgr.Write(LogClass.Info, "Maximum archive size reached, closing archive...");

                                // The full archive is closed before the next name is made. Its
                                // path stays in archiveNames, and files already added keep its
                                // name in ArchiveName.
                                compressor.Save();
                            
                                // A new tick-based name, so each split archive is a separate file
                                // in the same output path.
                                outputFile = CreateOutputFileName();
                            
                                lgr.Write(LogClass.Info, "Creating new archive " + outputPath + outputFile);
                                compressor = new Compressor(outputPath + outputFile, (encryption) ? key : null);
                                archiveNames.Add(outputPath + outputFile);
                                retry = true;
                            }
                            catch (UnauthorizedAccessException)
                            {
                                bfi.Failed = true;
                                failedFiles.Add(bfi);
                                lgr.Write(LogClass.Error, bfi.FI.FullName + " - (access denied)");
                            }
                            catch (UnknownBackupException)
                            {
                                bfi.Failed = true;
                                failedFiles.Add(bfi);
                                lgr.Write(LogClass.Error, bfi.FI.FullName + " - (unknown exception)");
                            }
                            catch (Win32Exception)
                            {
                                // occures e.g. if you try to access \\server\share where server is offline
                                bfi.Failed = true;
                                failedFiles.Add(bfi);
                                lgr.Write(LogClass.Error, bfi.FI.FullName + " - (Win32 exception)");
                            }
                        } while (retry);

                        // The Archive attribute is cleared only after a successful add, so failed
                        // files stay marked as changed. A denied attribute change is logged but
                        // does not mark the file as failed.
                        if (!leaveArchiveBit && !bfi.Failed)
                        {
                            try
                            {
                                File.SetAttributes(bfi.FI.FullName, bfi.FI.Attributes & ~FileAttributes.Archive);
                            }
                            catch (UnauthorizedAccessException)
                            {
                                lgr.Write(LogClass.Error, bfi.FI.FullName + " - (access denied, reset archive flag)");
                            }
                        }
                    }
                    else
                        lgr.Write(LogClass.Warning, bfi.FI.FullName + " - (skipped)");

                    // Progress advances for skipped and failed files too. DoEvents lets the form
                    // process a Cancel click, which stops the loop after the current file.
                    frm.Increment();
                    Application.DoEvents();
                    if (frm.Cancel) break;

                }

                compressor.Save();

                if (!frm.Cancel)
                {
                    string destPath = target.GetTargetPath();
                    // Archives move only when both paths are set and differ. A cancelled run never
                    // reaches this point, so its archives stay where they were written.
                    if ((destPath != "") && (target.tempPath != "") && (target.tempPath != destPath))
                    {
                        lgr.Write(LogClass.Info, "Moving archives from temporary to destination path...");
                        List<string> newArchiveNames = new List<string>();
                        foreach (string arch in archiveNames)
                        {
                            newArchiveNames.Add(Path.Combine(destPath, Path.GetFileName(arch)));
                            File.Move(arch, Path.Combine(destPath, Path.GetFileName(arch)));
                        }
                        // The log names the first archive where it now lies, so an undo deletes it
                        // there.
                        transLog.WriteLine("@A/" + newArchiveNames[0]);
                        archiveNames = newArchiveNames;
                        lgr.Write(LogClass.Info, "Done.");
                    }
            
                    // remove files that failed backup from the transaction log 
                    foreach (BackupFileInfo bfi in failedFiles)
                    {
                        preparedFiles.Remove(bfi);
                    }

                    transLog.WriteLine("@S/ok");
                    transLog.Flush();
                }
                else
                {
                    transLog.WriteLine("@S/cancelled");
                    transLog.Flush();

                    // This has the same fixed width as the header line, so writing its bytes at
                    // offset 0 replaces only the count digits. The writer was flushed first, so
                    // the seek does not interfere with buffered text.
                    string s = string.Format("@C/{0:d10}", includedCount);
                    transLog.BaseStream.Seek(0, SeekOrigin.Begin);
                    foreach (char c in s)
                    {
                        transLog.BaseStream.WriteByte((byte)c);
                    }
                    transLog.BaseStream.Flush();
                }
            }
            catch
            {
                // A failure that the loop does not handle, or a failed move, still closes the
                // archive before it goes on.
                compressor.Save();
                throw;
            }
            finally
            {
                transLog.Close();
            }
        }

        public List<BackupFileInfo> PreparedFiles
        {
            get { return preparedFiles; }
        }

        public List<BackupFileInfo> FailedFiles
        {
            get { return failedFiles; }
        }

        public List<string> FailedDirectories
        {
            get { return failedDirectories; }
        }

        /// <summary>
        /// Sums only entries still marked Include. For example, prepared files of 10, 20 and 30
        /// bytes with the middle one excluded give count 2 and size 40.
        /// </summary>
        public void CountIncludedFiles(out int count, out long size)
        {
            count = 0;
            size = 0;

            foreach (BackupFileInfo bfi in preparedFiles)
            {
                if (bfi.Include)
                {
                    count++;
                    size = size + bfi.FI.Length;
                }
            }
        }

        public string OutputFile
        {
            get { return outputFile; }
        }

        public bool Incremental
        {
            get { return incremental; }
        }

        private string CreateOutputFileName()
        {
            // The name is the current DateTime tick count as a decimal number followed by .zip.
            return DateTime.Now.Ticks.ToString() + ".zip";
        }

        public bool FilesOver4GB
        {
            get { return filesOver4GB; }
        }

        public string TransactionLog
        {
            get {return transactionLog;}
        }
    }
}
