/*
 * Saves and restores a project that maps the inputs of chosen controllers to commands, through a
 * ProjectFileMgmt store addressed by node paths. The class holds the selected devices and three
 * maps built from their capabilities: EventMapping gives each control a Down key and an Up key,
 * each with an ordered list of commands; Layers holds the events that switch layers; AxesMapping
 * holds one command per axis. LoadFile clears everything, loads the file into the store, then
 * reads the version, the settings and device serials, the layers, the event commands and the axis
 * commands, and finally upgrades older data. Re-selecting devices creates the map keys, so it must
 * run before the mapping loaders, which only attach commands to keys that already exist. SaveFile
 * writes all sections into the store and then calls SaveToFile.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FastBasic;

namespace FastWizard
{
    /// <summary>
    /// Keeps one project's state in memory and moves it to and from its file; readers and writers
    /// must agree on the node names and numbering used below.
    /// </summary>
    public class ProjectConfig
    {
        /// <summary>
        /// Version stamped on every save; files reporting an older version are upgraded step by
        /// step in AdjustProjectByVersion, and files reporting a later one are rejected by
        /// ReadFileVersionInfo.
        /// </summary>
        const string CurrentProjectVersion = "2.0";

        /// <summary>
        /// Root node name given to the store and used as the parent when counting the children of
        /// EventsList and AxisCustomization.
        /// </summary>
        protected const string RootName = "FastEventsMapping";
        /// <summary>
        /// Node holding the program and project version numbers; on save it is moved to the front
        /// of the root node.
        /// </summary>
        protected const string RootVersion = "Version";
        /// <summary>
        /// Node holding the global settings and the space-separated serial numbers of the selected
        /// devices.
        /// </summary>
        protected const string RootMapping = "ProjectData";
        /// <summary>
        /// Node holding one MappingN child for each saved axis command, numbered from 0.
        /// </summary>
        protected const string RootAxis = "AxisCustomization";

        /// <summary>
        /// Devices chosen for the project; their button, hat and axis capabilities decide which
        /// keys exist in EventMapping and AxesMapping.
        /// </summary>
        List<HIDController> _SelectedDevices = new List<HIDController>();

        bool _isAdvancedConfig;
        /// <summary>
        /// These defaults match the defaults used when a file has no Version node, so such a file
        /// is read as project version 1.0 and upgraded.
        /// </summary>
        string _ProgramFileVersion = "0.0.0.0";
        string _ProjectFileVersion = "1.0";

        /// <summary>
        /// Path used by the parameterless LoadFile; the parameterless SaveFile uses
        /// mgmtFile.FileName instead.
        /// </summary>
        public string filePath = "";
        /// <summary>
        /// Starting values for a new project; a file missing these values gets different defaults
        /// in EvMapLoadProjectData (40 and 10 for the first two).
        /// </summary>
        public int CharacterGenerateRate = 20;
        public int PulseEventTime = 32;
        public int MouseSensitivity = 100;
        public Parameters.KeyboardLayout KeyboardLang = Parameters.GetKeyboardSystemLayout();

        /// <summary>
        /// One key per control and direction, each with an ordered list of commands;
        /// AddImportedEventsSection also adds a key whose list is UnassignedEvents itself.
        /// </summary>
        public Dictionary<HidEvent, List<HidCommand>> EventMapping = new Dictionary<HidEvent, List<HidCommand>>();
        /// <summary>
        /// EvMapClear fills this with five layers, two of them null; null entries are skipped on
        /// both save and load.
        /// </summary>
        public Dictionary<HidLayer.enLayers, LayerHidEvent> Layers = new Dictionary<HidLayer.enLayers, LayerHidEvent>();
        /// <summary>
        /// This exact list instance is stored as the value of the imported-events key, so adding to
        /// it or clearing it shows there at once.
        /// </summary>
        public List<HidCommand> UnassignedEvents = new List<HidCommand>();

        /// <summary>
        /// One command per axis; a null value marks a removed mapping, keeps the key, and is
        /// skipped on save.
        /// </summary>
        public Dictionary<HidEvent, HidCommand> AxesMapping = new Dictionary<HidEvent, HidCommand>();

        bool bFileLoaded = false;
        /// <summary>
        /// Becomes true when the store reports a canceled save; nothing in this class sets it back
        /// to false.
        /// </summary>
        bool bSaveCanceled = false;

        bool _bIsReadOnly = false;

        /// <summary>
        /// Clear runs before mgmtFile exists, so the ConfigurationFilePath setter inside it does
        /// nothing here because of its null check.
        /// </summary>
        public ProjectConfig()
        {
            this.Clear();
            this.mgmtFile = new ProjectFileMgmt(ProjectConfig.RootName);
        }

        /// <summary>
        /// Empties the devices and both maps, recreates the layer slots, and copies filePath into
        /// the store's file name; an exception from that assignment is swallowed by the setter.
        /// </summary>
        public void Clear()
        {
            this._SelectedDevices.Clear();
            this.EvMapClear();
            this.AxisMapClear();

            ConfigurationFilePath = filePath;
        }

        public List<HIDController> SelectedDevices
        {
            get
            {
                return _SelectedDevices;
            }
        }

        public bool SaveCanceled
        {
            get
            {
                return this.bSaveCanceled;
            }
        }

        public string ProgramFileVersion
        {
            get
            {
                return this._ProgramFileVersion;
            }
            protected set
            {
                this._ProgramFileVersion = value;
            }
        }

        public string ProjectFileVersion
        {
            get
            {
                return this._ProjectFileVersion;
            }
            protected set
            {
                this._ProjectFileVersion = value;
            }
        }

        public bool IsAdvancedConfig
        {
            get
            {
                return this._isAdvancedConfig;
            }
            set
            {
                this._isAdvancedConfig = value;
            }
        }

        public bool FileLoaded
        {
            get
            {
                return this.bFileLoaded;
            }
            set
            {
                this.bFileLoaded = value;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _bIsReadOnly;
            }
            set
            {
                _bIsReadOnly = value;
            }
        }

        /// <summary>
        /// Reads and writes the store's FileName; gives "" while no store exists, and the setter
        /// ignores any exception from the store.
        /// </summary>
        public string ConfigurationFilePath
        {
            get
            {
                if (mgmtFile != null)
                    return mgmtFile.FileName;
                else
                    return "";
            }
            set
            {
                if (mgmtFile != null)
                    try
                    {
                        mgmtFile.FileName = value;
                    }
                    catch (Exception )
                    {
                        // intentionally left blank
                    }

            }
        }

        protected ProjectFileMgmt mgmtFile;

        /// <summary>
        /// Writes one event as a child named HidEvent, or HidEventN when a number is given, under
        /// path. Axes and hats are stored by name through the lookup helpers, while buttons and
        /// other controls are stored by their numeric index; ReadHidEvent reverses this. Always
        /// returns true.
        /// </summary>
        protected bool WriteHidEvent(HidEvent ev, string path, int hidEventNumber)
        {
            uint actionType = 0;
            object idx = null;

            // The control type is stored as its numeric enum value under ActionType, which
            // ReadHidEvent casts back.
            actionType = (uint)ev.typeControl;
            switch (ev.typeControl)
            {
                case HidEvent.enControlType.Axis:
                    idx = HidEvent.GetAxisNameByIndex(ev.typeIndex);
                    break;

                case HidEvent.enControlType.Button:
                    idx = ev.typeIndex;
                    break;

                case HidEvent.enControlType.Hat:
                    idx = HidEvent.GetHatNameByIndex(ev.typeIndex);
                    break;

                default:
                    idx = ev.typeIndex;
                    break;
            }

            string currentXmlPath="";

            // A negative number writes a single unnumbered child, used for map keys and layer
            // events; 0 and above number the events listed inside a command.
            if (hidEventNumber >= 0)
                currentXmlPath = ProjectFileMgmt.XMLPath(path, "HidEvent" + hidEventNumber.ToString());
            else
                currentXmlPath = ProjectFileMgmt.XMLPath(path, "HidEvent");

            this.mgmtFile.WriteFile(currentXmlPath, "DeviceNumber", ev.deviceNumber);
            this.mgmtFile.WriteFile(currentXmlPath, "Name", ev.Name);
            this.mgmtFile.WriteFile(currentXmlPath, "HidType", (uint)ev.typeHid);
            this.mgmtFile.WriteFile(currentXmlPath, "EventType", (uint)ev.typeEvent);
            this.mgmtFile.WriteFile(currentXmlPath, "ActionType", actionType);
            this.mgmtFile.WriteFile(currentXmlPath, "ControlIndex", idx);
            return true;
        }

        /// <summary>
        /// Writes one command as HidCommand or HidCommandN under path, with its settings, trigger
        /// ranges and response parameters, then its events as numbered HidEvent children of that
        /// node. Always returns true.
        /// </summary>
        protected bool WriteHidCommand(HidCommand command, string path, int eventNumber)
        {
            string layers = "";
            // Layers are joined as numeric enum values with spaces, so layer values 1 and 3 give
            // "1 3"; ReadHidCommand splits on the same separator.
            for (int i = 0; i < command.Layers.Count; i++)
                layers += ((uint)command.Layers[i]).ToString() + " ";
            // Drops the trailing separator; a command with no layers stores "".
            layers = layers.TrimEnd(' ');
            string currentXmlPath;
            if (eventNumber >= 0)
                currentXmlPath = ProjectFileMgmt.XMLPath(path, "HidCommand" + eventNumber.ToString());
            else
                currentXmlPath = ProjectFileMgmt.XMLPath(path, "HidCommand");

            this.mgmtFile.WriteFile(currentXmlPath, "EventName", command.EventName);
            this.mgmtFile.WriteFile(currentXmlPath, "IsSequence", command.IsSequence);
            this.mgmtFile.WriteFile(currentXmlPath, "Layers", layers);
            this.mgmtFile.WriteFile(currentXmlPath, "Delay", command.Delay);
            this.mgmtFile.WriteFile(currentXmlPath, "Comment", command.Comment);
            // ReadHidCommand reads this count to know how many HidEventN children to load, so it
            // has to match the loop below.
            this.mgmtFile.WriteFile(currentXmlPath, "EventsNumber", command.Events.Count);
            this.mgmtFile.WriteFile(currentXmlPath, "StartTrigger", TriggerRange.ListRangeToString(command.triggerRange.StartRanges));
            this.mgmtFile.WriteFile(currentXmlPath, "StopTrigger", TriggerRange.ListRangeToString(command.triggerRange.StopRanges));
            this.mgmtFile.WriteFile(currentXmlPath, "CurveType", command.ResponseParams.CurveType);
            this.mgmtFile.WriteFile(currentXmlPath, "Lower", command.ResponseParams.Lower);
            this.mgmtFile.WriteFile(currentXmlPath, "Center", command.ResponseParams.Center);
            this.mgmtFile.WriteFile(currentXmlPath, "Upper", command.ResponseParams.Upper);
            this.mgmtFile.WriteFile(currentXmlPath, "Trim", command.ResponseParams.Trim);
            this.mgmtFile.WriteFile(currentXmlPath, "Curve", command.ResponseParams.Curve);
            this.mgmtFile.WriteFile(currentXmlPath, "Zoom", command.ResponseParams.Zoom);
            this.mgmtFile.WriteFile(currentXmlPath, "Rotate", command.ResponseParams.Rotate);
            this.mgmtFile.WriteFile(currentXmlPath, "AxisIsReversed", command.ResponseParams.AxisIsReverse);
            this.mgmtFile.WriteFile(currentXmlPath, "AxisIsRelative", command.ResponseParams.AxisIsRelative);
            this.mgmtFile.WriteFile(currentXmlPath, "XPosition", command.ResponseParams.XPos);
            this.mgmtFile.WriteFile(currentXmlPath, "YPosition", command.ResponseParams.YPos);

            // Events are numbered from 0 in list order, matching the indexes ReadHidCommand uses
            // when reading them back.
            for (int i = 0; i < command.Events.Count; i++)
            {
                WriteHidEvent(command.Events[i], currentXmlPath, i);
            }
            return true;
        }

        /// <summary>
        /// Mirrors WriteHidEvent: builds a new event from the HidEvent or HidEventN child of path,
        /// with 0, "" or Unknown for missing values. ControlIndex is read as a name for axes and
        /// hats and as a number otherwise.
        /// </summary>
        protected HidEvent ReadHidEvent(string path, int hidEventNumber)
        {
            HidEvent hidEv = new HidEvent();
            string tmp = "";

            string currentXmlPath = "";

            if (hidEventNumber >= 0)
                currentXmlPath = ProjectFileMgmt.XMLPath(path, "HidEvent" + hidEventNumber.ToString());
            else
                currentXmlPath = ProjectFileMgmt.XMLPath(path, "HidEvent");

            hidEv.deviceNumber = this.mgmtFile.ReadFileInt(currentXmlPath, "DeviceNumber", 0);
            hidEv.Name = this.mgmtFile.ReadFileString(currentXmlPath, "Name", "");

            // Unknown is the default for a missing node; EvMapLoadLayerData uses a typeHid of
            // Unknown to tell that no layer event was stored.
            hidEv.typeHid = (HidEvent.enHidType)this.mgmtFile.ReadFileInt(currentXmlPath, "HidType", HidEvent.enHidType.Unknown);
            hidEv.typeEvent = (HidEvent.enEventType)this.mgmtFile.ReadFileInt(currentXmlPath, "EventType", HidEvent.enEventType.Unknown);
            hidEv.typeControl = (HidEvent.enControlType)this.mgmtFile.ReadFileInt(currentXmlPath, "ActionType", HidEvent.enControlType.Unknown);
            switch (hidEv.typeControl)
            {
                case HidEvent.enControlType.Axis:
                    tmp = this.mgmtFile.ReadFileString(currentXmlPath, "ControlIndex", "");
                    hidEv.typeIndex = HidEvent.GetAxisIndexByName(tmp);
                    break;

                case HidEvent.enControlType.Hat:
                    tmp = this.mgmtFile.ReadFileString(currentXmlPath, "ControlIndex", "");
                    hidEv.typeIndex = HidEvent.GetHatIndexByName(tmp);
                    break;

                case HidEvent.enControlType.Button:
                    hidEv.typeIndex = (uint)this.mgmtFile.ReadFileInt(currentXmlPath, "ControlIndex", 0);
                    break;

                default:
                    hidEv.typeIndex = (uint)this.mgmtFile.ReadFileInt(currentXmlPath, "ControlIndex", 0);
                    break;
            }

            return hidEv;
        }

        /// <summary>
        /// Mirrors WriteHidCommand. path is redirected to the command node first, so every read
        /// below and the nested events are relative to it. Missing values fall back to 0 or false,
        /// except the trigger strings ("100" and "0") and the X and Y positions (50).
        /// </summary>
        protected HidCommand ReadHidCommand(string path, int commandNumber)
        {
            if (commandNumber >= 0)
                path = ProjectFileMgmt.XMLPath(path, "HidCommand" + commandNumber.ToString());
            else
                path = ProjectFileMgmt.XMLPath(path, "HidCommand");

            HidCommand cmd = new HidCommand();
            cmd.EventName = this.mgmtFile.ReadFileString(path, "EventName", "");
            cmd.IsSequence = Convert.ToBoolean(mgmtFile.ReadFile(path, "IsSequence", false));
            // Splitting "" yields one empty piece, and empty pieces are skipped, so no layers are
            // added; a piece that is not a number makes Convert throw, which LoadFile catches.
            string[] layers = this.mgmtFile.ReadFileString(path, "Layers", "").Split(' ');
            for (int i = 0; i < layers.Length; i++)
            {
                if (layers[i] != "")
                    cmd.Layers.Add((HidLayer.enLayers)Convert.ToUInt32(layers[i]));
            }
            cmd.Delay = this.mgmtFile.ReadFileInt(path, "Delay", 0);
            cmd.Comment = this.mgmtFile.ReadFileString(path, "Comment", "");

            string startRangeString = mgmtFile.ReadFileString(path, "StartTrigger", "100");
            string stopRangeString = mgmtFile.ReadFileString(path, "StopTrigger", "0");
            cmd.triggerRange.SetRanges(TriggerRange.StringToListRange(startRangeString), TriggerRange.StringToListRange(stopRangeString));

            cmd.ResponseParams.CurveType = this.mgmtFile.ReadFileInt(path, "CurveType", 0);
            cmd.ResponseParams.Lower = this.mgmtFile.ReadFileInt(path, "Lower", 0);
            cmd.ResponseParams.Center = this.mgmtFile.ReadFileInt(path, "Center", 0);
            cmd.ResponseParams.Upper = this.mgmtFile.ReadFileInt(path, "Upper", 0);
            cmd.ResponseParams.Trim = this.mgmtFile.ReadFileInt(path, "Trim", 0);
            cmd.ResponseParams.Curve = this.mgmtFile.ReadFileInt(path, "Curve", 0);
            cmd.ResponseParams.Zoom = this.mgmtFile.ReadFileInt(path, "Zoom", 0);
            cmd.ResponseParams.Rotate = this.mgmtFile.ReadFileInt(path, "Rotate", 0);
            cmd.ResponseParams.AxisIsReverse = Convert.ToBoolean(mgmtFile.ReadFile(path, "AxisIsReversed", false));
            cmd.ResponseParams.AxisIsRelative = Convert.ToBoolean(mgmtFile.ReadFile(path, "AxisIsRelative",false));
            cmd.ResponseParams.XPos = this.mgmtFile.ReadFileInt(path, "XPosition", 50);
            cmd.ResponseParams.YPos = this.mgmtFile.ReadFileInt(path, "YPosition", 50);

            // The stored count decides how many events are read; when it is missing the command
            // gets no events.
            int eventsNumber = this.mgmtFile.ReadFileInt(path, "EventsNumber", 0);
            for (int i = 0; i < eventsNumber; i++)
            {
                HidEvent ev = new HidEvent();
                ev = ReadHidEvent(path, i);
                cmd.Events.Add(ev);
            }
            return cmd;
        }

        /// <summary>
        /// The version is read first and throws for a later file format. The sections are then read
        /// in order: settings and devices first, because re-selecting devices creates the keys the
        /// layer and mapping loaders fill, and the upgrade last, because it changes loaded event
        /// names. After a successful version read _bRet is true, so the results OR-ed onto it
        /// cannot make it false; failures show up only as exceptions.
        /// </summary>
        protected bool ReadFileData()
        {
            bool _bRet = false;

            _bRet = ReadFileVersionInfo(); // read file version information
            if (!_bRet)
                return false;

            _bRet |= EvMapReadFileData();
            _bRet |= AxisMapReadFileData();
            _bRet |= AdjustProjectByVersion();

            return _bRet;
        }

        /// <summary>
        /// Writes the version and every section into the store; nothing reaches disk until SaveFile
        /// calls SaveToFile afterwards.
        /// </summary>
        protected bool WriteFileData()
        {
            bool _bRet = false;

            _bRet = WriteFileVersionInfo();             // write file version information
            _bRet |= EvMapWriteFileData();
            _bRet |= AxisMapWriteFileData();

            return _bRet;
        }

        /// <summary>
        /// Remembers the path in filePath, so later parameterless calls to LoadFile use it again.
        /// </summary>
        public bool LoadFile(string filePathParam)
        {
            this.filePath = filePathParam;
            return LoadFile();
        }

        /// <summary>
        /// A null or empty path returns false before any state changes. Otherwise the project is
        /// cleared, so nothing from the previous project remains, and the file is loaded and
        /// parsed.
        /// </summary>
        public bool LoadFile()
        {
            if (this.filePath == null || this.filePath == "")
                return false;

            this.Clear();

            bool _bRet = false;
            // When the store cannot load the file, its ErrorMessage is shown and false is returned
            // with the project left empty.
            _bRet = mgmtFile.LoadFile(this.filePath);
            if (!_bRet)
            {
                FastMessageBox.Show(TargetLauncher.AppWindow, 
                                    "Cannot load project\n" + 
                                    this.filePath + "\n\nThe file is corrupted:\n" + 
                                    this.mgmtFile.ErrorMessage, 
                                    "TARGET Error!", 
                                    FastMessageBoxButton.OK, 
                                    FastMessageBoxImage.Error);

                return false;
            }


            bool bRetLoadFile = false;
            try
            {
                // Exceptions from the version check, number conversions or the mapping readers
                // land here; whatever was read before the exception stays in memory.
                bRetLoadFile = this.ReadFileData();
            }
            catch (Exception ex)
            {
                // Uses the first non-empty text among the exception message, the inner exception
                // message and the full exception text, then puts a blank line in front of it for
                // the dialog.
                string exceptionMessage = ex.Message;
                if (string.IsNullOrEmpty(exceptionMessage))
                    exceptionMessage = ex.InnerException.Message;
                if (string.IsNullOrEmpty(exceptionMessage))
                    exceptionMessage = ex.ToString();
                if (!string.IsNullOrEmpty(exceptionMessage))
                    exceptionMessage = "\n\n" + exceptionMessage;

                FastMessageBox.Show(TargetLauncher.AppWindow, 
                                    FastBasic.Properties.Resources.ids_fw_pc_ErrorMessage_Text + "\n" + 
                                    this.filePath + exceptionMessage, 
                                    FastBasic.Properties.Resources.ids_se_ErrorTitle3_Text.ToUpper(), 
                                    FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                return false;
            }

            return bRetLoadFile;
        }

        public bool SaveFile()
        {
            // Saves to the file name the store currently holds, which Clear sets from filePath.
            return SaveFile(this.mgmtFile.FileName);
        }

        /// <summary>
        /// A null or empty path returns false without writing anything. The sections are written
        /// into the store, then SaveToFile's result is returned, and a canceled save is recorded in
        /// bSaveCanceled. The result of WriteFileData is not checked.
        /// </summary>
        public bool SaveFile(string filePath)
        {
            if (filePath == null || filePath == "")
                return false;

            WriteFileData();

            bool _bRet = mgmtFile.SaveToFile(filePath, true);
            if (mgmtFile.Canceled)
                this.bSaveCanceled = true;

            return _bRet;
        }

        /// <summary>
        /// Searches the connected controllers for the first one with this serial number that is not
        /// already selected, and adds it, which builds its map keys. Returns false when no such
        /// device is present, so a saved serial of a device that is not connected is skipped.
        /// </summary>
        private bool SelectDevice(uint devNumber)
        {
            foreach (HIDController dev in Parameters.Controllers.Devices)
            {
                if (dev.SerialNo == devNumber && !SelectedDevices.Contains(dev))
                {
                    AddDevice(dev);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rejects a device that is already selected. Otherwise it calls CreateConfig(false), which
        /// adds keys for every selected device but leaves existing keys and their command lists
        /// untouched.
        /// </summary>
        public bool AddDevice(HIDController device)
        {
            if (!_SelectedDevices.Contains(device))
            {
                _SelectedDevices.Add(device);
                CreateConfig(false);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Drops the device and its keys; any commands mapped to those keys are lost along with
        /// them.
        /// </summary>
        public bool RemoveDevice(HIDController device)
        {
            if (_SelectedDevices.Contains(device))
            {
                _SelectedDevices.Remove(device);
                RemoveDeviceConfig(device);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// With clearMapping true, all event and axis mappings are wiped first. Down and Up keys
        /// are then added for every button, hat and axis of each selected device, plus an axis key
        /// for each axis, and the imported-events entry is put in place last.
        /// </summary>
        public void CreateConfig(bool clearMapping = true)
        {
            if (clearMapping)
            {
                EvMapClear();
                AxisMapClear();
            }
            foreach (HIDController dev in _SelectedDevices)
            {
                EvMapAddKeys(dev.HidCapabilitiesButtons);
                EvMapAddKeys(dev.HidCapabilitiesHat);
                EvMapAddKeys(dev.HidCapabilitiesAxes);

                AxisMapAddKeys(dev.HidCapabilitiesAxes);
            }
            AddImportedEventsSection();
        }

        /// <summary>
        /// Removes the keys that CreateConfig added for this device; it finds them through clones,
        /// so it depends on HidEvent equality rather than object identity.
        /// </summary>
        public void RemoveDeviceConfig(HIDController dev)
        {
            EvMapRemoveKeys(dev.HidCapabilitiesButtons);
            EvMapRemoveKeys(dev.HidCapabilitiesHat);
            EvMapRemoveKeys(dev.HidCapabilitiesAxes);

            AxisMapRemoveKeys(dev.HidCapabilitiesAxes);
        }

        /// <summary>
        /// Takes the program version from the executing assembly. The project version is always the
        /// current one, because loading upgrades older data before it can be saved again.
        /// </summary>
        protected bool WriteFileVersionInfo()
        {
            ProgramFileVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            ProjectFileVersion = CurrentProjectVersion;

            mgmtFile.WriteFile(ProjectConfig.RootVersion, "ProgramVersionNumber", ProgramFileVersion);
            mgmtFile.WriteFile(ProjectConfig.RootVersion, "ProjectVersionNumber", ProjectFileVersion);
            // Moves the Version node in front of the other children of the root.
            mgmtFile.MoveNodeToFront(ProjectConfig.RootVersion, ProjectConfig.RootName);
            return true;
        }

        /// <summary>
        /// A file without a Version node counts as version 1.0. The check compares the version
        /// strings as text, so "2.1" sorts after "2.0" and throws, while "1.0" sorts before it and
        /// passes on to the upgrade step.
        /// </summary>
        protected bool ReadFileVersionInfo()
        {
            ProgramFileVersion = mgmtFile.ReadFileString(ProjectConfig.RootVersion, "ProgramVersionNumber", "0.0.0.0");
            ProjectFileVersion = mgmtFile.ReadFileString(ProjectConfig.RootVersion, "ProjectVersionNumber", "1.0");
            if (ProjectFileVersion.CompareTo(CurrentProjectVersion) > 0)
            {
                throw new Exception("The project you are trying to load was created with a newer version of the application.");
            }
            return true;
        }

        /// <summary>
        /// Converts 1.0 data by lowercasing keyboard event names of one character inside mapped
        /// commands, so "A" becomes "a". Map keys and layer events are left alone. Setting the
        /// version to current is what ends the loop in AdjustProjectByVersion.
        /// </summary>
        protected bool ConvertProject10To20()
        {
            foreach (List<HidCommand> cmds in EventMapping.Values)
            {
                foreach (HidCommand cmd in cmds)
                {
                    foreach (HidEvent ev in cmd.Events)
                    {
                        if (ev.typeHid == HidEvent.enHidType.Keyboard && ev.Name != null && ev.Name.Length == 1)
                        {
                            ev.Name = ev.Name.ToLowerInvariant();
                        }
                    }
                }
            }
            ProjectFileVersion = CurrentProjectVersion;
            return true;
        }

        /// <summary>
        /// Runs one conversion per pass until the version is current. Each conversion must move
        /// ProjectFileVersion forward, or the loop never ends. For example "1.0" runs
        /// ConvertProject10To20, becomes "2.0", and the method returns true; a version with no case
        /// returns false.
        /// </summary>
        protected bool AdjustProjectByVersion()
        {
            while (ProjectFileVersion!=CurrentProjectVersion)
            {
                switch (ProjectFileVersion)
                {
                    case CurrentProjectVersion:
                        break;
                    case "1.0":
                        if (!ConvertProject10To20())
                            return false;
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }
        #region events mapping

        /// <summary>
        /// Layers I, U and D get empty holders, while O and M hold null and so are never saved or
        /// loaded. The imported-events entry is not added back here; CreateConfig does that.
        /// </summary>
        public void EvMapClear()
        {
            EventMapping.Clear();
            Layers.Clear();
            UnassignedEvents.Clear();
            Layers.Add(HidLayer.enLayers.I, new LayerHidEvent());
            Layers.Add(HidLayer.enLayers.O, null);
            Layers.Add(HidLayer.enLayers.U, new LayerHidEvent());
            Layers.Add(HidLayer.enLayers.M, null);
            Layers.Add(HidLayer.enLayers.D, new LayerHidEvent());
        }
        // Add new keys into config
        public void EvMapAddKeys(HidEventList hidControls)
        {
            foreach (HidEvent control in hidControls)
            {
                HidEvent downEvent = control.Clone();
                HidEvent upEvent = control.Clone();

                downEvent.typeEvent = HidEvent.enEventType.Down;
                upEvent.typeEvent = HidEvent.enEventType.Up;

                if (!this.EventMapping.ContainsKey(downEvent))
                    EventMapping.Add(downEvent, new List<HidCommand>());
                if (!this.EventMapping.ContainsKey(upEvent))
                    EventMapping.Add(upEvent, new List<HidCommand>());
            }
        } // EvMapAddKeys(...)

        // Remove keys from event mapping (used when device is unselected)
        public void EvMapRemoveKeys(HidEventList hidControls)
        {
            foreach (HidEvent control in hidControls)
            {
                HidEvent downEvent = control.Clone();
                HidEvent upEvent = control.Clone();

                downEvent.typeEvent = HidEvent.enEventType.Down;
                upEvent.typeEvent = HidEvent.enEventType.Up;

                if (EventMapping.ContainsKey(downEvent))
                    EventMapping.Remove(downEvent);
                if (EventMapping.ContainsKey(upEvent))
                    EventMapping.Remove(upEvent);
            }
        }

        // Returns the position of a command selected by an event
        public int EvMapGetIndex(HidEvent key, HidCommand cmd)
        {
            if (!EventMapping.ContainsKey(key))
                return -1;

            return EventMapping[key].IndexOf(cmd);
        }

        // Inserts a command into the command-list by its index
        public void EvMapInsertEntry(HidEvent key, HidCommand cmd, int index)
        {
            if (!EventMapping.ContainsKey(key))
                return;

            if (index >= 0 && index <= EventMapping[key].Count)
                EventMapping[key].Insert(index, cmd);
            else
                EventMapping[key].Add(cmd);
        }

        // Remove the command from the command-list associated with the event/key "key"
        public bool EvMapRemoveEntry(HidEvent key, HidCommand cmd)
        {
            if (!EventMapping.ContainsKey(key))
                return false;

            return (EventMapping[key].Remove(cmd));
        }

        /// <summary>
        /// Replaces the command in place and keeps its position: with old command b in [a, b, c]
        /// the list becomes [a, new, c]. Returns false when the key or the old command is missing.
        /// </summary>
        public bool EvMapUpdateEntry(HidEvent key, HidCommand oldCommand, HidCommand newCommand)
        {
            if (!EventMapping.ContainsKey(key))
                return false;

            int index = EventMapping[key].IndexOf(oldCommand);
            if (index == -1)
                return false;

            EventMapping[key].RemoveAt(index);
            EventMapping[key].Insert(index, newCommand);

            return true;
        }

        /// <summary>
        /// Returns the first key, in dictionary enumeration order, whose list contains the command,
        /// or null when none does.
        /// </summary>
        public HidEvent EvMapGetCommandKey(HidCommand cmd)
        {
            foreach (var value in EventMapping)
            {
                if (value.Value.Contains(cmd))
                    return value.Key;
            }
            return null;
        }


        /// <summary>
        /// Builds the imported-events key as a clone of NullEvent named "Imported Events" and maps
        /// it to UnassignedEvents. If the key is already there, the other entries are copied into a
        /// new dictionary, the key is added to it, and that dictionary replaces EventMapping, so
        /// code still holding the old instance will not see later changes. If the key is missing,
        /// it is added to the current map; when the map is empty, m replaces it instead.
        /// </summary>
        public void AddImportedEventsSection()
        {
            HidEvent importEvent = HidEvent.NullEvent.Clone();
            importEvent.Name = "Imported Events";

            Dictionary<HidEvent, List<HidCommand>> m = new Dictionary<HidEvent, List<HidCommand>>();
            if (EventMapping.ContainsKey(importEvent))
            {
                EventMapping.Remove(importEvent);

                foreach (HidEvent hEv in EventMapping.Keys)
                {
                    if (!m.Keys.Contains(hEv))
                    {
                        List<HidCommand> hComm;
                        if (EventMapping.TryGetValue(hEv, out hComm))
                        {
                            m.Add(hEv, hComm);
                        }
                    }
                }
                EventMapping.Clear();
            }

            m.Add(importEvent, UnassignedEvents);
            if (EventMapping.Count == 0)
                EventMapping = m;
            else
                EventMapping.Add(importEvent, UnassignedEvents);
        }

        /// <summary>
        /// Removes the entry whose key equals HidEvent.NullEvent under HidEvent equality; with
        /// bClear set, it also empties the shared UnassignedEvents list.
        /// </summary>
        public void RemoveImportedEventsSection(bool bClear = false)
        {
            if (EventMapping.ContainsKey(HidEvent.NullEvent))
                EventMapping.Remove(HidEvent.NullEvent);
            if (bClear)
                ClearUnassignedEvents();
        }

        /// <summary>
        /// Empties the shared list, so the imported-events entry becomes empty too.
        /// </summary>
        public void ClearUnassignedEvents()
        {
            UnassignedEvents.Clear();
        }
        /// <summary>
        /// The added commands appear under the imported-events entry, because that entry shares
        /// this list.
        /// </summary>
        public void AddUnassignedEvents(List<HidCommand> commands)
        {
            UnassignedEvents.AddRange(commands);
        }


        // Reads Event mapping
        protected bool EvMapReadFileData()
        {
            EvMapLoadProjectData(ProjectConfig.RootMapping);
            EvMapLoadLayerData();
            EvMapLoadMappingData();
            return true;
        }

        // Saves Event mapping
        protected bool EvMapWriteFileData()
        {
            EvMapSaveProjectData(ProjectConfig.RootMapping);
            EvMapSaveLayerData();
            EvMapSaveMappingData();
            return true;
        }

        /// <summary>
        /// Rebuilds LayersList from scratch. Only layers that are present and have an event are
        /// written, each under LayerN, where N is the layer's numeric enum value; the Toggle flag
        /// goes in the same node.
        /// </summary>
        void EvMapSaveLayerData()
        {
            mgmtFile.ClearNode("LayersList");
            foreach (var entyKey in Layers.Keys)
            {
                if (Layers[entyKey] != null && Layers[entyKey].IsEmpty == false)
                {
                    WriteHidEvent(Layers[entyKey].Event, "LayersList/Layer" + ((uint)entyKey).ToString(),-1);
                    mgmtFile.WriteFile("LayersList/Layer" + ((uint)entyKey).ToString(), "Toggle", Layers[entyKey].Toggle);
                }
            }
        }

        /// <summary>
        /// Only layers with a holder are read. When no event was stored, ReadHidEvent returns a
        /// typeHid of Unknown and the layer's Event is set to null, which makes it empty.
        /// </summary>
        void EvMapLoadLayerData()
        {
            List<HidLayer.enLayers> layerList = new List<HidLayer.enLayers>(Layers.Keys);

            foreach (var entyKey in layerList)
            {
                if (Layers[entyKey] != null)
                {
                    Layers[entyKey].Toggle = Convert.ToBoolean(mgmtFile.ReadFile("LayersList/Layer" + ((uint)entyKey).ToString(), "Toggle", false));
                    HidEvent hdEntry = ReadHidEvent("LayersList/Layer" + ((uint)entyKey).ToString(),-1);
                    if (hdEntry.typeHid != HidEvent.enHidType.Unknown)
                        Layers[entyKey].Event = hdEntry;
                    else
                        Layers[entyKey].Event = null;
                }
            }

        }

        /// <summary>
        /// Rebuilds EventsList. Keys with no commands and keys that are null events are skipped,
        /// and i only grows for written entries, so the saved events are always numbered Event0 to
        /// EventN-1 without gaps, as the loader expects. Commands are written under the event's
        /// HidEvent node, inside Events.
        /// </summary>
        void EvMapSaveMappingData()
        {
            // clear previously stored data
            this.mgmtFile.ClearNode("EventsList");

            int i = 0, j;
            string path;

            foreach (HidEvent ev in EventMapping.Keys)
            {
                if (EventMapping[ev].Count == 0 || ev.IsNullEvent)
                    continue;

                path = ("EventsList/Event" + i.ToString());
                WriteHidEvent(ev, path,-1);

                for (j = 0; j < EventMapping[ev].Count; j++)
                    WriteHidCommand(EventMapping[ev][j], path + "/HidEvent/Events", j);
                i++;
            }
        }

        /// <summary>
        /// For each stored event that has commands, it reads the event, finds the existing key that
        /// compares equal, and appends the commands in order. If no key matches, for example
        /// because the device is not selected, those commands are dropped.
        /// </summary>
        void EvMapLoadMappingData()
        {
            HidEvent ev = new HidEvent();
            int _eventCount = this.mgmtFile.GetChildrenNumber("EventsList", ProjectConfig.RootName);
            for (int i = 0; i < _eventCount; i++)
            {
                string path = ("EventsList/Event" + i.ToString());
                int commandCount = this.mgmtFile.GetChildrenNumber(path + "/HidEvent/Events", ProjectConfig.RootName);
                // Events without commands are never saved, so a count of zero means there is
                // nothing to read.
                if (commandCount > 0) // if there is at least one command mapped to the specified event
                {
                    ev = ReadHidEvent(path, -1);

                    for (int j = 0; j < commandCount; j++)
                    {
                        foreach (HidEvent mev in EventMapping.Keys)
                        {
                            if (mev.CompareTo(ev) == 0)
                            {
                                EventMapping[mev].Add(ReadHidCommand(path + "/HidEvent/Events", j));
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the settings node from the current fields; the serials of the selected devices
        /// are joined with a space after each one.
        /// </summary>
        private void EvMapSaveProjectData(string path)
        {
            // clear previously stored data
            this.mgmtFile.ClearNode(path);

            string deviceSnList = "";

            this.mgmtFile.WriteFile(path, "CharGenRate", CharacterGenerateRate);

            // The keyboard layout is stored as its integer enum value and cast back on load.
            this.mgmtFile.WriteFile(path, "KeyboardLayout", (int)KeyboardLang);

            this.mgmtFile.WriteFile(path, "PulseEventTime", PulseEventTime);

            this.mgmtFile.WriteFile(path, "MouseSensitivity", MouseSensitivity);

            this.mgmtFile.WriteFile(path, "AdvancedConfiguration", this.IsAdvancedConfig);

            for (int i=0; i < SelectedDevices.Count;i++)
            {
                deviceSnList = deviceSnList + SelectedDevices[i].SerialNo.ToString() + " ";
            }
            deviceSnList.TrimEnd(' ');
            this.mgmtFile.WriteFile(path, "SelectedDevices", deviceSnList);
        }

        /// <summary>
        /// Restores the settings, using defaults where a value is missing, then selects each saved
        /// serial through SelectDevice; empty pieces from splitting are skipped, and a non-numeric
        /// piece makes Convert throw, which LoadFile catches.
        /// </summary>
        private void EvMapLoadProjectData(string path)
        {
            this.CharacterGenerateRate = this.mgmtFile.ReadFileInt(path, "CharGenRate", 40);
            this.KeyboardLang = (Parameters.KeyboardLayout)this.mgmtFile.ReadFileInt(path, "KeyboardLayout", Parameters.GetKeyboardSystemLayout());
            this.PulseEventTime = this.mgmtFile.ReadFileInt(path, "PulseEventTime", 10);
            this.MouseSensitivity = this.mgmtFile.ReadFileInt(path, "MouseSensitivity", 100);
            this.IsAdvancedConfig = Convert.ToBoolean(mgmtFile.ReadFile(path, "AdvancedConfiguration", false));
            string selectedDevices = this.mgmtFile.ReadFileString(path, "SelectedDevices", "");
            string[] selDevs = selectedDevices.Split(' ');
            int i;
            for (i = 0; i < selDevs.Length; i++)
            {
                if (selDevs[i] != "")
                    SelectDevice(Convert.ToUInt32(selDevs[i]));
            }
        }

        #endregion
        #region "axes mapping"

        public  void AxisMapClear()
        {
            AxesMapping.Clear();
        }

        // Add new axes into config
        public void AxisMapAddKeys(HidEventList hidAxes)
        {
            foreach (HidEvent axis in hidAxes)
            {
                HidEvent aux_axis = axis.Clone();

                if (!this.AxesMapping.ContainsKey(aux_axis))
                    AxesMapping.Add(aux_axis, new HidCommand());
            }
        }

        /// <summary>
        /// Uses clones as lookup keys, so the removal depends on HidEvent equality; the axis
        /// commands are dropped with the keys.
        /// </summary>
        public void AxisMapRemoveKeys(HidEventList hidAxes)
        {
            foreach (HidEvent axis in hidAxes)
            {
                 HidEvent aux_axis = axis.Clone();

                if (AxesMapping.ContainsKey(aux_axis))
                    AxesMapping.Remove(aux_axis);
            }
        }

        /// <summary>
        /// Returns null both for an unknown axis and for one whose mapping was removed.
        /// </summary>
        public HidCommand AxisMapGetCommand(HidEvent key)
        {
            if (!AxesMapping.ContainsKey(key))
                return null;

            return AxesMapping[key];
        }

        /// <summary>
        /// Only axes that already have a key can be assigned; any other key is ignored.
        /// </summary>
        public void AxisMapInsertEntry(HidEvent key, HidCommand cmd)
        {
            if (!AxesMapping.ContainsKey(key))
                return;

            // Replace the actual command in the mapping list with the new one
            AxesMapping[key] = cmd;
        }

        /// <summary>
        /// Sets the value to null instead of removing the key, so the axis stays known and can be
        /// assigned again, while saving skips it.
        /// </summary>
        public bool AxisMapRemoveEntry(HidEvent key, HidCommand cmd)
        {
            if (!AxesMapping.ContainsKey(key))
                return false;

            AxesMapping[key] = null;
            return true;
        }

        /// <summary>
        /// Matches with HidCommand.CompareTo and skips null entries; returns the first matching
        /// axis or null.
        /// </summary>
        public HidEvent AxisMapGetCommandKey(HidCommand cmd)
        {
            foreach (HidEvent axKey in AxesMapping.Keys)
            {
                    if (AxesMapping[axKey] != null && AxesMapping[axKey].CompareTo(cmd) == 0)
                        return axKey;
            }
            return null;
        }

        // Reads Axis mapping
        protected bool AxisMapReadFileData()
        {
            HidEvent axis = new HidEvent();

            int _eventCount = this.mgmtFile.GetChildrenNumber(ProjectConfig.RootAxis, ProjectConfig.RootName);
            for (int i = 0; i < _eventCount; i++)
            {
                axis = ReadHidEvent(ProjectConfig.RootAxis + "/Mapping" + i.ToString(),-1);
                foreach (HidEvent ev in AxesMapping.Keys)
                {
                    if (ev.CompareTo(axis) == 0)
                    {
                        AxesMapping[ev] = ReadHidCommand(ProjectConfig.RootAxis + "/Mapping" + i.ToString() + "/HidEvent",-1);
                        break;
                    }
                }
            }

            return true;
        }

        // Saves Axis mapping
        protected bool AxisMapWriteFileData()
        {
            // clear previously stored data
            this.mgmtFile.ClearNode(ProjectConfig.RootAxis);

            int i = 0;
            foreach (HidEvent ev in AxesMapping.Keys)
            {
                if (AxesMapping[ev] == null)
                    continue;

                WriteHidEvent(ev, ProjectConfig.RootAxis + "/Mapping" + i.ToString(),-1);
                WriteHidCommand(AxesMapping[ev], ProjectConfig.RootAxis + "/Mapping" + i.ToString() + "/HidEvent",-1);
                i++;
            }

            return true;
        }
        #endregion

        #region  imported events for the current project

        /// <summary>
        /// Stores the event that activates a layer together with its Toggle flag; a holder without
        /// an event counts as empty and is not saved.
        /// </summary>
        public class LayerHidEvent
        {
            public HidEvent Event;
            public bool Toggle;

            public bool IsEmpty
            {
                get
                {
                    if (Event == null)
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Loads the file into a separate temporary project with its own store, so the current
        /// project is not touched. If loading fails, an empty list is returned after LoadFile has
        /// shown its message. Otherwise the commands from every key are collected, including that
        /// file's own imported commands, and their layers are cleared before they are returned.
        /// </summary>
        public static List<HidCommand> ImportEventsFromFile(string filePath)
        {
            List<HidCommand> eventsList = new List<HidCommand>();
            ProjectConfig tmpProject = new ProjectConfig();
            if (tmpProject.LoadFile(filePath) == false)
                return eventsList;
            
            foreach (List<HidCommand> c in tmpProject.EventMapping.Values)
            {
                eventsList.AddRange(c);
            }

            foreach (HidCommand c in eventsList)
            {
                c.Layers.Clear();
            }

            return eventsList;
        }
        #endregion


    } // class ProjectConfig

} // namespace FastWizard
