using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ScriptEditor
{
    /// <summary>
    /// Static holder for the editor's settings and paths. Static fields initialize in textual
    /// order, so a field initializer may only rely on fields declared above it. Settings is
    /// loaded by the static initializer, because the EditorBox in ScriptEdit.xaml reads it during
    /// InitializeComponent, before Initialize runs.
    /// </summary>
    public static class Parameters
    {
        public class CDropSettings
        {
            public delegate void DropDelegate(string filePath);

            /// <summary>
            /// The handler that opens a file handed over by name, as a drop on the window does.
            /// </summary>
            public DropDelegate Drop = null;

            public void SetDropDelegate(DropDelegate dropDelegate)
            {
                Drop = dropDelegate;
            }
        }

        /// <summary>
        /// Editor settings, read from the settings file when created and written back by
        /// SaveData.
        /// </summary>
        public class CSettings
        {
            // Slots: 1 keywords, 2 and 3 comments, 4 strings, 5 characters, 6 digits, 7 text;
            // slot 0 is not used.
            public Color[] defaultColors = new Color[8] { Colors.White, Colors.DodgerBlue, Colors.LimeGreen, Colors.LimeGreen, Colors.Orange, Colors.Gold, Colors.Violet, Colors.White };
            public Color[] colors = new Color[8];
            public IHighlightingDefinition ColorHighlighting = null;

            public bool EditorShowLineNumbers = true;
            public bool EditorWrapText = false;
            public bool EditorShowEndOfLine = false;
            public bool EditorShowSpaces = false;
            public bool EditorShowTabs = false;
            public bool EditorConvertTabs = false;
            public bool EditorLoadLastFile = false;
            public bool ShowAutoComplete = true;
            public bool FilesAddIncludes = true;
            public bool ScriptRunningOnExit = false;
            public bool WindowIsMaximized = false;

            public uint EditorTabSize = 4;
            public uint EditorFontSize = 12;
            // Run time-out in milliseconds; the options show it in seconds of TimeoutSecond.
            public uint ScriptRunTimeout = 60000;
            public readonly uint TimeoutSecond = 1000;
            public readonly uint TimeoutMin = 1000;
            public readonly uint TimeoutMax = 3600000;

            public double WindowHeight = 600;
            public double WindowWidth = 800;
            public double FileListWidth = 200;
            public double OutputHeight = 150;

            public int RecentFilesLimit = 10;
            public List<string> RecentFiles = new List<string>();
            public List<string> FilesPathList = new List<string>();
            public string HotKeyCombination = "Ctrl+Shift+F12";
            public string EditorBackgroundImagePath = MakeFullPath("bg_main.png");

            private bool hotKeyEnabled = false;
            private FileMgmt mgmtFile;

            /// <summary>
            /// Setting it installs or removes the keyboard hook at once, even when the value does
            /// not change.
            /// </summary>
            public bool HotKeyEnabled
            {
                get
                {
                    return hotKeyEnabled;
                }
                set
                {
                    hotKeyEnabled = value;
                    if (hotKeyEnabled)
                        KeyHook.InstallHook();
                    else
                        KeyHook.UnInstallHook();
                }
            }

            public CSettings(FileMgmt mgmt)
            {
                mgmtFile = mgmt;
                ReadData();
            }

            public void ReadData()
            {
                WindowHeight = mgmtFile.ReadFileDouble(FileMgmt.HKEY_SIZES, "WindowHeight", WindowHeight);
                WindowWidth = mgmtFile.ReadFileDouble(FileMgmt.HKEY_SIZES, "WindowWidth", WindowWidth);
                FileListWidth = mgmtFile.ReadFileDouble(FileMgmt.HKEY_SIZES, "FileListWidth", FileListWidth);
                OutputHeight = mgmtFile.ReadFileDouble(FileMgmt.HKEY_SIZES, "OutputHeight", OutputHeight);
                WindowIsMaximized = mgmtFile.ReadFileBool(FileMgmt.HKEY_SIZES, "WindowIsMaximized", WindowIsMaximized);

                string editor = FileMgmt.HKEY_OPTIONS + "\\Editor";
                EditorShowLineNumbers = mgmtFile.ReadFileBool(editor, "ShowLineNumbers", EditorShowLineNumbers);
                EditorWrapText = mgmtFile.ReadFileBool(editor, "WrapText", EditorWrapText);
                EditorShowEndOfLine = mgmtFile.ReadFileBool(editor, "ShowEndOfLine", EditorShowEndOfLine);
                EditorShowSpaces = mgmtFile.ReadFileBool(editor, "ShowSpaces", EditorShowSpaces);
                EditorShowTabs = mgmtFile.ReadFileBool(editor, "ShowTabs", EditorShowTabs);
                EditorConvertTabs = mgmtFile.ReadFileBool(editor, "ConvertTabs", EditorConvertTabs);
                EditorLoadLastFile = mgmtFile.ReadFileBool(editor, "LoadLastFile", EditorLoadLastFile);
                ShowAutoComplete = mgmtFile.ReadFileBool(editor, "ShowAutoComplete", ShowAutoComplete);
                EditorTabSize = (uint)mgmtFile.ReadFileInt(editor, "TabSize", EditorTabSize);
                EditorFontSize = (uint)mgmtFile.ReadFileInt(editor, "FontSize", EditorFontSize);
                EditorBackgroundImagePath = mgmtFile.ReadFileString(editor, "BackgroundImage", EditorBackgroundImagePath);

                string script = FileMgmt.HKEY_OPTIONS + "\\Script";
                ScriptRunTimeout = (uint)mgmtFile.ReadFileInt(script, "RunTimeout", ScriptRunTimeout);
                FilesAddIncludes = mgmtFile.ReadFileBool(script, "FilesAddIncludes", FilesAddIncludes);
                ScriptRunningOnExit = mgmtFile.ReadFileBool(script, "ScriptRunningOnExit", ScriptRunningOnExit);
                // The field, not the property: the hook goes in when Initialize runs.
                hotKeyEnabled = mgmtFile.ReadFileBool(script, "HotKeyEnabled", hotKeyEnabled);
                HotKeyCombination = mgmtFile.ReadFileString(script, "HotKeyCombination", HotKeyCombination);

                // Colours are stored as "#AARRGGBB"; one that does not parse keeps its default.
                string colorsNode = FileMgmt.HKEY_OPTIONS + "\\Colors";
                colors[0] = defaultColors[0];
                for (int i = 1; i < colors.Length; i++)
                {
                    colors[i] = defaultColors[i];
                    try
                    {
                        colors[i] = (Color)ColorConverter.ConvertFromString(mgmtFile.ReadFileString(colorsNode, "Color" + i.ToString(), defaultColors[i].ToString()));
                    }
                    catch (Exception)
                    {
                    }
                }

                // A new store, with no options yet, starts with the current source directory.
                string folders = FileMgmt.HKEY_OPTIONS + "\\Folders";
                FilesPathList.Clear();
                foreach (string name in mgmtFile.GetChildrenNames(folders))
                    FilesPathList.Add(mgmtFile.ReadFileString(folders, name, ""));
                if (mgmtFile.GetChildrenNames(FileMgmt.HKEY_OPTIONS).Length == 0)
                    FilesPathList.Add(CurrentSourceDirIdentifier);

                RecentFilesLimit = mgmtFile.ReadFileInt(FileMgmt.HKEY_OPTIONS, "RecentFilesLimit", RecentFilesLimit);
                RecentFiles.Clear();
                foreach (string name in mgmtFile.GetChildrenNames(FileMgmt.HKEY_RECENT_FILES))
                    RecentFiles.Add(mgmtFile.ReadFileString(FileMgmt.HKEY_RECENT_FILES, name, ""));
            }

            public void SaveData()
            {
                // Writes nothing until the window has loaded.
                if (!AppInitialized)
                    return;

                mgmtFile.WriteFile(FileMgmt.HKEY_SIZES, "WindowHeight", WindowHeight);
                mgmtFile.WriteFile(FileMgmt.HKEY_SIZES, "WindowWidth", WindowWidth);
                mgmtFile.WriteFile(FileMgmt.HKEY_SIZES, "FileListWidth", FileListWidth);
                mgmtFile.WriteFile(FileMgmt.HKEY_SIZES, "OutputHeight", OutputHeight);
                mgmtFile.WriteFile(FileMgmt.HKEY_SIZES, "WindowIsMaximized", WindowIsMaximized);

                string editor = FileMgmt.HKEY_OPTIONS + "\\Editor";
                mgmtFile.WriteFile(editor, "ShowLineNumbers", EditorShowLineNumbers);
                mgmtFile.WriteFile(editor, "WrapText", EditorWrapText);
                mgmtFile.WriteFile(editor, "ShowEndOfLine", EditorShowEndOfLine);
                mgmtFile.WriteFile(editor, "ShowSpaces", EditorShowSpaces);
                mgmtFile.WriteFile(editor, "ShowTabs", EditorShowTabs);
                mgmtFile.WriteFile(editor, "ConvertTabs", EditorConvertTabs);
                mgmtFile.WriteFile(editor, "LoadLastFile", EditorLoadLastFile);
                mgmtFile.WriteFile(editor, "ShowAutoComplete", ShowAutoComplete);
                mgmtFile.WriteFile(editor, "TabSize", EditorTabSize);
                mgmtFile.WriteFile(editor, "FontSize", EditorFontSize);
                mgmtFile.WriteFile(editor, "BackgroundImage", EditorBackgroundImagePath);

                string script = FileMgmt.HKEY_OPTIONS + "\\Script";
                mgmtFile.WriteFile(script, "RunTimeout", ScriptRunTimeout);
                mgmtFile.WriteFile(script, "FilesAddIncludes", FilesAddIncludes);
                mgmtFile.WriteFile(script, "ScriptRunningOnExit", ScriptRunningOnExit);
                mgmtFile.WriteFile(script, "HotKeyEnabled", hotKeyEnabled);
                mgmtFile.WriteFile(script, "HotKeyCombination", HotKeyCombination);

                string colorsNode = FileMgmt.HKEY_OPTIONS + "\\Colors";
                for (int i = 1; i < colors.Length; i++)
                    mgmtFile.WriteFile(colorsNode, "Color" + i.ToString(), colors[i].ToString());

                // Lists are rewritten whole, renumbered from 0 in list order.
                string folders = FileMgmt.HKEY_OPTIONS + "\\Folders";
                mgmtFile.EraseChildNodes(folders);
                for (int i = 0; i < FilesPathList.Count; i++)
                    mgmtFile.WriteFile(folders, "Folder" + i.ToString(), FilesPathList[i]);

                mgmtFile.WriteFile(FileMgmt.HKEY_OPTIONS, "RecentFilesLimit", RecentFilesLimit);
                mgmtFile.EraseChildNodes(FileMgmt.HKEY_RECENT_FILES);
                for (int i = 0; i < RecentFiles.Count; i++)
                    mgmtFile.WriteFile(FileMgmt.HKEY_RECENT_FILES, "File" + i.ToString(), RecentFiles[i]);

                mgmtFile.FlushToDisk();
            }

            /// <summary>
            /// Builds ColorHighlighting from colors. Earlier rules win where matches start at the
            /// same place, so comments and strings hide the keywords and digits inside them.
            /// </summary>
            public void SetEditorHighlighting()
            {
                HighlightingDefinition def = new HighlightingDefinition();
                def.AddSpan(@"/\*", @"\*/", new HighlightingColor { Name = "Comment2", Foreground = colors[3] });
                def.AddRule(@"//.*", new HighlightingColor { Name = "Comment", Foreground = colors[2] });
                def.AddRule(@"""(?:[^""\\]|\\.)*""?", new HighlightingColor { Name = "String", Foreground = colors[4] });
                def.AddRule(@"'(?:[^'\\]|\\.)*'?", new HighlightingColor { Name = "Char", Foreground = colors[5] });
                def.AddKeywords(SyntaxProvider.GetKeyWords, new HighlightingColor { Name = "Keyword", Foreground = colors[1], FontWeight = FontWeights.Bold });
                def.AddRule(@"\b(?:0[xX][0-9a-fA-F]+|\d+(?:\.\d+)?)\b", new HighlightingColor { Name = "Digits", Foreground = colors[6] });
                ColorHighlighting = def;
            }

            /// <summary>
            /// The background image as a brush; a missing or unreadable image gives plain black.
            /// </summary>
            public Brush GetEditorBackground()
            {
                try
                {
                    if (File.Exists(EditorBackgroundImagePath))
                        return new ImageBrush(new BitmapImage(new Uri(EditorBackgroundImagePath)));
                }
                catch (Exception)
                {
                }
                return new SolidColorBrush(Colors.Black);
            }

            /// <summary>
            /// Puts path at the top of the recent files. A path already listed moves to the top
            /// only when update is true, otherwise it keeps its place. Returns true when the path
            /// is added or moved to the top; a path already first counts as moved.
            /// </summary>
            public bool RecentFileAdd(string path, bool update)
            {
                if (path == null || path == "")
                    return false;

                int index = RecentFiles.IndexOf(path);
                if (index >= 0 && !update)
                    return false;

                if (index >= 0)
                    RecentFiles.RemoveAt(index);
                RecentFiles.Insert(0, path);

                if (RecentFiles.Count > RecentFilesLimit)
                    RecentFiles.RemoveRange(RecentFilesLimit, RecentFiles.Count - RecentFilesLimit);
                return true;
            }
        }

        private static readonly string _exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// The program's folder, with a \ at the end.
        /// </summary>
        public static string ExePath { get { return _exePath + "\\"; } }

        private static readonly string _userPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\Garbenix\TARGET\";

        public static readonly string PathTARGETResources = MakeFullPath(@"resources\");
        public static readonly string CodeFileTemplate = PathTARGETResources + "CodeTemplate.tmc";

        /// <summary>
        /// Stands in the include folder list for the folder of the compiled file.
        /// </summary>
        public const string CurrentSourceDirIdentifier = ".";

        public static bool IsShuttingDown = false;
        public static bool AppInitialized = false;

        public static CDropSettings dropSettings = new CDropSettings();

        /// <summary>
        /// Declared before Settings, whose HotKeyEnabled setter uses it.
        /// </summary>
        public static KeyboardHook KeyHook = new KeyboardHook();

        private static FileMgmt _settingsFile = OpenSettingsFile();
        public static CSettings Settings = new CSettings(_settingsFile);

        private static FileMgmt OpenSettingsFile()
        {
            // The folder must exist before FileMgmt creates a missing settings file in it.
            if (Directory.Exists(_userPath) == false)
                Directory.CreateDirectory(_userPath);

            return new FileMgmt(_userPath + "ScriptEditorSettings.xml", false);
        }

        /// <summary>
        /// Runs on the window's thread, so the hook procedure runs there too.
        /// </summary>
        public static void Initialize()
        {
            if (Settings.HotKeyEnabled)
                KeyHook.InstallHook();
        }

        public static void Release()
        {
            SaveData();
            KeyHook.UnInstallHook();
        }

        public static void SaveData()
        {
            Settings.SaveData();
        }

        public static string MakeFullPath(string path)
        {
            // Rooted paths are returned unchanged; others are taken from the program's folder.
            if (Path.IsPathRooted(path))
                return path;

            return ExePath + path;
        }

        public static string GetResourceUri(string resPath)
        {
            return "pack://application:,,,/ScriptEditor;component" + resPath;
        }
    }
}
