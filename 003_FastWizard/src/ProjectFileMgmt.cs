/*
 * Keeps an XML document in memory under one root element and maps slash-joined paths onto it, so
 * settings can be written and read as node and child pairs and saved to or loaded from a file.
 * XMLPath builds the lookup paths. WriteFile creates any missing elements along the way, and the
 * ReadFile family returns a child's text, or the caller's default when the path is absent. The
 * typed readers sit on top of ReadFile, and the HidEvent readers rebuild events, lists and
 * dictionaries from numbered children counted by a Count or KeyCount element. Document, RootName
 * and the file name are shared by all members: loading replaces Document, and saving goes through
 * SaveToFile, which may ask the user for another path.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using FastBasic;
using System.Windows.Forms;

namespace FastWizard
{
    public class ProjectFileMgmt
    {
        #region constants
        public const string HKEY_SCRIPT = "ScriptSettings";
        public const string HKEY_CONFIG_FILE_LOCATION = "FileLocationSettings";
        public const string HKEY_GAME_ASSOCIATIONS = "GameConfigAssociations";
        public const string HKEY_CONFIG_FILES_LIST = "ConfigFilesList";

        /// <summary>
        /// Used as the XPath step separator, so every joined path is a relative XPath evaluated
        /// from the document node, whose first step is the root element's name.
        /// </summary>
        public const string SEPARATOR = "/";
        public const char SEPARATORCHAR = '/';
        #endregion
        #region fields

        /// <summary>
        /// Name of the document element and the default first path segment for overloads without a
        /// root argument; it is replaced only when a constructor gets a non-null, non-empty root.
        /// </summary>
        private string RootName = "";

        /// <summary>
        /// Target used by SaveToFile(null). LoadFile sets it even when loading fails, and
        /// SaveDocument replaces it with the path the user picks after a failed save.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// When set, the finalizer attempts a save with bRetry false, so no dialog is shown from
        /// the finalizer thread.
        /// </summary>
        private bool bSaveOnDestroy = false;
        /// <summary>
        /// Written only on SaveDocument's failure path: true when the user aborts the save dialog
        /// or closes the message box without answering, false when the user answers No.
        /// </summary>
        private bool bCanceled = false;
        /// <summary>
        /// Message of the last LoadFile exception, reset to null at the start of each LoadFile
        /// call.
        /// </summary>
        private string _ErrorMessage;

        /// <summary>
        /// Never left null by the constructors; it is replaced whole by ClearPreviousEntries,
        /// LoadFile and a failed load.
        /// </summary>
        private XmlDocument Document;

        #endregion

        #region statics
        /// <summary>
        /// Joins the parts with "/" and trims trailing separators, e.g. ("Root", "A/B", "Key")
        /// gives "Root/A/B/Key". An empty middle part yields a double slash, as ("A", "", "B")
        /// gives "A//B".
        /// </summary>
        public static string XMLPath(params string[] elements)
        {
            string s = "";
            foreach (string e in elements)
            {
                s += e + SEPARATOR;
            }
            return s.TrimEnd(SEPARATORCHAR);
        }

        #endregion

        #region properties


        /// <summary>
        /// If _fileName is null, SaveToFile writes nothing, so the finalizer save only happens for
        /// an instance that has a file name.
        /// </summary>
        ~ProjectFileMgmt()
        {
            // save to file if necessary
            if (bSaveOnDestroy)
            {
                SaveToFile(null, false);
            }
        }
        public bool SaveOnDestroy
        {
            get { return bSaveOnDestroy; }
            set { bSaveOnDestroy = value; }
        }
        /// <summary>
        /// Only meaningful after a save that failed with bRetry true.
        /// </summary>
        public bool Canceled
        {
            get { return bCanceled; }
        }
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            protected set { _ErrorMessage = value; }
        }
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
        #endregion
        #region methods

        /// <summary>
        /// Drops all content but keeps the declaration and an empty root; the file on disk is
        /// unchanged until the next save.
        /// </summary>
        public void ClearPreviousEntries()
        {
            Document = CreateEmptyDocument();
        }
        /// <summary>
        /// Saves to the current file name without any prompts; returns false when there is no file
        /// name or the write fails.
        /// </summary>
        public bool FlushToDisk()
        {
            return SaveToFile(null, false);
        }
        /// <summary>
        /// First tries to clear a read-only attribute on the target, ignoring failures, then writes
        /// Document. If the write fails with bRetry false, it returns false at once; otherwise it
        /// asks the user, and on Yes it recurses with a path chosen in a save dialog. The question
        /// repeats for as long as saves keep failing and the user keeps answering Yes.
        /// </summary>
        private bool SaveDocument(string fileName, bool bRetry)
        {
            // file system save
            if (File.Exists(fileName))
            {
                FileAttributes attributes = File.GetAttributes(fileName);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    try
                    {
                        // Setting Normal removes every other attribute of the file too, not just
                        // ReadOnly.
                        File.SetAttributes(fileName, FileAttributes.Normal);
                    }
                    catch (Exception)
                    { }
                }
            }             
            try
            {
                // Writes to _fileName, not the parameter. Every caller either passes _fileName or
                // assigns it first, so the two match.
                Document.Save(_fileName);
            }
            catch(Exception)  
            {
                // Callers without retry (the finalizer and FlushToDisk) get false with no UI, and
                // Canceled is left as it was.
                if (!bRetry) return false;

                FastMessageBoxResult res = FastMessageBox.Show(TargetLauncher.AppWindow, FastBasic.Properties.Resources.ids_fw_pfm_Error1_1Message_Text + " " + _fileName + " " + FastBasic.Properties.Resources.ids_fw_pfm_Error1_2Message_Text, FastBasic.Properties.Resources.ids_se_ErrorTitle3_Text.ToUpper(), FastMessageBoxButton.YesNo, FastMessageBoxImage.Error);
                if (res == FastMessageBoxResult.Yes)
                {
                    Microsoft.Win32.SaveFileDialog filedialogSave = new Microsoft.Win32.SaveFileDialog();
                    filedialogSave.DefaultExt = ".fcf";
                    filedialogSave.Filter = "TARGET Configuration files(*.fcf*)|*.fcf";
                    
                    if (filedialogSave.ShowDialog()==true)
                    {
                        // The field is updated before the recursive call because SaveDocument
                        // writes to _fileName.
                        _fileName = filedialogSave.FileName;
                        if (!SaveDocument(_fileName,bRetry)) return false;
                        // The remembered configuration folder changes only after the save to the
                        // new path has succeeded.
                        Parameters.Settings.ConfigFileLocation = System.IO.Path.GetDirectoryName(filedialogSave.FileName); 
                        return true;
                    }
                    else
                    {
                        bCanceled = true;
                        return false;
                    }
                }
                else if (res == FastMessageBoxResult.No)
                {
                    bCanceled = false;
                    return false;
                }

                // Any result other than Yes or No, such as closing the box, counts as a cancel.
                bCanceled = true;
                return false;
            }
              
                return true;
        }

        /// <summary>
        /// Builds a 1.0 utf-8 declaration followed by an empty element named RootName.
        /// </summary>
        private XmlDocument CreateEmptyDocument()
        {
            XmlDocument doc = new XmlDocument();
            
            XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);

            XmlElement root = doc.CreateElement(RootName);

            // Create the root element
            doc.InsertBefore(dec, doc.DocumentElement);
            doc.AppendChild(root);

            return doc;
        }
        public ProjectFileMgmt()
        {
            Document = CreateEmptyDocument();
        }
        
        public ProjectFileMgmt(string root)
        {
            if (root != null && root != "")
                RootName = root;
            Document = CreateEmptyDocument();
        }
        /// <summary>
        /// Resolves the path with MakeFullPath and loads it. If loading fails because the file is
        /// missing or unreadable, Document has been reset to the empty root, and that empty
        /// document is saved to the path (with prompts) and loaded again. An existing file that
        /// does not parse is therefore overwritten with the empty document.
        /// </summary>
        public ProjectFileMgmt(string root, string file, bool bSaveOnDestroy)
        {
            if( root != null && root != "" )
                RootName = root;

            Document = CreateEmptyDocument();  
            string fullFileName  = Parameters.MakeFullPath(file);  
            bool b = LoadFile(fullFileName);
            if (!b)
            {
                SaveToFile(fullFileName, true);
                b = LoadFile(fullFileName);
            }
            // Assigned last, so the finalizer save only applies once construction has completed.
            this.bSaveOnDestroy = bSaveOnDestroy;
        }

        /// <summary>
        /// Same attribute change as at the start of SaveDocument, but exceptions from SetAttributes
        /// propagate to the caller.
        /// </summary>
        private void ClearReadOnly(string fileName)
        {
            if (File.Exists(fileName))
            {
                FileAttributes attributes = File.GetAttributes(fileName);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                }
            }
        }

        /// <summary>
        /// A null file reuses _fileName and returns false without writing when there is none. A
        /// non-null file becomes the new _fileName even if the write then fails. The default bRetry
        /// of true allows dialogs.
        /// </summary>
        public bool SaveToFile(string file, bool bRetry = true)
        {
            bool b = false;
            if (file == null)
            {
                if (_fileName != null)
                {
                    b = SaveDocument(_fileName, bRetry);
                }
            }
            else
            {
                _fileName = file;
                b = SaveDocument(file, bRetry);
            }
            return b;
        }

        /// <summary>
        /// Parses into a fresh document and swaps it in only on success. A failure records the
        /// message and resets Document to the empty root. A null file sets FileName to null, keeps
        /// the current Document and returns true.
        /// </summary>
        public bool LoadFile(string file)
        {
            _ErrorMessage = null;

            // Set before parsing so that later saves target this path even if the load fails.
            FileName = file;
            XmlDocument doc = CreateEmptyDocument();
            if( file != null )
            {
                try
                {
                    // With no resolver, Load fetches no external DTDs or entities.
                    doc.XmlResolver = null;
                    // The loaded root's name is not compared with RootName; if they differ,
                    // lookups starting with RootName find nothing and the readers return their
                    // defaults.
                    doc.Load(file);
                    Document = doc;
                }
                catch( Exception e )
                {
                    _ErrorMessage = e.Message;
                    _fileName = file;
                    Document = CreateEmptyDocument();
                    return false;
                }
            }
          
            return true;
        }

        /// <summary>
        /// nodePath is used as given, without the root prefix the other methods add, so callers
        /// pass a path starting at the root element. The first child matching nodeName becomes the
        /// parent's first child; the method returns false when either node is missing.
        /// </summary>
        public bool MoveNodeToFront(string nodeName, string nodePath = null)
        {
            if (string.IsNullOrEmpty(nodePath))
            {
                nodePath = RootName;
            }

            string sPath = XMLPath(nodePath);
            XmlNode node = null;

            node = Document.SelectSingleNode(sPath);
            // check for empty
            if (node == null)
            {
                return false;
            }

            XmlNode nodeToFind = node.SelectSingleNode(nodeName);

            if (nodeToFind == null)
            {
                return false;
            }

            node.RemoveChild(nodeToFind);
            node.PrependChild(nodeToFind);

            return true;
        }

        public bool ClearNode( string node )
        {
            return ClearNode(node, RootName);
        }

        /// <summary>
        /// The selected path is root/nodePath. RemoveAll deletes the element's children and
        /// attributes but keeps the element itself; the method returns false when the path is
        /// absent.
        /// </summary>
        public bool ClearNode(string nodePath, string root)
        {
            string sPath = XMLPath(root, nodePath);
            XmlNode node = Document.SelectSingleNode(sPath);
            if (node == null)
            {
                return false;
            }
            node.RemoveAll();
            return true;
        }

        public bool WriteFile ( string node, string childNodes, object value )
        {
            return WriteFile(node, childNodes, value, RootName);
        }

        /// <summary>
        /// When root/node is absent, it starts from the first element named root anywhere in the
        /// document and walks node's segments, reusing existing ones and creating the rest. It then
        /// finds or creates the childNodes element and stores the value as its text. Example: with
        /// only Root/A present, WriteFile("A/B", "Key", 5) creates B under A, then Key holding "5".
        /// </summary>
        public bool WriteFile ( string node, string childNodes, object value, string root )
        {
            string sPath = XMLPath(root,node);
            XmlNode xn = null;
            
            xn = Document.SelectSingleNode(sPath);
            
            if( xn == null )
            {
                
                XmlNodeList xnl = Document.GetElementsByTagName(root);
                XmlNode inserted = xnl[0];

                string[] arr = node.Split(SEPARATORCHAR);
                bool bFailed = false;
                foreach( string nodename in arr )
                {
                    XmlNode found = null;
                    // Once a segment has been created it has no children, so lookups for the
                    // remaining segments are skipped and each is created directly.
                    if( !bFailed )                    
                        found = inserted.SelectSingleNode(nodename);

                    if( found == null )
                    {
                        XmlNode newNode = Document.CreateNode( XmlNodeType.Element, nodename, "" );
                        inserted.AppendChild(newNode);
                        inserted = newNode;
                        bFailed = true;
                    }
                    else
                    {
                        inserted = found;
                    }
                }
                xn = inserted;
            }

            {
                XmlNode xn2 = xn.SelectSingleNode(childNodes);
                if (xn2 == null)
                {
                    xn2 = Document.CreateNode(XmlNodeType.Element, childNodes, "");
                    xn.AppendChild(xn2);
                }

                if (xn2 != null)
                {
                    // Assigning InnerText replaces any existing children of the value element with
                    // a single text node; a null value is stored as an empty string.
                    xn2.InnerText = Convert.ToString(value);
                }
                return xn2 != null;
            }
        }

        public int GetChildrenNumber(string nodeToRead)
        {
            return GetChildrenNumber(nodeToRead, RootName);
        }
        /// <summary>
        /// Counts every child node, including text and comment nodes, and returns 0 when the path
        /// is absent.
        /// </summary>
        public int GetChildrenNumber(string nodeToRead, string root)
        {
            string sPath = XMLPath(root, nodeToRead);
            XmlNode node = Document.SelectSingleNode(sPath);
            if (node == null)
            {
                return 0;
            }
            return node.ChildNodes.Count;
        }

        public object ReadFile( string nodeToRead, string childName, object defaultVal )
        {
            return ReadFile(nodeToRead, childName, defaultVal, RootName);
        }
        /// <summary>
        /// Returns the child's text as a string when it exists, even when that text is empty, and
        /// otherwise returns defaultVal unchanged, so the result type depends on the default.
        /// </summary>
        public object ReadFile(string nodeToRead, string childName, object defaultVal, string root)
        {
            string sPath = XMLPath(root, nodeToRead, childName);
            XmlNode node = Document.SelectSingleNode(sPath);
            if (node == null)
            {
                return defaultVal;
            }
            return node.InnerText;

        }

        /// <summary>
        /// The default is converted outside the try, so a default that is not an integer throws to
        /// the caller. Stored text that does not parse, such as "abc" or "", yields the converted
        /// default.
        /// </summary>
        public int ReadFileInt(string nodeToRead, string childName, object defaultVal, string root)
        {
            int iRes = System.Convert.ToInt32(defaultVal);
            try
            {
                iRes = System.Convert.ToInt32(ReadFile(nodeToRead, childName, defaultVal, root));
            }
            catch (Exception)
            {
            }
            return iRes;
        }

      public int ReadFileInt(string nodeToRead, string childName, object defaultVal)
      {
        return ReadFileInt(nodeToRead, childName, defaultVal, RootName);
      }

        /// <summary>
        /// Splits the stored text, or the default when the path is absent, on commas. Entries that
        /// fail to parse, and entries equal to -1, are left out, e.g. "3,x,-1,7" gives [3, 7]. An
        /// empty string gives an empty list.
        /// </summary>
        public List<int> ReadFileIntList(string nodeToRead, string childName, object defaultVal, string root)
        {
            List<int> iIntList = new List<int>();
            string sList = "";
            try
            {
                sList = ReadFileString(nodeToRead, childName, defaultVal, root);
            }
            catch (Exception)
            {
            }
            if (sList != "")
            {
                string[] arrStr = sList.Split(',');
                for (int i = 0; i < arrStr.Length; i++)
                {
                    int iValue = -1;
                    try
                    {
                        iValue = System.Convert.ToInt32(arrStr[i]);
                    }
                    catch (Exception)
                    {
                    }
                    if (iValue != -1)
                    {
                        iIntList.Add(iValue);
                    }
                }
            }

            return iIntList;
        }
        public List<int> ReadFileIntList(string nodeToRead, string childName, object defaultVal)
        {
            return ReadFileIntList(nodeToRead, childName, defaultVal, RootName);
        }

        /// <summary>
        /// When the path is absent and the default is null, Convert.ToString returns an empty
        /// string.
        /// </summary>
        public string ReadFileString(string nodeToRead, string childName, object defaultVal, string root)
        {
            string iRes = System.Convert.ToString(defaultVal);
            try
            {
                iRes = System.Convert.ToString(ReadFile(nodeToRead, childName, defaultVal, root));
            }
            catch(Exception)
            { }
            return iRes;
        }

        public string ReadFileString(string nodeToRead, string childName, object defaultVal)
        {
          return ReadFileString(nodeToRead, childName, defaultVal, RootName);
        }

        /// <summary>
        /// Reads the fields from fixed child names under nodeToRead/childName, relative to
        /// RootName. Missing integer fields become 0, except DeviceNumber, which becomes -1;
        /// Content is null when missing.
        /// </summary>
        public HidEvent ReadFileHidEvent(string nodeToRead, string childName)
        {
            HidEvent fileHidEvent = new HidEvent();

            string childPath = XMLPath(nodeToRead, childName);

            fileHidEvent.typeHid = (HidEvent.enHidType)ReadFileInt(childPath, "Type", 0);
            fileHidEvent.typeControl = (HidEvent.enControlType)ReadFileInt(childPath, "Action", 0);
            fileHidEvent.typeIndex = (uint)ReadFileInt(childPath, "Button", 0);
            fileHidEvent.typeEvent = (HidEvent.enEventType)ReadFileInt(childPath, "Specific", 0);
            fileHidEvent.typeContent = ReadFile(childPath, "Content", null);
            fileHidEvent.deviceNumber = ReadFileInt(childPath, "DeviceNumber", -1);
            return fileHidEvent;
 
        }


        /// <summary>
        /// Reads Count, then HidEvent0 through HidEvent(Count-1); e.g. Count 2 reads HidEvent0 and
        /// HidEvent1. A missing Count gives an empty list, and a missing entry still adds an event
        /// filled with defaults.
        /// </summary>
        public HidEventList ReadFileHidEventList(string nodeToRead,  string childName)
        {
            HidEventList fileHidEventList = new HidEventList();
            string childPath = XMLPath(nodeToRead, childName);

            uint hidCount = 0;

            hidCount = (uint)ReadFileInt(childPath, "Count", 0);

            for ( uint i = 0; i < hidCount; i++ )
            {
                HidEvent hidEvent = ReadFileHidEvent(childPath, "HidEvent" + i);

                fileHidEventList.Add(hidEvent);

            }
            return fileHidEventList;
        }

        /// <summary>
        /// childName is optional. The method reads KeyCount, then DictionaryKey0, DictionaryKey1
        /// and so on, each holding a HidEvent key and a HidEventList value. Dictionary.Add throws
        /// when two keys compare equal.
        /// </summary>
        public Dictionary<HidEvent, HidEventList> ReadFileDictionaryEventList(string nodeToRead, string childName)
        {
            Dictionary<HidEvent, HidEventList> dicReturn = new Dictionary<HidEvent, HidEventList>();

            string addNode = nodeToRead;
            if (childName != null && childName != "")
            {
                addNode = XMLPath(addNode, childName);
            }
            uint dicCount = 0;

            dicCount = (uint)ReadFileInt(addNode, "KeyCount", 0);

            for (uint i = 0; i < dicCount; i++)
            {
                string parentNode = XMLPath(addNode, "DictionaryKey" + i);
                HidEvent dicHidEvent = ReadFileHidEvent(parentNode, "HidEvent");
                HidEventList dicHidEventList = ReadFileHidEventList(parentNode, "HidEventList");
                dicReturn.Add(dicHidEvent, dicHidEventList);

            }
            return dicReturn;
        }

        #endregion

        public string[] GetChildrenNames(string node)
        {
            return GetChildrenNames(node, RootName);
        }
        /// <summary>
        /// Returns the names of all child nodes, where a text node appears as "#text", and an empty
        /// array when the path is absent.
        /// </summary>
        public string[] GetChildrenNames(string nodeName, string root)
        {
            string sPath = XMLPath( root, nodeName );
            XmlNode node = Document.SelectSingleNode( sPath );
            if (node == null)
            {
                return new string[0];
            }
            XmlNodeList children = node.ChildNodes;
            string[] ret = new string[children.Count];
            for ( int i = 0; i < children.Count; i++ )
            {
                ret[i] = children[i].Name;
            }
            return ret;
        }



    }
}
