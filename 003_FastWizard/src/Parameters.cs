/*
 * Holds process-wide state for the wizard in static fields: the install and per-user folder paths,
 * the script timeout, debug switches, the keyboard layout table, and the shared project, script,
 * command and controller objects. Static initializers run in textual order. The first use of the
 * class therefore fills the keyboard table and creates the user folders, and only then binds
 * Settings and GameAssociations to one settings file. ParametersInit runs at startup to bring up
 * the device service and the command dispatcher. SaveSettings writes both settings sections, but
 * only once AppInitialized is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Globalization;
using System.Reflection;
using FastControl;
using FastBasic;
using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using FastPlugins.FastControl;
using System.Security.Permissions;
using System.Security;

//Careful, don't use this namespace to limit around the library providers or configurators.
//Caution : before naming new constants/variables here, make sure they won't be seen from
//outside programs when they shouldn't - and the inverse too
namespace FastWizard
{
	public class Parameters
	{

		public const uint InvalidSerialNo = 0xFFFFFFFF; // INVALID_SERIALNO
		public const uint TimeoutResult = 1460;         // ERROR_TIMEOUT

		/// <summary>
		/// Script timeout in milliseconds, 60000 (60 s) by default. CSettings.ReadData replaces it
		/// with the stored ScriptTimeout, a "-T" debug string can also replace it, and
		/// CSettings.SaveData writes it back.
		/// </summary>
		public static uint WaitMs = 60000;

		public static Dictionary<int, KeyboardLayout> KbdLang = new Dictionary<int, KeyboardLayout>();
		/// <summary>
		/// Exists to run BuildKeyboardLayout during static initialization. It must stay below
		/// KbdLang, or the dictionary would still be null when the method fills it.
		/// </summary>
		private static int initKbd = BuildKeyboardLayout();

		/// <summary>
		/// Switches that change GUI and 3D view behaviour for debugging. Each starts off, and
		/// CheckEasterEgg turns them on.
		/// </summary>
		public class CDebugging
		{
			public bool DebugEnabled = false;
			public bool Messages = false;
			public bool AllowServiceError = false;
			public bool Tracing = false;
			public bool Show3DTransform = false;
			public bool Show3DWireframe = false;
			public bool Remove3DNormals = false;

			/// <summary>
			/// for debugging the gui
			/// </summary>
			/// <param name="str"></param>
			/// <returns></returns>
			public bool CheckEasterEgg(string str)
			{
				// Matching ignores case because the input is upper-cased first. A recognised
				// keyword sets its flag and returns true; any other string returns false and
				// changes nothing.
				str = str.ToUpper();
				if (str == "NOSERVICE")
				{
					AllowServiceError = true;
					return true;
				}
				else if (str == "DEBUG")
				{
					DebugEnabled = true;
					return true;
				}
				else if (str == "MESSAGES")
				{
					Messages = true;
					return true;
				}
				else if (str == "TRACE")
				{
					Tracing = true;
					return true;
				}
				else if (str == "3DSHOW")
				{
					Show3DTransform = true;
					return true;
				}
				else if (str == "3DWIREFRAME")
				{
					Show3DWireframe = true;
					return true;
				}
				else if (str == "3DNONORMALS")
				{
					Remove3DNormals = true;
					return true;
				}
				else if (str.StartsWith("-T"))
				{
					// TrimStart removes every leading '-' and 'T', not only the prefix, so
					// "-T5000" and "-TT5000" both become "5000". If the rest is not a valid uint,
					// the exception is swallowed, WaitMs keeps its value and the string still
					// counts as recognised.
					str = str.TrimStart("-T".ToCharArray());
					try
					{
						Parameters.WaitMs = Convert.ToUInt32(str);
					}
					catch (Exception)
					{
					}
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Reads and writes the script timeout, the two default browse folders and the newest-first
		/// list of recent configuration files, all in the settings file given to the constructor.
		/// </summary>
		public class CSettings : IRegData
		{
			public string ConfigFileLocation = "";
			public string GameFileLocation = "";
			public List<string> ConfigFilesList = new List<string>();
			public int ConfigFilesLimit = 50;

			public CSettings(ProjectFileMgmt mgmt)
				: base(mgmt)
			{
			}

			public override void ReadData()
			{
				// The current WaitMs is the default, so a missing key keeps 60000 ms; the stored
				// int is cast to uint.
				WaitMs = (uint)mgmtFile.ReadFileInt("ScriptSettings", "ScriptTimeout", WaitMs);

				ConfigFileLocation = mgmtFile.ReadFileString("FileLocationSettings", "ConfigFileLocation", "C:\\");
				GameFileLocation = mgmtFile.ReadFileString("FileLocationSettings", "GameFileLocation", "C:\\");

				ConfigFilesLimit = mgmtFile.ReadFileInt("ConfigFilesList", "ConfigFilesLimit", 50);
				int filesNumber = mgmtFile.ReadFileInt("ConfigFilesList", "FilesNumber", 0);

				// Entries are read as ConfigFile0, ConfigFile1 and so on up to FilesNumber. Empty
				// paths and files that no longer exist are skipped and the rest are appended, so
				// the list can come back shorter than FilesNumber.
				for (int i = 0; i < filesNumber; i++)
				{
					string config = mgmtFile.ReadFileString("ConfigFilesList", "ConfigFile" + i.ToString(), "");
					if (config != "" && File.Exists(config))
						ConfigFilesList.Add(config);
				}
			}

			public override void SaveData()
			{
				// Nothing is written until AppInitialized is true, so values from an unfinished
				// start are not stored.
				if (!AppInitialized)
					return;

				// Both nodes are emptied first so that entries beyond the new FilesNumber do not
				// remain. FileLocationSettings is not cleared; its two keys are simply
				// overwritten.
				mgmtFile.ClearNode("ConfigFilesList");
				mgmtFile.ClearNode("ScriptSettings");

				mgmtFile.WriteFile("ScriptSettings", "ScriptTimeout", WaitMs);

				mgmtFile.WriteFile("FileLocationSettings", "ConfigFileLocation", ConfigFileLocation);
				mgmtFile.WriteFile("FileLocationSettings", "GameFileLocation", GameFileLocation);

				mgmtFile.WriteFile("ConfigFilesList", "ConfigFilesLimit", ConfigFilesLimit);
				mgmtFile.WriteFile("ConfigFilesList", "FilesNumber", ConfigFilesList.Count);
				for (int i = 0; i < ConfigFilesList.Count; i++)
				{
					mgmtFile.WriteFile("ConfigFilesList", "ConfigFile" + i.ToString(), ConfigFilesList[i]);
				}

				mgmtFile.FlushToDisk();
			}

			/// <summary>
			/// Keeps the list newest first: a new path goes to index 0 and the tail beyond
			/// ConfigFilesLimit is cut. For example, with a limit of 50 and 51 entries, the entry
			/// at index 50 is removed. A path already in the list stays where it is, and the method
			/// returns true in every case.
			/// </summary>
			public bool AddConfigFileToList(string path)
			{
				if (!ConfigFilesList.Contains(path))
				{
					ConfigFilesList.Insert(0, path);

					if (ConfigFilesList.Count > ConfigFilesLimit)
						ConfigFilesList.RemoveRange(ConfigFilesLimit, ConfigFilesList.Count - ConfigFilesLimit);
				}

				return true;
			}

			/// <summary>
			/// Takes indexes into ConfigFilesList and sorts and reverses the caller's list in
			/// place.
			/// </summary>
			public void RemoveBadConfigFileEntries(List<int> indexes)
			{
				// From the highest index down, so each removal leaves the lower indexes in place.
				indexes.Sort();
				indexes.Reverse();
				foreach (int index in indexes)
				{
					ConfigFilesList.RemoveAt(index);
				}
			}
		}

		/// <summary>
		/// Keeps the game-to-configuration associations newest first, plus the one added last as
		/// currentAssociation, under the GameConfigAssociations node of the shared settings file.
		/// </summary>
		public class CGameAssociations : IRegData
		{
			public AssociationData currentAssociation = null;
			protected List<AssociationData> _associationsList = new List<AssociationData>();

			public CGameAssociations(ProjectFileMgmt mgmt)
				: base(mgmt)
			{
			}

			public override void ReadData()
			{
				// The child count and the child names are read separately and paired by position.
				// Each named child is parsed into one AssociationData, which is appended to the
				// list.
				int childrenNumber = mgmtFile.GetChildrenNumber("GameConfigAssociations", "TargetSettings");
				string[] names = mgmtFile.GetChildrenNames("GameConfigAssociations");
				for (int i = 0; i < childrenNumber; i++)
				{
					AssociationData data = new AssociationData();
					data.ReadAssociation(mgmtFile, names[i]);
					_associationsList.Add(data);
				}
			}

			public override void SaveData()
			{
				if (!AppInitialized)
					return;

				// The node is rebuilt from scratch and the children are renamed Game1, Game2 and
				// so on in list order, so stored names follow the current order rather than the
				// names that were read.
				mgmtFile.ClearNode("GameConfigAssociations");

				for (int i = 0; i < _associationsList.Count; i++)
				{
					_associationsList[i].WriteAssociation(mgmtFile, "Game" + (i + 1).ToString());
				}

				mgmtFile.FlushToDisk();
			}

			public void AddAssociation(string gamePath, string gameParameters, string gameWorkingDir, string configPath, string assocName)
			{
				AssociationData data = new AssociationData();
				data.GamePath = gamePath;
				data.GameWorkingDir = gameWorkingDir;
				data.GameParameters = gameParameters;
				data.ConfigurationPath = configPath;
				data.AssociationName = assocName;

				// The new association goes first and becomes current. No check is made for an
				// existing one with the same name.
				_associationsList.Insert(0, data);
				currentAssociation = data;
			}

			public void RemoveAsscociation(AssociationData data)
			{
				// Matches by AssociationName and removes only the first match. The break is needed
				// because continuing a foreach after Remove makes the enumerator throw.
				// currentAssociation is left unchanged.
				foreach (AssociationData association in _associationsList)
				{
					if (association.AssociationName == data.AssociationName)
					{
						_associationsList.Remove(association);
						break;
					}
				}
			}

			/// <summary>
			/// Returns the live list, so changes callers make to it are what SaveData writes.
			/// </summary>
			public List<AssociationData> AssociationsList
			{
				get { return _associationsList; }
			}
		}

		public enum KeyboardLayout
		{
			QWERTY = 0,
			AZERTY,
			QWERTZ
		}

		// debugging strings
		public static CDebugging Debugging = new CDebugging();

		// Paths settings
		private static readonly string _exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		/// <summary>
		/// Get exe path with a \ at end. Never use a raw "ExePath + " + "/" + "textfile" and prefer to use "ExePath + textfile".
		/// We should protect this var but we don't have the time :)
		/// </summary>
		public static string ExePath { get { return _exePath + "\\"; } }

		/// <summary>
		/// In a 32-bit process this is ExePath. In a 64-bit process a trailing "x64\" in any case
		/// is removed, so "D:\Tool\x64\" becomes "D:\Tool\" and both builds resolve MakeFullPath
		/// against the same folder.
		/// </summary>
		public static string AppFolder
		{
			get
			{
				if (IntPtr.Size == 4)
					return ExePath; //x86

				string _x64Path = @"x64\";
				string res = ExePath;
				if (res.EndsWith(_x64Path, StringComparison.CurrentCultureIgnoreCase))
					res = res.Remove(res.LastIndexOf(_x64Path, StringComparison.CurrentCultureIgnoreCase), _x64Path.Length);
				return res;
			}
		}
		public static string GetResourceUri(string resPath)
		{
			return "pack://application:,,,/TARGETGUI;component" + resPath;
		}

		private static readonly string _userPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Garbenix\TARGET";
		/// <summary>
		/// Get user path with a \ at end. Never use a raw "UserPath + " + "/" + "textfile" and prefer to use "UserPath + textfile".
		/// We should protect this var but we don't have the time :)
		/// </summary>
		public static string UserPath { get { return _userPath + "\\"; } }

		/// <summary>
		/// Static initializers run top to bottom, so this line must stay below _userPath.
		/// </summary>
		private static string _userScriptsPath = UserPath + @"Scripts\";
		public static string UserScriptsPath { get { return _userScriptsPath; } }

		/// <summary>
		/// Built through AppFolder, so it points at the Projects folder beside the executable, one
		/// level up from an x64 subfolder.
		/// </summary>
		private static string _stockFolderPath = MakeFullPath("Projects");
		public static List<string> StockFilesList = new List<string>();

		// configuration Files
		public static readonly string FileExtProject = ".fcf";
		public static readonly string FileExtDeviceConfig = ".dev";

		public static string ScriptsPath = MakeFullPath("Scripts");
		public static readonly string PathDevCfgFolder = MakeFullPath(@"DevCfg\");
		public static readonly string PathDevCfgGeneric = PathDevCfgFolder + "generic" + FileExtDeviceConfig;

		public static readonly string PathTARGETResources = MakeFullPath(@"resources\");

		public static readonly string FileExtEvents = ".fevents";

		public static readonly string PathSettingsFile = MakeUserPath("TargetSettings.xml");

		/// <summary>
		/// Creates the user folder and its Scripts subfolder when they are missing. It is called
		/// from a static initializer, so it runs on the first use of Parameters. Exceptions from
		/// CreateDirectory are not caught, and the result is true in every case.
		/// </summary>
		public static bool CreateUserPaths()
		{
			if (Directory.Exists(UserPath) == false)
				Directory.CreateDirectory(UserPath);

			if (Directory.Exists(UserScriptsPath) == false)
				Directory.CreateDirectory(UserScriptsPath);

			return true;
		}

		/// <summary>
		/// Returns at once after the first call. If the device service fails to start, an error box
		/// is shown and the application is asked to exit with code 1. The method still sets
		/// Initialized and returns true in that case, so IsShuttingDown is what tells the two
		/// outcomes apart.
		/// </summary>
		public static bool ParametersInit()
		{
			if (Initialized)
				return true;

			if (Directory.Exists(UserPath) == false)
				Directory.CreateDirectory(UserPath);

			if (Directory.Exists(UserScriptsPath) == false)
				Directory.CreateDirectory(UserScriptsPath);

			// Check if the TMServiceControl.dll is here
			uint hr = TmServiceControl.TmSCInitializeControl();

			// The NOSERVICE debug string sets AllowServiceError, which skips this branch so the
			// GUI runs without the service.
			if (hr != 0 && Debugging.AllowServiceError == false)
			{
				string errorString;
				TmServiceControl.TmSCHelpGetHresultStringEx(hr, out errorString);

				// The result code is shown as eight hex digits, followed by the service's own
				// description when it supplies one. Only the default message includes these
				// details.
				string errorCode = "\n\n" + FastBasic.Properties.Resources.ids_se_ErrorCode_Text + " " + string.Format("0x{0:X8}", hr);

				if (errorString != null && errorString.Length > 0)
					errorCode += "\n" + FastBasic.Properties.Resources.ids_se_ErrorInfo_Text + " " + errorString;

				string message;
				switch (hr)
				{
					case (int)HR.TM_E_DEVICENOTREADY:
						message = FastBasic.Properties.Resources.ids_se_Error1_1Message_Text + "\n\n" + FastBasic.Properties.Resources.ids_se_Error1_2Message_Text;
						break;

					case (int)HR.TM_E_FALCODEVICENOSUPPORT:
					case (int)HR.TM_E_DEVICENOTOPEN:
					case (int)HR.TM_E_DEVICEOPENERROR:
						message = FastBasic.Properties.Resources.ids_se_Error2_1Message_Text + "\n\n" + FastBasic.Properties.Resources.ids_se_Error2_2Message_Text;
						break;

					case (int)HR.HR_E_DELLCUSTOMACTIONNOTEXIST:
						message = FastBasic.Properties.Resources.ids_se_Error3Message_Text;
						break;

					default:
						message = FastBasic.Properties.Resources.ids_se_Error4_1Message_Text + "\n\n" + FastBasic.Properties.Resources.ids_se_Error4_2Message_Text;
						message = message + errorCode;
						break;
				}

				FastMessageBox.Show(TargetLauncher.AppWindow, message, FastBasic.Properties.Resources.ids_se_ErrorTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
				IsShuttingDown = true;
				System.Windows.Application.Current.Shutdown(1);
				Initialized = true;
				return true;
			}

			// Commands is initialized before Initialized is set and before Controllers.Update
			// runs.
			Commands.Initialize();
			Initialized = true;

			Controllers.Update();

			return true;
		}

		public static bool IsShuttingDown = false;
		public static bool Initialized = false;
		public static bool DebugMode = false;

		public static double AxisMappingCameraZoomExtension = 1;

		protected static HIDControllers _Controllers = new HIDControllers();
		public static HIDControllers Controllers
		{
			get { return _Controllers; }
			set { _Controllers = value; }
		}

		protected static ProjectConfig _Project = new ProjectConfig();
		public static ProjectConfig Project
		{
			get { return _Project; }
			// Assigning a project also replaces Script with a new ScriptMgmt bound to it, which
			// keeps the two paired. Assigning Script directly leaves Project unchanged.
			set
			{
				_Project = value;
				_Script = new ScriptMgmt(_Project);
			}
		}

		/// <summary>
		/// Initialized from _Project, which is declared above it, so it starts bound to the default
		/// project.
		/// </summary>
		protected static ScriptMgmt _Script = new ScriptMgmt(_Project);
		public static ScriptMgmt Script
		{
			get { return _Script; }
			set
			{
				_Script = value;
			}
		}

		protected static CommandsDispatcher _Commands = new CommandsDispatcher();
		public static CommandsDispatcher Commands
		{
			get { return _Commands; }
			set { _Commands = value; }
		}

		/// <summary>
		/// Makes sure the user folders exist before the settings file object below is created.
		/// </summary>
		private static bool UserPathsInitialize = CreateUserPaths(); //Must be after the path variables declaration

		/// <summary>
		/// Both settings sections share this one ProjectFileMgmt, so either section's FlushToDisk
		/// writes the whole file.
		/// </summary>
		private static ProjectFileMgmt _settingsFile = new ProjectFileMgmt("TargetSettings", PathSettingsFile, false);
		public static CSettings Settings = new CSettings(_settingsFile);
		public static CGameAssociations GameAssociations = new CGameAssociations(_settingsFile);
		/// <summary>
		/// While this is false, SaveSettings and both SaveData methods write nothing.
		/// </summary>
		public static bool AppInitialized = false;

		/// <summary>
		/// Fills the table that maps keyboard layout ids to layouts. Dictionary.Add throws on a
		/// repeated key, so a second call fails.
		/// </summary>
		public static int BuildKeyboardLayout()
		{
			KbdLang.Add(0x09, KeyboardLayout.QWERTY);
			KbdLang.Add(0x0c, KeyboardLayout.QWERTY);
			KbdLang.Add(0x07, KeyboardLayout.QWERTY);
			KbdLang.Add(0x0409, KeyboardLayout.QWERTY);

			KbdLang.Add(0x040c, KeyboardLayout.AZERTY);
			KbdLang.Add(0x0407, KeyboardLayout.QWERTZ);

			return 1;
		}

		public static bool SaveSettings()
		{
			if (!AppInitialized)
				return false;

			Settings.SaveData();
			GameAssociations.SaveData();

			return true;
		}

		/// <summary>
		/// Returns the KeyboardLayoutId of the current UI culture, not of the active input
		/// language.
		/// </summary>
		public static int GetSystemLanguage()
		{
			CultureInfo ci = CultureInfo.CurrentUICulture;
			int nLang = ci.KeyboardLayoutId;
			string lang = ci.Name;
			return nLang;
		}

		protected static int GetKeyboardLanguage()
		{
			int nLang = System.Windows.Forms.InputLanguage.CurrentInputLanguage.Culture.KeyboardLayoutId;
			return nLang;
		}

		/// <summary>
		/// Keeps the low 10 bits: 0x040c &amp; 0x3ff = 0x0c, and 0x0807 &amp; 0x3ff = 0x07.
		/// </summary>
		protected static int GetKeyboardPrimaryLanguage(int lang)
		{
			return (lang & 0x3ff);
		}

		/// <summary>
		/// Tries the current input language's exact id, then its low 10 bits, then falls back to
		/// QWERTY. For example, 0x0407 matches directly and gives QWERTZ, while 0x0807 misses,
		/// reduces to 0x07 and gives QWERTY.
		/// </summary>
		public static KeyboardLayout GetKeyboardSystemLayout()
		{
			int nLang = GetKeyboardLanguage();
			if (KbdLang.ContainsKey(nLang))
				return KbdLang[nLang];

			nLang = GetKeyboardPrimaryLanguage(nLang);
			if (KbdLang.ContainsKey(nLang))
				return KbdLang[nLang];

			return KeyboardLayout.QWERTY;
		}

		/// <summary>
		/// Rooted paths are returned unchanged. Relative ones are appended to AppFolder, which
		/// already ends in a backslash.
		/// </summary>
		public static string MakeFullPath(string path)
		{
			string fullPath;

			if (Path.IsPathRooted(path))
				fullPath = path;
			else
				fullPath = Parameters.AppFolder + path;

			return fullPath;
		}

		public static string MakeUserPath(string path)
		{
			if (Path.IsPathRooted(path))
				return path;

			return Parameters.UserPath + path;
		}

		/// <summary>
		/// Appends the full path of each .fcf file in the Projects folder. Any exception, such as a
		/// missing folder, is swallowed and leaves the list as it was.
		/// </summary>
		public static void GetStockConfigFiles()
		{
			try
			{
				DirectoryInfo folder = new DirectoryInfo(_stockFolderPath);
				FileInfo[] files = folder.GetFiles("*.fcf");
				foreach (FileInfo file in files)
					StockFilesList.Add(file.FullName);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Empties the current project's file path and leaves the project's contents in memory.
		/// </summary>
		public static void ClearProjectPath()
		{
			Parameters.Project.filePath = "";
		}
	}
}
