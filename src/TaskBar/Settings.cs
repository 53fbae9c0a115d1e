/*
 * Holds the program's configuration as one shared object and converts it to and from an XML file.
 * Instance creates the object on first use, and the constructor runs SetDefaults, so every field
 * has a value before any file is read. Save builds a document under a TaskBAR root, with Catalog,
 * Source, Target, Filter and Encryption sections followed by single elements placed directly under
 * the root. Load first checks for that root element, then resets everything to defaults and
 * overrides only the settings the file contains. The catalog path is stored both absolute and
 * relative to the config file's folder (EvaluateRelativePath), and the two behaviour arrays are
 * reordered rather than replaced on load (SetBehaviourArray).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TaskBAR {
    /// <summary>
    /// Settings
    /// </summary>
    public class Settings {
        /// <summary>
        /// The one shared object, created on the first read of Instance and reused for every later
        /// read.
        /// </summary>
        private static Settings instance;

        /// <summary>
        /// Starts as the bare name "config.xml", which the file APIs resolve against the process's
        /// current directory; Save(string) and a successful Load replace it, and Save() writes to
        /// whatever it holds.
        /// </summary>
        private string configFile;
        /// <summary>
        /// SetDefaults seeds this with the user's Personal folder; Load drops that entry only if
        /// the file contains at least one Path element (see sourceWasCleared).
        /// </summary>
        private List<string> pathList = new List<string>();
        private List<string> excludePathList = new List<string>();
        private List<string> singleFileList = new List<string>();
        /// <summary>
        /// SetDefaults and Load write its absPath, mediaName, tempPath and useMediaName fields
        /// directly, and the instance is never replaced, so a reference taken from Target stays
        /// current across loads.
        /// </summary>
        private TargetDescriptor target = new TargetDescriptor();
        private string excludedExtensions;
        private List<string> excludedFiles = new List<string>();
        private bool filterSize;
        private int maxAllowedSize;
        private bool hiddenFiles;
        private bool systemFiles;
        /// <summary>
        /// Cleared by the constructor, by Save and by Load; otherwise it only changes through the
        /// Modified setter.
        /// </summary>
        private bool modified;
        private string defaultKeyFile;
        private bool keyUseMediaName;
        private string keyMediaName;
        private string lastKeyFile;
        private bool keyPromptIfMissing;
        /// <summary>
        /// Ordered list of action ids, where index 0 is tried first; Load keeps the ids and length
        /// that SetDefaults put here and only changes their order.
        /// </summary>
        private int[] behaviourDecArray;
        private int[] behaviourEncArray;
        /// <summary>
        /// Saved as UseEncryption, while enableEncryption below is saved as Enabled; both sit in
        /// the Encryption section.
        /// </summary>
        private bool useEncryption;
        private int codePage;
        private bool enableEncryption;
        /// <summary>
        /// Holds a full path once Load has found the catalog; the default is a bare file name.
        /// </summary>
        private string catalogName;
        private bool askBeforeOverwrite;
        private bool leaveArchiveBit;
        /// <summary>
        /// Written to the file as its integer value and cast back from an integer on load.
        /// </summary>
        private RestoredFileDates restoredFileDate;
        private bool saveDirAttr;
        private bool askDirAttr;
        private bool verify;
        private bool useLogfile;
        private string logPath;

        /// <summary>
        /// The first access also runs SetDefaults, which creates the log directory on disk if it is
        /// missing.
        /// </summary>
        public static Settings Instance {
            get {
                if (instance == null)
                    instance = new Settings();
                return instance;
            }
        }

        /// <summary>
        /// initialization
        /// </summary>
        private Settings() {
            // Gives every field a usable value even if Load is never called.
            SetDefaults();
            configFile = "config.xml";
            modified = false;
        }
        
        
        #region accessors
        /// <summary>
        /// Configuration file for tool has been changed and not saved.
        /// </summary>
        public bool Modified {
            get { return modified; }
            set { modified = value; }
        }

        /// <summary>
        /// Configuration file
        /// </summary>
        public string FileName {
            get { return configFile; }
        }

        /// <summary>
        /// Returns the live list, so callers that add or remove entries change what the next Save
        /// writes; nothing here sets modified for such changes.
        /// </summary>
        public List<string> PathList {
            get { return pathList; }
        }

        public List<string> ExcludePathList {
            get { return excludePathList; }
        }

        public List<string> SingleFileList {
            get { return singleFileList; }
        }

        /// <summary>
        /// info about target path
        /// </summary>
        public TargetDescriptor Target {
            get { return target; }
        }

        /// <summary>
        /// semicolon separated list of extensions to be excluded from backup
        /// </summary>
        public string ExcludedExtensions {
            get { return excludedExtensions; }
            set { excludedExtensions = value; }
        }

        /// <summary>
        /// list of file names to be excluded from backup
        /// </summary>
        public List<string> ExcludedFiles {
            // Live list; Load appends to it after SetDefaults has emptied it.
            get { return excludedFiles; }
        }

        /// <summary>
        /// Use the file size as backup filter
        /// </summary>
        public bool FilterSize {
            get { return filterSize; }
            set { filterSize = value; }
        }

        /// <summary>
        /// Maximal allowed file size in MB
        /// </summary>
        public int MaxAllowedSize {
            get { return maxAllowedSize; }
            set { maxAllowedSize = value; }
        }

        /// <summary>
        /// Include hidden files into backup file selection
        /// </summary>
        public bool HiddenFiles {
            get { return hiddenFiles; }
            set { hiddenFiles = value; }
        }

        /// <summary>
        /// Include system files into backup file selection
        /// </summary>
        public bool SystemFiles {
            get { return systemFiles; }
            set { systemFiles = value; }
        }

        public string DefaultKeyFile {
            get { return defaultKeyFile; }
            set { defaultKeyFile = value; }
        }

        public bool KeyUseMediaName {
            get { return keyUseMediaName; }
            set { keyUseMediaName = value; }
        }

        public string KeyMediaName {
            get { return keyMediaName; }
            set { keyMediaName = value; }
        }

        public bool KeyPromptIfMissing {
            get { return keyPromptIfMissing; }
            set { keyPromptIfMissing = value; }
        }

        public string LastKeyFile {
            get { return lastKeyFile; }
            set { lastKeyFile = value; }
        }
        
        /// <summary>
        /// Behaviour descriptor for decryption
        /// </summary>
        public int[] BehaviourDec {
            // The getter returns the array that Load permutes in place; the setter swaps in a
            // whole new array.
            get { return behaviourDecArray; }
            set { behaviourDecArray = value; }
        }
        
        /// <summary>
        /// Behaviour descriptor for encryption
        /// </summary>
        public int[] BehaviourEnc {
            get { return behaviourEncArray; }
            set { behaviourEncArray = value; }
        }

        /// <summary>
        /// Enable encryption
        /// </summary>
        public bool UseEncryption {
            get { return useEncryption; }
            set { useEncryption = value; }
        }

        /// <summary>
        /// International code page for encryption
        /// </summary>
        public int CodePage {
            get { return codePage; }
            set { codePage = value; }
        }

        public bool EnableEncryption {
            get { return enableEncryption; }
            set { enableEncryption = value; }
        }

        /// <summary>
        /// path+filename of catalog
        /// </summary>
        public string CatalogName {
            get { return catalogName; }
            set { catalogName = value; }
        }

        /// <summary>
        /// Confirmation before overwriting existing archives
        /// </summary>
        public bool AskBeforeOverwrite {
            get { return askBeforeOverwrite; }
            set { askBeforeOverwrite = value; }
        }

        /// <summary>
        /// The backup isn't set to archived.
        /// </summary>
        public bool LeaveArchiveBit {
            get { return leaveArchiveBit; }
            set { leaveArchiveBit = value; }
        }

        public RestoredFileDates RestoreFileDate {
            get { return restoredFileDate; }
            set { restoredFileDate = value; }
        }

        /// <summary>
        /// When in backup mode save the directory attributes too.
        /// </summary>
        public bool SaveDirectoryAttributes {
            get { return saveDirAttr; }
            set { saveDirAttr = value; }
        }

        public bool AskOverwriteDirAttr {
            get { return askDirAttr; }
            set { askDirAttr = value; }
        }

        /// <summary>
        /// Verify CRC after backup
        /// </summary>
        public bool Verify {
            get { return verify; }
            set { verify = value; }
        }

        public bool UseLogfile {
            get { return useLogfile; }
            set { useLogfile = value; }
        }

        /// <summary>
        /// path to logfile directory
        /// </summary>
        public string LogPath {
            get { return logPath; }
            set { logPath = value; }
        }
        #endregion

        /// <summary>
        /// Writes to the file last loaded or saved, or "config.xml" if neither has happened yet.
        /// </summary>
        public bool Save() {
            return Save(configFile);
        }
        
        /// <summary>
        /// Save settings to an XML file.
        /// </summary>
        public bool Save(string fileName) {
            // configFile is switched to fileName before anything is written, so it names the new
            // file even if the write below throws.
            XmlAttribute attr;
            
            XmlDocument xmlDoc = new XmlDocument();
            configFile = fileName;

            // xml declaration
            XmlNode xmlDecl = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            // Appended before the root element, which is only attached at the end, so the
            // declaration comes first in the document.
            xmlDoc.AppendChild(xmlDecl);

            // create root node
            XmlElement root = xmlDoc.CreateElement("TaskBAR"); // create root node
            // Reused for each section in turn; every section is appended to root before the
            // variable is reassigned.
            XmlNode newNode;

            /*******************
             * Catalog
             */
            newNode = xmlDoc.CreateElement("Catalog");

            // absolute path and filename
            XmlNode catNode = xmlDoc.CreateElement("Filename");
            catNode.InnerText = catalogName;
            newNode.AppendChild(catNode);
            // relative path and filename
            catNode = xmlDoc.CreateElement("FilenameRelative");
            // Stored relative to the config file's own folder so that Load can still find the
            // catalog when the config and catalog are moved together; see EvaluateRelativePath for
            // a worked example.
            catNode.InnerText = EvaluateRelativePath(Path.GetDirectoryName(fileName), catalogName);
            newNode.AppendChild(catNode);
            
            root.AppendChild(newNode); // append to <root>


            /*******************
             * Source
             */
            newNode = xmlDoc.CreateElement("Source");

            // paths to be backed up
            XmlNode subNode;
            // Entries are written in list order, and Load adds them back in document order, so the
            // order survives a save and load.
            foreach(string path in pathList) {
                subNode = xmlDoc.CreateElement("Path");
                subNode.InnerText = path;
                newNode.AppendChild(subNode);
            }

            // paths to be excluded
            foreach(string path in excludePathList) {
                subNode = xmlDoc.CreateElement("Exclude");
                subNode.InnerText = path;
                newNode.AppendChild(subNode);
            }
            
            // single files to be backed up
            foreach(string path in singleFileList) {
                subNode = xmlDoc.CreateElement("File");
                subNode.InnerText = path;
                newNode.AppendChild(subNode);
            }

            root.AppendChild(newNode); // append to <root>

            /*******************
             * Target
             */
            newNode = xmlDoc.CreateElement("Target");

            subNode = xmlDoc.CreateElement("AbsolutePath");
            subNode.InnerText = target.absPath;
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("MediaName");
            subNode.InnerText = target.mediaName;
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("TempPath");
            subNode.InnerText = target.tempPath;
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("UseMediaName");
            // bool.ToString yields "True" or "False", both of which bool.Parse in Load accepts.
            subNode.InnerText = target.useMediaName.ToString();
            newNode.AppendChild(subNode);

            root.AppendChild(newNode); // append to <root>

            /*******************
             * Filter
             */
            newNode = xmlDoc.CreateElement("Filter");

            subNode = xmlDoc.CreateElement("ExcludedExtensions");
            subNode.InnerText = excludedExtensions;
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("FilterSize");
            subNode.InnerText = filterSize.ToString();
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("MaxAllowedSize");
            // Written as decimal text and read back with int.Parse.
            subNode.InnerText = maxAllowedSize.ToString();
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("HiddenFiles");
            subNode.InnerText = hiddenFiles.ToString();
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("SystemFiles");
            subNode.InnerText = systemFiles.ToString();
            newNode.AppendChild(subNode);

            // explicitly excluded files
            XmlNode excludeRootNode = xmlDoc.CreateElement("ExcludedFiles");
            // Each excluded name gets its own File element inside ExcludedFiles, which is nested
            // within Filter.
            foreach(string fileEx in excludedFiles) {
                subNode = xmlDoc.CreateElement("File");
                subNode.InnerText = fileEx;
                excludeRootNode.AppendChild(subNode);
            }
            newNode.AppendChild(excludeRootNode);

            root.AppendChild(newNode); // append to <root>

            /*******************
             * Encryption
             */
            newNode = xmlDoc.CreateElement("Encryption");

            subNode = xmlDoc.CreateElement("Enabled");
            subNode.InnerText = enableEncryption.ToString();
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("DefaultKeyFile");
            subNode.InnerText = defaultKeyFile;
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("UseMediaName");
            subNode.InnerText = keyUseMediaName.ToString();
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("MediaName");
            subNode.InnerText = keyMediaName;
            newNode.AppendChild(subNode);
            
            subNode = xmlDoc.CreateElement("PromptIfMissing");
            subNode.InnerText = keyPromptIfMissing.ToString();
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("LastKeyFile");
            subNode.InnerText = lastKeyFile;
            newNode.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("UseEncryption");
            subNode.InnerText = useEncryption.ToString();
            newNode.AppendChild(subNode);

            // behaviours
            int behId = 1;
            XmlNode behaviourNode = xmlDoc.CreateElement("DecryptionBehaviours");
            foreach(int id in this.behaviourDecArray) {
                subNode = xmlDoc.CreateElement("Action");
                attr = xmlDoc.CreateAttribute("id");
                attr.Value = id.ToString();
                subNode.Attributes.Append(attr);
                attr = xmlDoc.CreateAttribute("priority");
                attr.Value = behId.ToString();
                subNode.Attributes.Append(attr);
                behaviourNode.AppendChild(subNode);
                behId++;
            }
            // DecryptionBehaviours is nested inside the Encryption section together with the key
            // settings above.
            newNode.AppendChild(behaviourNode);
            root.AppendChild(newNode); // append to <root>

            behId = 1;
            behaviourNode = xmlDoc.CreateElement("EncryptionBehaviours");
            foreach(int id in this.behaviourEncArray) {
                subNode = xmlDoc.CreateElement("Action");
                attr = xmlDoc.CreateAttribute("id");
                attr.Value = id.ToString();
                subNode.Attributes.Append(attr);
                attr = xmlDoc.CreateAttribute("priority");
                attr.Value = behId.ToString();
                subNode.Attributes.Append(attr);
                behaviourNode.AppendChild(subNode);
                behId++;
            }
            newNode.AppendChild(behaviourNode);
            // Appending a node that is already in the tree moves it to the end, and Encryption is
            // already the last child, so it still appears only once.
            root.AppendChild(newNode); // append to <root>

            // CodePage and the settings after it sit directly under the root rather than inside a
            // section, which is the level at which Load looks for them.
            subNode = xmlDoc.CreateElement("CodePage");
            subNode.InnerText = codePage.ToString();
            root.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("AskBeforeOverwrite");
            subNode.InnerText = askBeforeOverwrite.ToString();
            root.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("LeaveArchiveBit");
            subNode.InnerText = leaveArchiveBit.ToString();
            root.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("RestoredFileDate");
            // Written as the enum's integer value; Load casts the parsed integer straight back.
            subNode.InnerText = ((int)restoredFileDate).ToString();
            root.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("SaveDirectoryAttributes");
            subNode.InnerText = saveDirAttr.ToString();
            root.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("AskBeforeOverwritingDirAttr");
            subNode.InnerText = askDirAttr.ToString();
            root.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("VerifyAfterBackup");
            subNode.InnerText = verify.ToString();
            root.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("UseLogfile");
            subNode.InnerText = useLogfile.ToString();
            root.AppendChild(subNode);

            subNode = xmlDoc.CreateElement("LogPath");
            subNode.InnerText = logPath;
            root.AppendChild(subNode);

            // The root is attached only after every child has been built.
            xmlDoc.AppendChild(root); // append to document
            xmlDoc.Save(fileName);
            // Cleared only after xmlDoc.Save returns, so a failed write leaves modified as it was.
            modified = false;

            // Every path that completes returns true; failures arrive as exceptions rather than a
            // false result.
            return true;
        }

        /// <summary>
        /// sets default values
        /// </summary>
        private void SetDefaults() {
            // path list
            pathList.Clear();
            // The only default source folder; Load replaces it only when the file lists Path
            // elements.
            pathList.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            excludePathList.Clear();
            singleFileList.Clear();

            // target
            target.absPath = Path.GetTempPath();
            target.mediaName = "";
            target.tempPath = "";
            target.useMediaName = false;

            // filter
            excludedFiles.Clear();
            // Semicolon-separated extensions with a trailing separator.
            excludedExtensions = "bak;tmp;" ;
            filterSize = false;
            maxAllowedSize = 100; //  MB
            hiddenFiles = false;
            systemFiles = false;

            // encryption
            defaultKeyFile = "";
            lastKeyFile = "";
            keyUseMediaName = false;
            keyMediaName = "";
            keyPromptIfMissing = true;
            useEncryption = true;
            // Default decryption order of four actions; because Load only swaps entries, a loaded
            // file can reorder these ids but cannot add or remove any.
            behaviourDecArray = new int[] {Behaviours.LoadDefaultKey, Behaviours.PromptForPassword, Behaviours.OpenFileDialog, Behaviours.ShowError};
            // Default encryption order of six actions, reordered on load in the same way.
            behaviourEncArray = new int[] {Behaviours.LoadDefaultKey, Behaviours.UseCurrentKey, Behaviours.Plaintext, Behaviours.PromptForPassword, Behaviours.OpenFileDialog, Behaviours.ShowError};
            codePage = 850;
            enableEncryption = true; // enable encryption

            // batch encrypt
            catalogName = "default.brc";

            // miscellaneous
            askBeforeOverwrite = false;
            leaveArchiveBit = false;
            restoredFileDate = RestoredFileDates.Original;
            saveDirAttr = false;
            askDirAttr = true;
            verify = true;
            useLogfile = true;
			// Runs on every SetDefaults call, so each Load re-creates the folder if it is missing,
			// even when the file then sets a different LogPath.
			logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TaskBAR");
            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);
        }
        
        /// <summary>
        /// Load settings from an XML file. The application
        /// default values are restored first and then over-ridden.
        /// </summary>
        public bool Load(string fileName) {
            // check for existence
            if (!File.Exists(fileName))
                throw new TaskBARException("File not found:\n\n" + fileName);
            
            // load xml file
            XmlDocument xmlDoc = new XmlDocument();
            // Any failure from XmlDocument.Load, such as bad XML or an unreadable file, is
            // reported as a TaskBARException with a general message, and the original exception is
            // dropped.
            try {
                xmlDoc.Load(fileName);
            }
            catch(Exception) {
                throw new TaskBARException("File is not a valid XML file.");
            }
            
            // check tag <TaskBAR> ... </TaskBAR>
            bool isAcceptable = false;
            // Only top-level nodes are checked, so the file must have an element named TaskBAR as
            // its root. This check runs before SetDefaults, so a rejected file leaves the current
            // settings unchanged.
            for(int i=0; i<xmlDoc.ChildNodes.Count; i++) {
                XmlNode node = xmlDoc.ChildNodes.Item(i);
                if (node.NodeType == XmlNodeType.Element && node.Name == "TaskBAR") {
                    isAcceptable = true;
                    break;
                }
            }

            if (!isAcceptable)
                throw new TaskBARException("File is not a valid TaskBAR configuration file.");

            // Defaults are restored only after the file has been accepted; any setting the file
            // omits takes its default value, not its value before the call, and all lists start
            // empty apart from the default source path.
            SetDefaults();
            modified = false;
            // Lets the first Path element remove the default Personal folder while later Path
            // elements add to the list; if no Path element appears, the default stays.
            bool sourceWasCleared = true;

            // file exists?
            if (!File.Exists(fileName))
                return false;

            // load and evaluate tags
            for (int i=0; i<xmlDoc.ChildNodes.Count; i++) {
                XmlNode node = xmlDoc.ChildNodes.Item(i);

                // TaskBAR node
                if (node.NodeType == XmlNodeType.Element && node.Name == "TaskBAR" && node.HasChildNodes) {
                    // Children are handled in document order and unknown element names are
                    // skipped; a repeated single setting keeps its last value, while repeated list
                    // entries are all appended.
                    for(int j=0; j<node.ChildNodes.Count; j++) {
                        XmlNode subNode = node.ChildNodes.Item(j);

                        // Node: <Catalog>
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "Catalog") {

                            // If neither the relative nor the absolute name points at an existing
                            // file, Load throws at this point, with defaults already restored and
                            // any earlier elements already applied.
                            string name = "";
                            string nameRelative = "";

                            // run through node
                            foreach(XmlNode item in subNode.ChildNodes) {
                                // Catalog names, like source paths, are lowercased when read.
                                if (item.Name == "Filename")
                                    name = item.InnerText.ToLower();
                                // Path.Combine returns its second argument unchanged when that
                                // argument is absolute, which covers the case where
                                // EvaluateRelativePath stored an absolute path.
                                if (item.Name == "FilenameRelative")
                                    nameRelative = Path.Combine(Path.GetDirectoryName(fileName), item.InnerText.ToLower());
                            }

                            // check file existence
                            if (File.Exists(nameRelative)) {
                                // FileInfo resolves the ".." parts to a full path, e.g. folder
                                // C:\cfg with relative text ..\data\default.brc gives
                                // C:\data\default.brc.
                                FileInfo info = new FileInfo(nameRelative);
                                catalogName = info.FullName;
                            }
                            else if (File.Exists(name))
                                catalogName = name;
                            else
                                throw new TaskBARException("Catalog file not found: \"" + name + "\"");
                        }


                        // Node: <Source>
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "Source") {

                            // run through node
                            foreach(XmlNode item in subNode.ChildNodes) {
                                // Source paths are lowercased; Exclude and File entries are added
                                // to lists that SetDefaults has already emptied.
                                if (item.Name == "Path") {
                                    if (sourceWasCleared) {
                                        pathList.Clear();
                                        sourceWasCleared = false;
                                    }
                                    pathList.Add(item.InnerText.ToLower());
                                }
                                if (item.Name == "Exclude")
                                    excludePathList.Add(item.InnerText.ToLower());
                                if (item.Name == "File")
                                    singleFileList.Add(item.InnerText.ToLower());
                            }
                        }


                        // Node: <Target>
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "Target") {

                            // run through node
                            foreach(XmlNode item in subNode.ChildNodes) {
                                // Target values are taken as written, without lowercasing.
                                if (item.Name == "AbsolutePath")
                                    target.absPath = item.InnerText;
                                if (item.Name == "MediaName")
                                    target.mediaName = item.InnerText;
                                if (item.Name == "TempPath")
                                    target.tempPath = item.InnerText;
                                // bool.Parse accepts only true or false, in any letter case; other
                                // text throws out of Load, leaving the settings read so far in
                                // place.
                                if (item.Name == "UseMediaName")
                                    target.useMediaName = bool.Parse(item.InnerText);
                            }
                        }



                        // Node: <Filter>
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "Filter") {

                            // run through node
                            foreach(XmlNode item in subNode.ChildNodes) {
                                if (item.Name == "ExcludedExtensions")
                                    excludedExtensions = item.InnerText;
                                if (item.Name == "FilterSize")
                                    filterSize = bool.Parse(item.InnerText);
                                if (item.Name == "MaxAllowedSize")
                                    maxAllowedSize = int.Parse(item.InnerText);
                                if (item.Name == "HiddenFiles")
                                    hiddenFiles = bool.Parse(item.InnerText);
                                if (item.Name == "SystemFiles")
                                    systemFiles = bool.Parse(item.InnerText);
                                // <ExcludedFiles>
                                if (item.Name == "ExcludedFiles") {
                                    // Only File children count; the names are added as written,
                                    // not lowercased.
                                    foreach(XmlNode exitem in item.ChildNodes) {
                                        if (exitem.Name=="File")
                                            excludedFiles.Add(exitem.InnerText);
                                    }
                                }
                            }
                        }


                        // Node: <Encryption>
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name=="Encryption") {

                            // run through node
                            foreach(XmlNode item in subNode.ChildNodes) {
                                if (item.Name == "Enabled")
                                    enableEncryption = bool.Parse(item.InnerText);
                                if (item.Name == "DefaultKeyFile")
                                    defaultKeyFile = item.InnerText;
                                if (item.Name == "UseMediaName")
                                    keyUseMediaName = bool.Parse(item.InnerText);
                                if (item.Name == "MediaName")
                                    keyMediaName = item.InnerText;
                                if (item.Name == "PromptIfMissing")
                                    keyPromptIfMissing = bool.Parse(item.InnerText);
                                if (item.Name == "LastKeyFile")
                                    lastKeyFile = item.InnerText;
                                if (item.Name == "UseEncryption")
                                    useEncryption = bool.Parse(item.InnerText);
                                
                                // Behaviours
                                if (item.Name == "DecryptionBehaviours") {
                                    // Ranks start at 0 and increase with each Action that has an
                                    // id attribute; an Action without an id does not use up a
                                    // rank.
                                    int priority = 0;
                                    foreach(XmlNode behItem in item.ChildNodes) {
                                        if (behItem.Name == "Action" && behItem.Attributes["id"] != null) {
                                            int id = int.Parse(behItem.Attributes["id"].Value);
                                            // Moves this id into slot priority; see
                                            // SetBehaviourArray for how the swaps combine.
                                            SetBehaviourArray(behaviourDecArray, id, priority);
                                            priority++;
                                        }
                                    }
                                }
                                if (item.Name == "EncryptionBehaviours") {
                                    int priority = 0;
                                    foreach(XmlNode behItem in item.ChildNodes) {
                                        if (behItem.Name == "Action" && behItem.Attributes["id"] != null) {
                                            int id = int.Parse(behItem.Attributes["id"].Value);
                                            SetBehaviourArray(behaviourEncArray, id, priority);
                                            priority++;
                                        }
                                    }
                                }
                                // END of Behaviours
                            }
                        }

                        // These single settings are matched directly under the root, where Save
                        // writes them.
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "CodePage")
                            codePage = int.Parse(subNode.InnerText);
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "AskBeforeOverwrite")
                            askBeforeOverwrite = bool.Parse(subNode.InnerText);
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "LeaveArchiveBit")
                            leaveArchiveBit = bool.Parse(subNode.InnerText);
                        // The cast accepts any integer, including values outside the three named
                        // RestoredFileDates members.
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "RestoredFileDate")
                            restoredFileDate = (RestoredFileDates)int.Parse(subNode.InnerText);
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "SaveDirectoryAttributes")
                            saveDirAttr = bool.Parse(subNode.InnerText);
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "AskBeforeOverwritingDirAttr")
                            askDirAttr = bool.Parse(subNode.InnerText);
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "VerifyAfterBackup")
                            verify = bool.Parse(subNode.InnerText);
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "UseLogfile")
                            useLogfile = bool.Parse(subNode.InnerText);
                        if (subNode.NodeType == XmlNodeType.Element && subNode.Name == "LogPath")
                            logPath = subNode.InnerText;
                    }
                }
            }

            // Set only after the whole file has been read, so a later Save() writes back to this
            // file.
            configFile = fileName;
            return true;
        }
        
        
        /// <summary>
        /// Moves the action id to the given priority index by swapping it
        /// with the entry found there.
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="id"></param>
        /// <param name="idx"></param>
        private void SetBehaviourArray(int[] arr, int id, int idx) {
            // Example with arr [A,B,C,D]: id C at idx 0 is found at 2 and swapped, giving
            // [C,B,A,D]; then id A at idx 1 is found at 2, giving [C,A,B,D]. An id that is not in
            // the array, or an idx outside it, leaves the array unchanged, yet Load still advances
            // the rank, so later ids land one slot further down.
            if (idx >= 0 && idx < arr.Length) {
                for (int i=0; i<arr.Length; i++) {
                    if (arr[i] == id) {
                        if (i != idx) {
                            int idxBefore = arr[idx];
                            arr[idx] = id;
                            arr[i] = idxBefore;
                        }
                        break;
                    }
                }
            }
        }
        
        
        /// <summary>
        /// Compares leading path components without regard to case to find a shared prefix, then
        /// climbs with ".." for each remaining base component. Example: base C:\cfg and file
        /// C:\data\default.brc share one part, giving ..\data\default.brc; a file in C:\cfg itself
        /// gives .\default.brc. If even the first part differs, for example another drive, the
        /// absolute path comes back unchanged.
        /// </summary>
        private string EvaluateRelativePath(string basePath, string absoluteFilePath) {
            string[] pathSplitBase = basePath.Trim(new char[] {Path.DirectorySeparatorChar}).Split(Path.DirectorySeparatorChar);
            string[] pathSplitFile = absoluteFilePath.Trim(new char[] {Path.DirectorySeparatorChar}).Split(Path.DirectorySeparatorChar);
            int iNestingLevel = 0;
            for (int i=0; i<Math.Min(pathSplitBase.Length, pathSplitFile.Length); i++) {
                if (!pathSplitBase[i].ToLower().Equals(pathSplitFile[i].ToLower()))
                    break;

                iNestingLevel++;
            }

            // check for containment of path in file name
            if (iNestingLevel == 0)
                return absoluteFilePath;

            // build partly relative path
            string sRel = string.Empty;
            for (int i=iNestingLevel; i<pathSplitBase.Length; i++) {
                if (i > iNestingLevel)
                    sRel += Path.DirectorySeparatorChar;
                sRel += "..";
            }
            if (sRel.Length == 0)
                sRel = ".";

            // add path remainder and return
            for (int i=iNestingLevel; i<pathSplitFile.Length; i++) {
                sRel += Path.DirectorySeparatorChar;
                sRel += pathSplitFile[i];
            }
            return sRel;
        }


        /// <summary>
        /// Saved as the integers 0 to 2 and cast back from those integers on load.
        /// </summary>
        public enum RestoredFileDates { Original = 0, Backup = 1, Restore = 2 }
    }
}
