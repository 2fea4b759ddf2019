using System;
using System.IO;
using System.Windows;
using System.Xml;

namespace ScriptEditor
{
	/// <summary>
	/// Settings document kept in memory as XML under the FastEditorData root element; every read
	/// and write walks backslash-separated key paths from that root.
	/// </summary>
	public class FileMgmt
	{
		public FileMgmt()
		{
		}

		public FileMgmt(string file, bool bSaveOnDestroy)
		{
			// A load fails when the file is missing or unreadable; FileName has then already left
			// an empty document with the name set, so SaveToFile writes that empty document to
			// create the file before the retry.
			bool bLoaded = LoadFile(file);

			// create file if needed
			if ( !bLoaded )
			{
				SaveToFile(file);
				bLoaded = LoadFile(file);
			}

			this.bSaveOnDestroy = bSaveOnDestroy;
		}

		/// <summary> Save the settings to a file named \p file. If file is null the string contained at _fileName will be used as a default.
		/// If file is valid the string contained at _fileName will be overwritten by file. </summary>
		public void SaveToFile(string file)
		{
			// With a null file and no stored name, nothing is saved and nothing reports it.
			if ( file == null )
			{
				if ( _fileName != null )
				{
					SaveDocument(_fileName);
					return;
				}
			}
			else
			{
				SaveDocument(file);
				_fileName = file;
			}
		}

		/// <summary>
		/// Runs on the finalizer thread at an unpredictable time, and may not run at exit, so
		/// saving here happens at most once, late.
		/// </summary>
		~FileMgmt()
		{
			if ( bSaveOnDestroy )
				SaveToFile(null);
		}

		/// <summary> Tries to read a new file. On success returns true and exchanges all the old data for the new one </summary>
		public bool LoadFile(string file)
		{
			try
			{
				// The FileName setter does the loading and rethrows parse or IO errors; any
				// exception here means the load failed.
				FileName = file;
			}
			catch ( Exception )
			{
				return false;
			}

			return true;
		}

		// non application exit writes
		/// <summary>Writes the nodeName ( key path e.g. root\\first\\second\\third ) and childNode name ( the last part ) in the \p value ( e.g. root\first\second\third ) </summary>
		public bool WriteFile(string node, string childNodes, object value)
		{
			// Missing path elements and the final child are created, so a write never fails on an
			// absent key and always returns true.
			XmlNodeList nodeList;
			XmlNodeList childNodeList;
			XmlNode tmpNode = null;
			bool bFound = false;

			nodeList = Document.GetElementsByTagName(RootName);

			if ( value is bool )
			{
				// Booleans are stored as 1 or 0 so that ReadFileBool can parse them with ToInt32;
				// true becomes "1".
				value = (bool) value ? 1 : 0;
			}

			tmpNode = nodeList[0];
			childNodeList = tmpNode.ChildNodes;

			// keep the tags
			string[] tags = node.Split('\\');

			// go down the tag list to find the necessary node
			foreach ( string tagName in tags )
			{
				bFound = false;
				for ( int it = 0; it < childNodeList.Count; it++ )
				{
					if ( childNodeList[it].Name.CompareTo(tagName) == 0 )
					{
						//we have found a good node
						tmpNode = childNodeList[it];
						childNodeList = childNodeList[it].ChildNodes;
						bFound = true;
						break;
					};
				}

				if ( bFound == false )
				{
					XmlNode newNode;

					// Create element
					newNode = Document.CreateNode(XmlNodeType.Element, tagName, "");

					// Add element to the end of structure
					tmpNode.AppendChild(newNode);

					// reacess
					tmpNode = newNode;
					childNodeList = newNode.ChildNodes;
				}
			}

			
			{
				//find the child node
				XmlNode childNode = null;
				{
					bool bChildFound = false;
					for ( int j = 0; j < childNodeList.Count; j++ )
					{
						if ( childNodeList[j].Name.CompareTo(childNodes) == 0 )
						{
							childNode = childNodeList[j];
							bChildFound = true;
							break;
						};
					}

					// A null or empty child name writes nothing, because no element can be named
					// that way.
					if ( !bChildFound && childNodes != null && childNodes != "" )
					{
						XmlNode newNode;

						// Create element
						newNode = Document.CreateNode(XmlNodeType.Element, childNodes, "");

						// Add element to the end of structure
						tmpNode.AppendChild(newNode);
						childNode = newNode;
					}

					// we got the right child node, so we replace the text
					if ( childNode != null )
						childNode.InnerText = Convert.ToString(value);

					return true;
				}
			}
		}

