/*
 * Keeps an in-memory XML settings document with one root element, and reads and writes values
 * addressed by backslash-separated element paths below it. Setting FileName first saves the
 * document to the previous file, then loads the new one; the constructor that takes a path creates
 * the file from an empty document when it cannot be loaded. WriteFile creates missing path
 * elements and stores values as text, with booleans written as 1 or 0. The typed ReadFile variants
 * convert that text back, falling back to the supplied default when the element is absent or does
 * not convert. Changes reach disk only through SaveToFile, which FlushToDisk, the constructor and
 * the finalizer call, or through a FileName change.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using FastBasic;

namespace ScriptEditor
{
    public class FileMgmt
    {
        /// <summary>
        /// Public section names for callers to use as the first element of a path.
        /// </summary>
        public const string HKEY_RECENT_FILES = "RecentFiles";
        public const string HKEY_SIZES = "Sizes";
        public const string HKEY_OPTIONS = "Options";
        /// <summary>
        /// Name of the top element every empty document is created with; the overloads without a
        /// root argument search for it.
        /// </summary>
        private const string RootName = "FastEditorData";

        private string _fileName;

        private bool bSaveOnDestroy = false;
        /// <summary>
        /// Runs on the finalizer thread and saves to the current file only when SaveOnDestroy is
        /// set. Any exception is swallowed, because an exception escaping a finalizer would end the
        /// process.
        /// </summary>
        ~FileMgmt()
        {
            if (bSaveOnDestroy)
            {
                try
                {
                    SaveToFile(null);
                }
                catch
                {
                }
            }
        }

        public bool SaveOnDestroy
        {
            get
            {
                return bSaveOnDestroy;
            }
            set
            {
                bSaveOnDestroy = value;
            }
        }


        /// <summary>
        /// Every caller passes the current _fileName, so the read-only check and the save act on
        /// the same path. A read-only file is reset to normal attributes first; if that fails, the
        /// failure is ignored and the save itself fails and reports.
        /// </summary>
        private bool SaveDocument(string fileName)
        {
            if (File.Exists(fileName))
            {
                if ((File.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    try
                    {
                        File.SetAttributes(fileName, FileAttributes.Normal);
                    }
                    catch
                    {
                    }
                }
            }
            try
            {
                Document.Save(_fileName);
            }
            catch(Exception ex)
            {
                // Save errors are shown to the user with the file name and exception text, and
                // reported as false rather than thrown.
                FastMessageBox.Show(Application.Current.MainWindow, FastBasic.Properties.Resources.ids_se_fileMgmt_Error1Message_Text + _fileName + "\r\n" + FastBasic.Properties.Resources.ids_se_fileMgmt_Error2Message_Text + ex.ToString(), FastBasic.Properties.Resources.ids_se_fileMgmt_ErrorTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                return false;
            }

            return true;
        }

        public bool FlushToDisk()
        {
            return SaveToFile(null);
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                if (_fileName != null)
                {
                    // The previous file's document is written back before it is replaced, so
                    // values set for it are saved before switching.
                    SaveDocument(_fileName);
                    Document = null;
                }

                XmlDocument doc = CreateEmptyDocument();
                if (value != null)
                {
                    try
                    {
                        doc.Load(value);
                    }
                    catch (Exception)
                    {
                        // On a load failure the object still moves to the new name with an empty
                        // document, so a later save creates or overwrites that file. The exception
                        // is rethrown for LoadFile to turn into false.
                        _fileName = value;
                        Document = CreateEmptyDocument();
                        throw;   // за да се хване във викащия метод
                    }
                }
                // A null value leaves no current file and an empty document, after which
                // SaveToFile(null) writes nothing.
                _fileName = value;

                Document = doc;
            }
        }

        /// <summary>
        /// InsertBefore with a null reference node appends, so the declaration comes first and the
        /// root after it, giving &lt;?xml version="1.0" encoding="utf-8"?&gt;&lt;FastEditorData
        /// /&gt;.
        /// </summary>
        private static XmlDocument CreateEmptyDocument()
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement newroot = doc.CreateElement(RootName);
            doc.InsertBefore(xmlDeclaration, doc.DocumentElement);
            doc.AppendChild(newroot);

            return doc;
        }


        /// <summary>
        /// Starts as an empty document so reads and writes work before any file is loaded; every
        /// path lookup expects its root element to exist.
        /// </summary>
        XmlDocument Document = CreateEmptyDocument();

        public FileMgmt()
        {

        }

        /// <summary>
        /// If the file cannot be loaded, an empty document is saved under that name and loaded
        /// again, so a missing or unreadable file is replaced by an empty settings file.
        /// </summary>
        public FileMgmt(string file, bool bSaveOnDestroy)
        {
            bool retVal = LoadFile(file);
            if (retVal == false)
            {
                SaveToFile(file);
                retVal = LoadFile(file);
            }
            this.bSaveOnDestroy = bSaveOnDestroy;
        }

        /// <summary>
        /// A null file saves to the current file, or returns false when there is none. A non-null
        /// file becomes the current file before saving.
        /// </summary>
        public bool SaveToFile(string file)
        {
            bool bSaved = false;
            if (file == null)
            {
                if (_fileName != null)
                {
                    bSaved = SaveDocument(_fileName);
                }
            }
            else
            {
                _fileName = file;
                bSaved = SaveDocument(file);
            }

            return bSaved;
        }

        /// <summary>
        /// Goes through the FileName setter, so loading also saves the previously open file first.
        /// </summary>
        public bool LoadFile(string file)
        {
            try
            {
                FileName = file;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: WriteFile("Sizes\\Main", "Width", 800) on an empty document creates
        /// &lt;Sizes&gt;&lt;Main&gt;&lt;Width&gt;800&lt;/Width&gt;&lt;/Main&gt;&lt;/Sizes&gt; under
        /// the root. Writing again finds the same elements and only replaces the text. Each path
        /// segment uses the first child with that name and creates it when missing.
        /// </summary>
        public bool WriteFile(string node, string childNodes, object value)
        {
            XmlNodeList nodelist = Document.GetElementsByTagName(RootName);
            XmlNode parent = nodelist[0];

            nodelist = parent.ChildNodes;

            if (value is bool || value is Boolean)
            {
                // Booleans are stored as 1 or 0, so ReadFileBool can parse them with
                // Convert.ToInt32.
                value = (bool)value ? 1 : 0;
            }

            string[] nodes = node.Split(new char[]{'\\'});

            foreach (string strName in nodes)
            {
                bool bFound = false;
                for (int i = 0; i < nodelist.Count; i++)
                {
                    if (nodelist[i].Name.CompareTo(strName) == 0)
                    {
                        parent = nodelist[i];
                        nodelist = nodelist[i].ChildNodes;
                        bFound = true;
                        break;
                    }
                }
                if (bFound == false)
                {
                    XmlNode newNode = Document.CreateNode(XmlNodeType.Element, strName, "");
                    parent.AppendChild(newNode);
                    parent = newNode;
                    nodelist = newNode.ChildNodes;
                }
            }
            XmlNode newChild = null;
            bool bChildFound = false;
            for (int i = 0; i < nodelist.Count; i++)
            {
                if (nodelist[i].Name.CompareTo(childNodes) == 0)
                {
                    newChild = nodelist[i];
                    bChildFound = true;
                    break;
                }
            }
            // With a null or empty child name and no match, nothing is written, though the path
            // elements are still created and true is returned.
            if (bChildFound == false && childNodes != null && childNodes != "")
            {
                XmlNode childNode = Document.CreateNode(XmlNodeType.Element, childNodes, "");
                parent.AppendChild(childNode);
                newChild = childNode;
            }
            if (newChild != null)
            {
                newChild.InnerText = Convert.ToString(value);
            }

            return true;
        }

        /// <summary>
        /// Counts the children of the deepest segment matched under the first element named root. A
        /// segment with no match is passed over and the walk continues; the result is 0 when no
        /// segment matches.
        /// </summary>
        public int GetChildrenNumber(string nodeToRead, string root)
        {
            XmlNodeList nodelist = Document.GetElementsByTagName(root);
            XmlNode parent = nodelist[0];
            nodelist = parent.ChildNodes;
            int ret = 0;

            string[] nodes = nodeToRead.Split(new char[] { '\\' });

            int i;
            foreach (string strName in nodes)
            {
                for (i = 0; i < nodelist.Count; i++)
                {
                    if (nodelist[i].Name.CompareTo(strName) == 0)
                    {
                        parent = nodelist[i];
                        nodelist = nodelist[i].ChildNodes;
                        ret = nodelist.Count;
                        break;
                    }
                }
            }
            return ret;
        }

        public object ReadFile(string nodeToRead, string childName, object defaultVal)
        {
            return ReadFile(nodeToRead, childName, defaultVal, RootName);
        }
        /// <summary>
        /// Walks the path from the first element named root, stepping into each segment's first
        /// match and staying in place when a segment is not found. Returns the first matching
        /// child's InnerText as a string, or defaultVal unchanged when there is none, so the result
        /// type depends on whether the value exists.
        /// </summary>
        public object ReadFile(string nodeToRead, string childName, object defaultVal, string root)
        {
            XmlNodeList nodelist = Document.GetElementsByTagName(root);
            XmlNode parent = nodelist[0];
            nodelist = parent.ChildNodes;

            string[] nodes = nodeToRead.Split(new char[]{'\\'});

            int i;
            foreach (string strName in nodes)
            {
                for (i = 0; i < nodelist.Count; i++)
                {
                    if (nodelist[i].Name.CompareTo(strName) == 0)
                    {
                        parent = nodelist[i];
                        nodelist = nodelist[i].ChildNodes;
                        break;
                    }
                }
            }

            for (i = 0; i < nodelist.Count; i++)
            {
                if (nodelist[i].Name.CompareTo(childName) == 0)
                {
                    return nodelist[i].InnerText;
                }
            }

            return defaultVal;
        }

        public int ReadFileInt(string nodeToRead, string childName, object defaultVal, string root)
        {
            // The default is converted first, so it is returned whenever the stored text is not a
            // valid Int32, for example an empty element.
            int ret = Convert.ToInt32(defaultVal);
            try
            {
                ret = Convert.ToInt32(ReadFile(nodeToRead, childName, defaultVal, root));
            }
            catch (Exception)
            {
            }
            return ret;
        }
        public int ReadFileInt(string nodeToRead, string childName, object defaultVal)
        {
            return ReadFileInt(nodeToRead, childName, defaultVal, RootName);
        }

        public double ReadFileDouble(string nodeToRead, string childName, object defaultVal, string root)
        {
            double ret = Convert.ToDouble(defaultVal);
            try
            {
                ret = Convert.ToDouble(ReadFile(nodeToRead, childName, defaultVal, root));
            }
            catch (Exception)
            {
            }
            return ret;
        }
        public double ReadFileDouble(string nodeToRead, string childName, object defaultVal)
        {
            return ReadFileDouble(nodeToRead, childName, defaultVal, RootName);
        }

        public bool ReadFileBool(string nodeToRead, string childName, object defaultVal, string root)
        {
            bool ret = Convert.ToBoolean(defaultVal);
            try
            {
                // Reads the 1 or 0 stored by WriteFile; any nonzero integer counts as true. Text
                // that is not an integer, such as "True", falls back to the default.
                ret = Convert.ToInt32(ReadFile(nodeToRead, childName, defaultVal, root)) != 0;
            }
            catch (Exception)
            {
            }
            return ret;
        }

        public bool ReadFileBool(string nodeToRead, string childName, object defaultVal)
        {
            return ReadFileBool(nodeToRead, childName, defaultVal, RootName);
        }


        public string ReadFileString(string nodeToRead, string childName, object defaultVal, string root)
        {
            // Returns the stored text, or the default converted to a string when the element is
            // absent.
            string ret = Convert.ToString(defaultVal);
            try
            {
                ret = Convert.ToString(ReadFile(nodeToRead, childName, defaultVal, root));
            }
            catch (Exception)
            {
            }
            return ret;
        }

        public string ReadFileString(string nodeToRead, string childName, object defaultVal)
        {
            return ReadFileString(nodeToRead, childName, defaultVal, RootName);
        }

        /// <summary>
        /// Returns an empty array as soon as any segment is missing; otherwise returns the name of
        /// every child node of the final element, including repeated names.
        /// </summary>
        public string[] GetChildrenNames(string node)
        {
            XmlNodeList nodelist = Document.GetElementsByTagName(RootName);
            XmlNode parent = nodelist[0];

            nodelist = parent.ChildNodes;

            string[] nodes = node.Split(new char[]{'\\'});

            foreach (string strName in nodes)
            {
                bool bFound = false;
                for (int i = 0; i < nodelist.Count; i++)
                {
                    if (nodelist[i].Name.CompareTo(strName) == 0)
                    {
                        parent = nodelist[i];
                        nodelist = nodelist[i].ChildNodes;
                        bFound = true;
                        break;
                    }
                }
                if (bFound == false)
                {
                    return new string[]{};
                }
            }

            string[] retVal = new string[nodelist.Count];
            for (int i = 0; i < nodelist.Count; i++)
            {
                retVal[i] = nodelist[i].Name;
            }
            return retVal;

        }

        /// <summary>
        /// Returns false when any segment is missing. Otherwise XmlNode.RemoveAll clears both the
        /// child nodes and the attributes of the final element, leaving the element itself in
        /// place.
        /// </summary>
        public bool EraseChildNodes(string node)
        {
            XmlNodeList nodelist = Document.GetElementsByTagName(RootName);
            XmlNode parent = nodelist[0];

            nodelist = parent.ChildNodes;

            string[] nodes = node.Split(new char[]{'\\'});

            foreach (string strName in nodes)
            {
                bool bFound = false;
                for (int i = 0; i < nodelist.Count; i++)
                {
                    if (nodelist[i].Name.CompareTo(strName) == 0)
                    {
                        parent = nodelist[i];
                        nodelist = nodelist[i].ChildNodes;
                        bFound = true;
                        break;
                    }
                }
                if (bFound == false)
                {
                    return false;
                }
            }

            parent.RemoveAll();

            return false;
        }
    }
}
