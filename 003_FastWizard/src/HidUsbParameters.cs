/*
 * Builds one device's description from a configuration file when constructed. A hardware ID or
 * rooted path becomes a file name, which is loaded through ProjectFileMgmt only if
 * GetDeviceConfigFiles lists that exact name; otherwise the generic file is loaded. On success the
 * constructor reads names, axes, button groups, layer buttons, hats and per-model camera positions
 * into the public fields in one pass; a failed load returns early and leaves them at their initial
 * values. GetButtonGroup answers lookups against the ButtonGroups read here.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.IO.Ports;


namespace FastWizard
{
	/// <summary>
	/// Reads one device configuration file when constructed and exposes its contents as public
	/// fields. When the matching file is missing, the generic file is read instead. When the file
	/// fails to load, every field keeps its default value.
	/// </summary>
	public class HidUsbParameters
	{
		private const string HKEY_DEVICES = "DevicesConfiguration";
		protected ProjectFileMgmt mgmtFile;
		private bool bFileLoaded;

        /// <summary>
        /// Set when no listed file matched and the generic file was chosen, and also when loading
        /// failed.
        /// </summary>
        public bool bLoadedGeneric;
        /// <summary>
        /// True after a failed load, or when CheckCoherence reports false after a successful one.
        /// </summary>
        public bool bConfigurationError;

		public string DeviceVidPid;
		public string DeviceName;		
        public uint SerialNo;
		/// <summary>
		/// Eleven slots to match the Axes/A0 to Axes/A10 loop; a failed load leaves null names and
		/// zero indexes.
		/// </summary>
		public string[] AxisNames = new string[11];
		public uint[] AxisIndexes = new uint[11];

        public static string HardwareIdVidPid(string hwid)
		{
			// Returns the input unchanged when no VID_ appears; otherwise cuts the 17 characters
			// from VID_ on, e.g. USB\VID_1234&PID_5678&REV_0100 gives VID_1234&PID_5678, so at
			// least that many characters must follow the match.
			int vidpidPos = hwid.IndexOf("VID_");
			if (vidpidPos < 0)
				return hwid;
			string str = hwid.Substring(vidpidPos, "VID_XXXX&PID_XXXX".Length);
			return str;
		}

		public HidUsbParameters(string name)
		{
			// A rooted name is used directly; any other name is treated as a hardware ID and
			// reduced to its VID/PID part to build the file name.
			string strPath;

			// Loading configuration file
			if (Path.IsPathRooted(name))
				strPath = name;
			else
				strPath = Parameters.PathDevCfgFolder + HardwareIdVidPid(name) + Parameters.FileExtDeviceConfig;

			this.mgmtFile = new ProjectFileMgmt(HKEY_DEVICES);
			List<string> DeviceFileList;
            bool bMatchConfigFile = false;
			
            // The returned flag is not checked: a missing or unreadable folder yields an empty
            // list, which sends control to the generic file.
            GetDeviceConfigFiles(out DeviceFileList);
            foreach (string fileName in DeviceFileList)
            {
                // The path must equal one of the listed full paths exactly, so a rooted name
                // outside the device folder also falls through to the generic file.
                if (fileName.CompareTo(strPath) == 0) 
                {
                    bMatchConfigFile = true;
                    break;
                }
            }

            if (bMatchConfigFile)
            {
                this.bFileLoaded = this.mgmtFile.LoadFile(strPath);
            }
            else
            {
                // If no match with project file, try to load generic - i.e "Joystick unknown (VID 0000)"
                strPath = Parameters.PathDevCfgGeneric;
                this.bFileLoaded = this.mgmtFile.LoadFile(strPath);
                this.bLoadedGeneric = true;
            }

			// If there is an error we choose the generic config file
			if (!this.bFileLoaded)
			{
				// Returning here skips all reading, so every list stays empty, numbers stay zero
				// and strings stay null.
				this.mgmtFile = null;
                this.bLoadedGeneric = true;
                this.bConfigurationError = true;
                return;
			}

			this.mgmtFile.SaveOnDestroy = false;
            
            // Read content
            this.DeviceName = mgmtFile.ReadFileString("", "Name", "");
            this.DeviceVidPid = mgmtFile.ReadFileString("", "HWID", "");
            this.SerialNo = (uint)mgmtFile.ReadFileInt("", "SerialNo", 0);

            // Reads Axes/A0 through Axes/A10, each with a name and an index defaulting to an empty
            // string and 0.
            for (uint i = 0; i < 11; i++)
            {
                string str = ProjectFileMgmt.XMLPath(new string[] { "Axes", "A" + i });
                this.AxisNames[i] = mgmtFile.ReadFileString(str, "name", "");
                this.AxisIndexes[i] = (uint)mgmtFile.ReadFileInt(str, "index", 0);
            }

            HidEvent button = null;
            // The count comes from the children of ButtonGroups, but the keys read are one-based,
            // Group1 to GroupN.
            int totalGroups = mgmtFile.GetChildrenNumber("ButtonGroups");
            string[] groups = new string[totalGroups];
            for (int i = 0; i < totalGroups; i++)
            {
                groups[i] = mgmtFile.ReadFileString("ButtonGroups", "Group" + (i+1), "");

                // Each space-separated token must be a decimal uint, as uint.Parse has no fallback
                // here; "3 4 7" gives three Game Button events with indexes 3, 4 and 7.
                string[] newGroup = groups[i].Split(' ');
                HidEventList lst = new HidEventList();

                foreach (string sval in newGroup)
                {
                    button = new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, uint.Parse(sval));
                    lst.Add(button);
                }

                ButtonGroups.Add(lst);
            }

            // Button and hat names are read as B1..BN and H1..HN, with N taken from ButtonsNumber
            // and HatsNumber rather than from counting children.
            this.ButtonsNumber = mgmtFile.ReadFileInt("", "ButtonsNumber", 0);
            for (int i = 0; i < ButtonsNumber; i++)
            {
                this.ButtonNames.Add(mgmtFile.ReadFileString("ButtonNames", "B" + (i + 1), ""));
            }
            this.PrintOrderList = mgmtFile.ReadFileIntList("", "PrintOrder", -1);

            // IOButtons keeps each GroupN string whole, while UMDButtons below splits each on
            // spaces into unparsed string arrays.
            this.IOBtnsNumber = mgmtFile.GetChildrenNumber("Layers/IOButtons");
            for (int i = 0; i < IOBtnsNumber; i++)
            {
                this.IOButtons.Add(mgmtFile.ReadFileString("Layers/IOButtons", "Group" + (i + 1), ""));
            }

            this.UMDBtnsNumber = mgmtFile.GetChildrenNumber("Layers/UMDButtons");
            string[] dummy;
            for (int i = 0; i < UMDBtnsNumber; i++)
            {
                dummy = mgmtFile.ReadFileString("Layers/UMDButtons", "Group" + (i + 1), "").Split(' ');
                this.UMDButtons.Add(dummy);
            }

            this.HatsNumber = mgmtFile.ReadFileInt("", "HatsNumber", 0);
            for (int i = 0; i < HatsNumber; i++)
            {
                this.HatNames.Add(mgmtFile.ReadFileString("HatNames", "H" + (i + 1), ""));
            }

            // Any nonzero HasHatSwitch value makes HatPresent true.
            this.HatPresent = Convert.ToBoolean(mgmtFile.ReadFileInt("", "HasHatSwitch", 0));

            // Camera Models
            /////////////////

            int modelsNumber = mgmtFile.ReadFileInt("Model", "ModelsNumber", 0);

            // Models are numbered from zero (Model/Model0, Model/Model1, ...), and each adds one
            // entry to GameModelFile, cameraButtons and cameraAxes, keeping them aligned by model
            // index.
            for (int i = 0; i < modelsNumber; i++)
            {
                GameModelFile.Add(mgmtFile.ReadFileString(
                    "Model/Model" + i,
                    "File",
                    "")
                );

                int posButtons = mgmtFile.ReadFileInt("Model/Model" + i, "CameraButtons", 0);
                // Slot j holds the position from key B(j+1); a blank key or one CameraPosition
                // rejects leaves that slot null, so readers must expect nulls.
                CameraPosition[] newButtons = new CameraPosition[posButtons];
                string tempPos;
                string[] dummyPos;
                CameraPosition pos;
                
                for (int j = 0; j < posButtons; j++)
                {
                    tempPos = mgmtFile.ReadFileString("Model/Model" + i,
                        "B" + (j+1),
                        ""
                    );

                    if (tempPos != "")
                    {
                        dummyPos = tempPos.Split(' ');
                        try
                        {
                            pos = new CameraPosition(dummyPos);
                            newButtons[j] = pos;
                        }
                        catch (Exception)
                        {
                            newButtons[j] = null;
                        }
                    }
                }
                cameraButtons.Add(newButtons);

                // Hat:
                tempPos = mgmtFile.ReadFileString("Model/Model" + i, "Hat", "");
                // A blank Hat key adds a null placeholder to cameraHat; a non-blank one adds a
                // position only when CameraPosition accepts the tokens.
                if (tempPos != "")
                {
                    dummyPos = null;
                    try
                    {
                        char[] toks = { ' ' };
                        dummyPos = tempPos.Split(toks);
                    }
                    catch
                    {
                    }

                    if (dummyPos != null && dummyPos.Length > 0)
                    {
                        try
                        {
                            pos = new CameraPosition(dummyPos);
                            cameraHat.Add(pos);
                        }
                        catch (Exception) { }
                    }
                }
                else
                {
                    cameraHat.Add(null);
                }

                // Axis positions follow the button scheme, with keys A1..An and null slots for
                // blank or rejected entries.
                int posAxes = mgmtFile.ReadFileInt("Model/Model" + i, "CameraAxes", 0);
                CameraPosition[] newAxes = new CameraPosition[posAxes];

                for (int j = 0; j < posAxes; j++)
                {
                    tempPos = mgmtFile.ReadFileString("Model/Model" + i,
                        "A" + (j+1),
                        ""
                    );

                    if (tempPos != "")
                    {
                        dummyPos = tempPos.Split(' ');
                        try
                        {
                            pos = new CameraPosition(dummyPos);
                            newAxes[j] = pos;
                        }
                        catch (Exception)
                        {
                            newAxes[j] = null;
                        }
                    }
                }
                cameraAxes.Add(newAxes);
            }


            this.bConfigurationError = !this.CheckCoherence();
		}

        public bool IsFileLoaded { get { return bFileLoaded; } }

        // Check for errors
        protected bool CheckCoherence()
        {
            return true;
        }

        /// <summary>
        /// Returns false with an empty list when the folder is absent or enumerating it throws;
        /// otherwise collects full paths matching the config extension and returns true.
        /// </summary>
        public static bool GetDeviceConfigFiles(out List<string> fileList)
        {
            fileList = new List<string>();

            if (!Directory.Exists(Parameters.PathDevCfgFolder))
                return false;

            DirectoryInfo dir;
            FileInfo[] files;

            try
            {
                dir = new DirectoryInfo(Parameters.PathDevCfgFolder);
                files = dir.GetFiles("*" + Parameters.FileExtDeviceConfig);
            }
            catch (Exception) { return false; }

            foreach (FileInfo inf in files)
            {
                fileList.Add(inf.FullName);
            }

            return true;
        }

		// SERVICES ////////////////////////////////////////////////////

        public HidEventList GetButtonGroup(HidEvent but)
        {
            // Returns the Clone of the first group, in file order, holding an event equal to but
            // on hid type, control type and index; null when none does, so callers must check.
            HidEventList ret;

            foreach (HidEventList lstBut in ButtonGroups)
            {
                foreach (HidEvent tmp in lstBut)
                {
                    if((but.typeHid == tmp.typeHid) && (but.typeControl == tmp.typeControl) && (but.typeIndex == tmp.typeIndex))
                    {
                        ret = lstBut.Clone();
                        return ret;
                    }
                }
            }

            return null; // Error

        }

		/// <summary>
		/// These initializers run before the constructor body, so the lists exist when it adds to
		/// them and stay empty after a failed load.
		/// </summary>
		public List<string>		ButtonNames = new List<string>();
		public List<string>		HatNames = new List<string>();
		public List<string>		IOButtons = new List<string>();
        public List<string[]>   UMDButtons = new List<string[]>();

        public int ButtonsNumber;

        public int HatsNumber;
        public bool HatPresent;
        public List<int> PrintOrderList = new List<int>();

        public int IOBtnsNumber;
        public int UMDBtnsNumber;

        public List<HidEventList> ButtonGroups = new List<HidEventList>();
        
        public List<string> GameModelFile = new List<string>();
        public List<CameraPosition[]> cameraButtons = new List<CameraPosition[]>();
        public List<CameraPosition> cameraHat = new List<CameraPosition>();
        public List<CameraPosition[]> cameraAxes = new List<CameraPosition[]>();
	}
}