		// Gets the number of children of the node
		public int GetChildrenNumber(string nodeToRead, string root)
		{
			// The count comes from the last path tag that matched; unmatched tags are skipped, not
			// treated as failure, and zero means nothing matched.
			XmlNodeList nodeList;
			XmlNodeList childNodeList;

			nodeList = Document.GetElementsByTagName(root);

			XmlNode tmpNode = nodeList[0];
			childNodeList = tmpNode.ChildNodes;


			// keep the tags
			string[] tags = nodeToRead.Split('\\');
			int nRetNo = 0;

			// go down the tag list to find the necessary node
			foreach ( string tagName in tags )
			{
				for ( int it = 0; it < childNodeList.Count; it++ )
				{
					if ( childNodeList[it].Name.CompareTo(tagName) == 0 )
					{
						//we have found a good node
						tmpNode = childNodeList[it];
						childNodeList = childNodeList[it].ChildNodes;
						nRetNo = childNodeList.Count;
						break;
					};
				}
			}

			return nRetNo;
		}

		//in case of a failed read return the defaulty argument
		public object ReadFile(string nodeToRead, string childName, object defaultVal)
		{
			return ReadFile(nodeToRead, childName, defaultVal, RootName);
		}

		/// <summary>
		/// Unmatched tags are skipped, so the walk stops at the deepest match; the child is then
		/// looked up there, which can find a same-named child higher up than the full path.
		/// </summary>
		public object ReadFile(string nodeToRead, string childName, object defaultVal, string root)
		{
			XmlNodeList nodeList;
			XmlNodeList childNodeList;

			nodeList = Document.GetElementsByTagName(root);

			XmlNode tmpNode = nodeList[0];
			childNodeList = tmpNode.ChildNodes;

			// keep the tags
			string[] tags = nodeToRead.Split('\\');

			// go down the tag list to find the necessary node
			foreach ( string tagName in tags )
			{
				// Only the first element with a given name is followed, so duplicate sibling names
				// beyond the first are unreachable.
				for ( int it = 0; it < childNodeList.Count; it++ )
				{
					if ( childNodeList[it].Name.CompareTo(tagName) == 0 )
					{
						//we have found a good node
						tmpNode = childNodeList[it];
						childNodeList = childNodeList[it].ChildNodes;
						break;
					};
				}
			}

			int childIndex = 0;

			{
				//find the child node
				for ( ; childIndex < childNodeList.Count; childIndex++ )
				{
					if ( childNodeList[childIndex].Name.CompareTo(childName) == 0 )
					{
						return childNodeList[childIndex].InnerText;
					};
				}

				return defaultVal;
			}
		}

		public int ReadFileInt(string nodeToRead, string childName, object defaultVal, string root)
		{
			// The default is converted first, so a default that cannot become an int throws out of
			// this method and is not caught.
			int ret = Convert.ToInt32(defaultVal);
			try
			{
				ret = Convert.ToInt32(ReadFile(nodeToRead, childName, defaultVal, root));
			}
			catch ( Exception )
			{
				; // do nothing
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
			catch ( Exception )
			{
				; // do nothing
			}

			return ret;
		}

		public double ReadFileDouble(string nodeToRead, string childName, object defaultVal)
		{
			return ReadFileDouble(nodeToRead, childName, defaultVal, RootName);
		}

		public bool ReadFileBool(string nodeToRead, string childName, object defaultVal, string root)
		{
			//we encode boolean values as integers
			bool ret = Convert.ToBoolean(defaultVal);
			try
			{
				// Any nonzero integer reads as true; text such as "True" fails ToInt32 and the
				// default is kept.
				ret = (Convert.ToInt32(ReadFile(nodeToRead, childName, defaultVal, root)) == 0) ? false : true;
			}
			catch ( Exception )
			{
				; // do nothing
			}

			return ret;
		}

		public bool ReadFileBool(string nodeToRead, string childName, object defaultVal)
		{
			return ReadFileBool(nodeToRead, childName, defaultVal, RootName);
		}

		public string ReadFileString(string nodeToRead, string childName, object defaultVal, string root)
		{
			string ret = Convert.ToString(defaultVal);
			try
			{
				ret = Convert.ToString(ReadFile(nodeToRead, childName, defaultVal, root));
			}
			catch ( Exception )
			{
				; // do nothing
			}

			return ret;
		}
		
		public string ReadFileString(string nodeToRead, string childName, object defaultVal)
		{
			return ReadFileString(nodeToRead, childName, defaultVal, RootName);
		}

		/// <summary>
		/// Returns an empty array as soon as any tag in the path is missing, unlike the read
		/// methods, which skip missing tags.
		/// </summary>
		public string[] GetChildrenNames(string node)
		{
			XmlNodeList nodeList;
			XmlNodeList childNodeList;

			nodeList = Document.GetElementsByTagName(RootName);

			XmlNode tmpNode = nodeList[0];
			childNodeList = tmpNode.ChildNodes;

			// keep the tags
			string[] tags = node.Split('\\');
			bool bFound = false;
			
			// go down the tag list to find the necessary node
			foreach ( string tagName in tags )
			{
				bFound = false;
				for ( int it = 0; it < childNodeList.Count; it++ )
				{
					if ( childNodeList[it].Name.CompareTo(tagName) == 0 )
					{
						//we have found a good node
						tmpNode = childNodeList[it];
						childNodeList = childNodeList[it].ChildNodes;
						bFound = true;
						break;
					};
				}

				if ( !bFound )
				{
					return new string[0];
				}
			}

			// we found the required node ( we use the last tag, assume it implicitly )
			{
				string[] retString = new string[childNodeList.Count];
				for ( int it = 0; it < childNodeList.Count; it++ )
				{
					retString[it] = childNodeList[it].Name;
				}
				return retString;
			}
		}

		// erase the child nodes of this node
		public bool EraseChildNodes(string node)
		{
			XmlNodeList nodeList;
			XmlNodeList childNodeList;

			nodeList = Document.GetElementsByTagName(RootName);

			XmlNode tmpNode = nodeList[0];
			childNodeList = tmpNode.ChildNodes;

			// keep the tags
			string[] tags = node.Split('\\');
			// Returns false when the path is missing; when it is found, RemoveAll also drops the
			// node's attributes.
			bool bFound = false;
			
			// go down the tag list to find the necessary node
			foreach ( string tagName in tags )
			{
				bFound = false;
				for ( int it = 0; it < childNodeList.Count; it++ )
				{
					if ( childNodeList[it].Name.CompareTo(tagName) == 0 )
					{
						//we have found a good node
						tmpNode = childNodeList[it];
						childNodeList = childNodeList[it].ChildNodes;
						bFound = true;
						break;
					};
				}

				if ( !bFound )
				{
					return false;
				}
			}

			// we found the required node
			tmpNode.RemoveAll();
			return false;
		}

		// check the saveOnDestroy flag to reflect saving on destroy state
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

		public const string HKEY_RECENT_FILES = "RecentFiles";
		public const string HKEY_SIZES = "Sizes";
		public const string HKEY_OPTIONS = "Options";
		private const string RootName = "FastEditorData";
		private string _fileName;
		private bool bSaveOnDestroy;

		/// <summary>Save the local document to a file. </summary>
		private bool SaveDocument(string fileName)
		{
			// Clear any ReadOnly bit for the file you're about to save.
			if ( File.Exists(fileName) &&
				(File.GetAttributes(fileName) & FileAttributes.ReadOnly) == 
				FileAttributes.ReadOnly )
			{
				// A failure to clear the read-only bit is ignored; the save below then fails and
				// reports the error in the message box.
				try
				{
					File.SetAttributes(fileName, FileAttributes.Normal);
				}
				catch ( Exception )
				{
				}
			}

			// Save the file
			try
			{
				Document.Save(fileName);
			}
			catch ( Exception e )
			{
				// Shows a modal error box, so this must run on a thread that can show WPF dialogs,
				// which the finalizer path does not guarantee.
				MessageBox.Show("Cannot save file " + fileName + "\r\nReason:" + e.ToString(), "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}

			return true;
		}

		/// <summary>Volotile file name. Updates the document data from file ( or creates a new one if file name is invalid ) </summary>
		public string FileName
		{
			get
			{
				return _fileName;
			}
			set
			{
				// Changing the name first saves the current document under the old name, so
				// unsaved edits are not lost when another file is loaded.
				if ( _fileName != null )
				{
					// save previous document
					SaveDocument(_fileName);
					// deallocate current document, save memory
					Document = null;
				}

				// allocate a new document
				XmlDocument newDocument = CreateEmptyDocument();
				if ( value != null )
				{
					try
					{
						newDocument.Load(value);
					}
					catch ( Exception )
					{
						// On a load failure the new name and an empty document are kept before
						// rethrowing, so the next save creates a fresh file under that name.
						_fileName = value;
						Document = CreateEmptyDocument();
						throw;
					}
				}

				_fileName = value;
				Document = newDocument;
			}
		}

		private static XmlDocument CreateEmptyDocument()
		{
			XmlDocument Doc = new XmlDocument();
			// External entities and DTDs are not resolved when loading.
			Doc.XmlResolver = null;
			XmlDeclaration xmldecl = Doc.CreateXmlDeclaration("1.0", "utf-8", null);
			XmlElement root = Doc.CreateElement(string.Empty, RootName, string.Empty);
			Doc.InsertBefore(xmldecl, Doc.DocumentElement);
			Doc.AppendChild(root);

			return Doc;
		}

		private XmlDocument Document = CreateEmptyDocument();
	}
}
