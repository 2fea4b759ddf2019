/*
 * Runs a multi-file script editor window that talks to a native script service through
 * TmServiceControl. Open files live in crtFiles, the ItemsSource of FileList; each entry owns an
 * EditorBox placed in GridEditor, and FileList.SelectedIndex decides which file every command acts
 * on. Service messages arrive in ServiceMessageCallback, are queued by MessageArrived onto each
 * registered window's dispatcher, and reach MessageCallback, which buffers them for a 333 ms timer
 * that flushes the buffer into TextOutput. Compile and run go through two BackgroundWorkers: the
 * compile worker calls CompileScript, and its completion handler starts the run worker when
 * bRunAfterCompile is set. A second 333 ms timer polls the selected editor to refresh buttons,
 * title and caret position. On closing, ExitFSE settles unsaved files, then OnClosing clears the
 * native callback and releases the service.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Drawing.Printing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Xps;
using Microsoft.Win32;
using FastBasic;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using FastControl;
using System.Windows.Controls.Primitives;
using System.Reflection;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;


namespace ScriptEditor
{
    public partial class ScriptEdit : BasicWindow
    {
        #region for Widgit Device START
        /// <summary>
        /// Signature of the per-window handlers kept in NotificationHandlers; MessageArrived queues
        /// each one on its window's dispatcher with the message text and its type.
        /// </summary>
        public delegate void MessageCallbackDelegate(string message, FastControl.enTmOutputType_t type);

        /// <summary>
        /// Guards NotificationHandlers. RegisterDeviceCallback, RemoveDeviceCallback and
        /// MessageArrived each take it, so registration changes never overlap the enumeration in
        /// MessageArrived.
        /// </summary>
        protected ThreadLock hidDevLock = new ThreadLock();
        /// <summary>
        /// Pins the delegate handed to TmSCSetMessageCallback so the garbage collector keeps it
        /// while native code may still call it. OnClosing clears the native callback before freeing
        /// this handle.
        /// </summary>
        private GCHandle mess = new GCHandle();
        /// <summary>
        /// One handler per window; registering the same window again replaces its handler instead
        /// of adding a second entry.
        /// </summary>
        Dictionary<Window, MessageCallbackDelegate> NotificationHandlers = new Dictionary<Window, MessageCallbackDelegate>();
        /// <summary>
        /// Holds the handler passed to the most recent RegisterDeviceCallback call.
        /// </summary>
        public MessageCallbackDelegate message;

        /// <summary>
        /// Directory of the file last opened, saved or picked from the recent list; the save, open
        /// and recent-file handlers overwrite it.
        /// </summary>
        private string FolderPath = "";

        #endregion for Widgit Device END
        #region WINDOWS NAVIGATION AND APP PREFERENCES: START

        /// <summary>
        /// Character budget for MostRecentFile.ShortPath; ShortenPathname abbreviates any longer
        /// path to roughly this length.
        /// </summary>
        const int MaxPathLength = 50;
        const string MenuItemFormatOneToNine = "{0}:  {2}";
        const string MenuItemFormatTenPlus = "{0}:  {2}";

        /// <summary>
        /// The same Files instance that FileList displays, taken in the constructor. An index into
        /// crtFiles is therefore also a FileList index, which is why handlers index it with
        /// FileList.SelectedIndex.
        /// </summary>
        public Files crtFiles;
        /// <summary>
        /// Polls the selected editor every 333 ms in fileNotSavedTimer_Tick to keep buttons, title
        /// and the line/column status current.
        /// </summary>
        private static DispatcherTimer fileNotSavedTimer = null;
        /// <summary>
        /// Written by ExitFSE and read right after by OnClosing: Saved, NotSaved and Exit let the
        /// window close, Canceled keeps it open.
        /// </summary>
        enum enExitResults { Saved, NotSaved, Canceled, Exit };
        enExitResults enExit;


        //Compiler
        BackgroundWorker bwRunWorker = new BackgroundWorker();
        /// <summary>
        /// Runs compileDelegate with compileDelegateParam off the UI thread; its completion handler
        /// refreshes autocomplete lists and may start bwRunWorker.
        /// </summary>
        BackgroundWorker bwCompileWorker = new BackgroundWorker();
        /// <summary>
        /// The delegate and its argument are set on the UI thread just before RunWorkerAsync and
        /// read in DoWork, so they must be assigned before the worker starts.
        /// </summary>
        CompileCallbackDelegate compileDelegate = null;
        string compileDelegateParam;
        /// <summary>
        /// Set by the compile completion handler before it starts bwRunWorker; bwRunWorker_DoWork
        /// calls it.
        /// </summary>
        RunCallbackDelegate runDelegate = null;
        string runDelegateParam;
        /// <summary>
        /// Points to StopScript; the keyboard hook and a failed run queue it through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        StopCallbackDelegate stopDelegate = null;
        delegate bool CompileCallbackDelegate(String param);
        delegate bool RunCallbackDelegate(String param);
        delegate void StopCallbackDelegate();
        public delegate string GetRecentItemTextDelegate(int index, string filepath);
        /// <summary>
        /// True while a run has been requested or is active. OnMenuToolsRun and a successful
        /// RunScript set it; StopScript and a failed RunScript clear it.
        /// </summary>
        bool bRun = false;
        /// <summary>
        /// Tells bwCompileWorker_RunWorkerCompleted to start the run worker. OnMenuToolsRun sets
        /// it, OnMenuToolsCompile clears it, and a failed compile clears it in DoWork before the
        /// completion handler reads it.
        /// </summary>
        bool bRunAfterCompile = false;
        /// <summary>
        /// Result of the last CompileScript call, written on the worker thread and read by the
        /// completion handler.
        /// </summary>
        bool bCompiled = false;

        //Output window
        string outText = "";
        /// <summary>
        /// Text waiting to be shown. AppendText only grows this string, and outputTextTimer_Tick
        /// moves it into TextOutput and into outText, which mirrors what the box already shows.
        /// </summary>
        string outTextAppend = "";
        /// <summary>
        /// Flushes outTextAppend into TextOutput every 333 ms.
        /// </summary>
        static DispatcherTimer outputTextTimer;
        /// <summary>
        /// True only while this code writes TextOutput itself, so OnOutputTextChanged lets those
        /// writes stand and undoes any other edit.
        /// </summary>
        bool bAllowOutputTextChange = false;
        /// <summary>
        /// Side result of LoadDocument: false when the file was missing or failed to load for any
        /// reason other than access denial. Each caller reads it right after the call.
        /// </summary>
        bool bFileExists = true;

        //Printing
        private PageSettings pageSettings;
        /// <summary>
        /// Both stay null until the user confirms the page setup dialog; PrintFile then uses
        /// pageSettings, and otherwise falls back to the printer's media size.
        /// </summary>
        private PrinterSettings printerSettings;

        #endregion WINDOWS NAVIGATION AND APP PREFERENCES: END
        #region DEFINE_COMMANDS START

        // Define a RoutedUICommand for Save.
        public static readonly RoutedCommand SaveCommand = new RoutedCommand("QATButtonSave", typeof(ScriptEdit));
        // Define a RoutedUICommand for Redo.
        public static readonly RoutedCommand RedoCommand = new RoutedCommand("QATButtonRedo", typeof(ScriptEdit));
        // Define a RoutedUICommand for Undo.
        public static readonly RoutedCommand UndoCommand = new RoutedCommand("QATButtonUndo", typeof(ScriptEdit));
        // Define a RoutedUICommand for Help.
        public static readonly RoutedCommand HelpCommand = new RoutedCommand("QATHelp", typeof(ScriptEdit));
        // Define a RoutedUICommand for  File New menu item.
        public static readonly RoutedCommand FileNewCommand = new RoutedCommand("MenuFileNew", typeof(ScriptEdit));
        // Define a RoutedUICommand for File Open menu item.
        public static readonly RoutedCommand FileOpenCommand = new RoutedCommand("MenuFileOpen", typeof(ScriptEdit));
        // Define a RoutedUICommand for File Save As menu item.
        public static readonly RoutedCommand FileSaveAsCommand = new RoutedCommand("MenuFileSaveAs", typeof(ScriptEdit));
        // Define a RoutedUICommand for File Close menu item.
        public static readonly RoutedCommand FileCloseCommand = new RoutedCommand("MenuFileClose", typeof(ScriptEdit));
        // Define a RoutedUICommand for Page Setup menu item.
        public static readonly RoutedCommand FilePageSetupCommand = new RoutedCommand("MenuFilePageSetup", typeof(ScriptEdit));
        // Define a RoutedUICommand for Edit Copy menu item.
        public static readonly RoutedCommand EditCopyCommand = new RoutedCommand("EditCopy", typeof(ScriptEdit));
        // Define a RoutedUICommand for Edit Paste menu item.
        public static readonly RoutedCommand EditPasteCommand = new RoutedCommand("EditPaste", typeof(ScriptEdit));
        // Define a RoutedUICommand for Edit Cut menu item.
        public static readonly RoutedCommand EditCutCommand = new RoutedCommand("EditCut", typeof(ScriptEdit));
        // Define a RoutedUICommand for Edit Find menu item.
        public static readonly RoutedCommand EditFindCommand = new RoutedCommand("EditFind", typeof(ScriptEdit));
        // Define a RoutedUICommand for compile menu item.
        public static readonly RoutedCommand CompileCommand = new RoutedCommand("Compile", typeof(ScriptEdit));
        // Define a RoutedUICommand for for tools menu item.
        public static readonly RoutedCommand RunCommand = new RoutedCommand("Run", typeof(ScriptEdit));
        // Define a RoutedUICommand for stop menu item.
        public static readonly RoutedCommand StopCommand = new RoutedCommand("Stop", typeof(ScriptEdit));
        // Define a RoutedUICommand for options menu item.
        public static readonly RoutedCommand OptionsCommand = new RoutedCommand("Options", typeof(ScriptEdit));
        // Define a RoutedUICommand for Device Analyzer menu item.
        public static readonly RoutedCommand DeviceAnalyzerCommand = new RoutedCommand("DeviceAnalyzer", typeof(ScriptEdit));
        // Define a RoutedUICommand for Event Tester menu item.
        public static readonly RoutedCommand EventTesterCommand = new RoutedCommand("EventTester", typeof(ScriptEdit));
        // Define a RoutedUICommand for File Exit menu item.
        public static readonly RoutedCommand FileExitCommand = new RoutedCommand("MenuFileExit", typeof(ScriptEdit));
        // Define a RoutedUICommand for File Print menu item.
        public static readonly RoutedCommand FilePrintCommand = new RoutedCommand("MenuFilePrint", typeof(ScriptEdit));
        // Define a RoutedUICommand switch to next file.
        public static readonly RoutedCommand SelectFileCommand = new RoutedCommand("SelectFile", typeof(ScriptEdit));
        // Define a RoutedUICommand switch to previous file.
        public static readonly RoutedCommand SelectPreviousFileCommand = new RoutedCommand("SelectPreviousFile", typeof(ScriptEdit));


        #endregion DEFINE_COMMANDS END
        #region CLASSES MOSTRECENTFILES START
        /// <summary>
        /// Observable list bound to MRUList, so Clear and Add calls show up in the control. Entries
        /// are numbered from 1 in list order.
        /// </summary>
        public class MostRecentFiles : System.Collections.ObjectModel.ObservableCollection<MostRecentFile>
        {
            public MostRecentFiles(List<string> fileNames)
            {
                for (int i = 0; i < fileNames.Count; ++i)
                    Add(new MostRecentFile(fileNames[i], i + 1));
            }

            /// <summary>
            /// Rebuilds the same instance instead of replacing it, so the existing binding sees the
            /// new order; AddRecentFile calls this after the settings list changes.
            /// </summary>
            public void ReSync(List<string> fileNames)
            {
                Clear();
                for (int i = 0; i < fileNames.Count; ++i)
                    Add(new MostRecentFile(fileNames[i], i + 1));
            }
        }

        /// <summary>
        /// One entry in the recent-files list: the full path for opening, plus a shortened,
        /// numbered form for display.
        /// </summary>
        public class MostRecentFile
        {
            /// <summary>
            /// Example: index 2 with a path that is already short gives DisplayName "2 " followed
            /// by the path unchanged.
            /// </summary>
            public MostRecentFile(string path, int index)
            {
                FullPath = path;
                ShortPath = ShortenPathname(path, MaxPathLength);
                DisplayName = index + " " + ShortPath;
            }

            /// <summary>
            /// Leaves FullPath, ShortPath and DisplayName null.
            /// </summary>
            public MostRecentFile()
            {
            }

            public string FullPath { get; set; }
            public string ShortPath { get; protected set; }
            public string DisplayName { get; protected set; }
            /// <summary>
            /// Anything that shows the entry as plain text therefore shows the numbered, shortened
            /// form.
            /// </summary>
            public override string ToString()
            {
                return DisplayName;
            }
            /// <summary>
            /// C:\foo\*\*\*\ ... \*\*\baz.txt
            /// </summary>
            private string ShortenPathname(string pathname, int maxLength)
            {
                // Paths within the budget come back unchanged, so with 50 a 50-character path is
                // never shortened.
                if (pathname.Length <= maxLength)
                    return pathname;

                // For a path such as C:\dir\file the root is "C:\" (three characters); longer
                // roots, such as a network share, get a separator appended so the remainder begins
                // at the first directory name.
                string root = Path.GetPathRoot(pathname);
                if (root.Length > 3)
                    root += Path.DirectorySeparatorChar;

                // Both separator kinds split the remainder; the last element is the file name and
                // the others are directories.
                string[] elements = pathname.Substring(root.Length).Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });

                // Index of the file-name element; every element before it is a directory.
                int filenameIndex = elements.GetLength(0) - 1;

                // Example: "C:\" followed by a single 60-character name has one element and is
                // handled here.
                if (elements.GetLength(0) == 1) // pathname is just a root and filename
                {
                    if (elements[0].Length > 5) // long filename
                    {
                        if ((root.Length + 6) >= maxLength) // pathname will be too long even with only 3 chars of filename 
                        {
                            return root + elements[0].Substring(0, 3) + "...";
                        }
                        else
                        {
                            // Keeps the first maxLength - 3 characters so the result with "..." is
                            // exactly maxLength; with 50 that is 47 characters plus the ellipsis.
                            return pathname.Substring(0, maxLength - 3) + "...";
                        }
                    }
                    else // pathname is too long simply because root is very long.  
                    {
                        return pathname;
                    }
                }
                else // more than just a root and filename
                {
                    // The 4 counts the "...\" that replaces the directories. Example: root "C:\"
                    // (3) and a 45-character file name give 3 + 4 + 45 = 52 > 50, so every
                    // directory is dropped.
                    if ((root.Length + 4 + elements[filenameIndex].Length) > maxLength) // can't have all directory names, but can we fit all of the filename?
                    {
                        // Every directory is replaced by this single placeholder.
                        root += @"...\";
                        int len = elements[filenameIndex].Length;
                        // File names under six characters are kept whole even if the result
                        // slightly exceeds the budget.
                        if (len < 6)
                        {
                            return root + elements[filenameIndex];
                        }
                        else
                        {
                            if ((root.Length + 6) >= maxLength) // really long filename?  take first three letters
                            {
                                len = 3;
                            }
                            else
                            {
                                // Example: root "C:\...\" is 7 characters, so len = 50 - 7 - 3 =
                                // 40 and the result is 7 + 40 + 3 = 50 characters.
                                len = maxLength - root.Length - 3;
                            }
                            return root + elements[filenameIndex].Substring(0, len) + "...";
                        }

                    }
                    else if (elements.GetLength(0) == 2)
                    {
                        // With exactly one directory before the file name, that directory becomes
                        // "...\" and the file name stays whole.
                        return root + @"...\" + elements[1];
                    }
                    else // can we squeeze in any directory names?
                    {
                        // The loop below finds the longest directory before the file name; on a
                        // tie the first one found is kept.
                        int len = 0;
                        int longestIndex = 0;
                        // first, find the longest directory name so we can always omit it in the case of overflow
                        for (int i = 0; i < filenameIndex; ++i)
                        {
                            if (elements[i].Length > len)
                            {
                                longestIndex = i;
                                len = elements[i].Length;
                            }
                        }

                        // Example: a 60-character path whose longest directory has 20 characters
                        // estimates 60 - 20 + 3 = 43, which fits 50, so the loop is skipped and
                        // only that directory is replaced.
                        int totalLength = pathname.Length - len + 3; // adding the extra three characters for the elipsis; removing the longest directory name
                        // Directories from suffix up to the file name are kept on the right of the
                        // ellipsis; directories before longestIndex are kept on the left.
                        int suffix = longestIndex + 1; // suffix is the second part, shortening from the right.

                        // shrink prefix and suffix windows until everything fits.  Tricky if the longest directory name is far to the right.
                        while (totalLength > maxLength)
                        {
                            if (longestIndex > 0)
                            {
                                totalLength -= elements[--longestIndex].Length - 1; // shrink prefix until it touches the longest directory name
                            }

                            if (totalLength <= maxLength)
                                break;

                            if (suffix < filenameIndex)
                            {
                                totalLength -= elements[suffix++].Length - 1; // shrink suffix until it touches the longest directory name
                            }

                            if ((longestIndex == 0) && (suffix == filenameIndex))
                                break;  // we've shrunk and shrunk until we can't shrink it any more.  Just take what we can.
                        }

                        // Rebuilds the path as root, the kept left directories, "...\", the kept
                        // right directories and the file name, using a backslash between parts.
                        for (int i = 0; i < longestIndex; ++i)
                            root += elements[i] + '\\';
                        root += @"...\";
                        for (int i = suffix; i < filenameIndex; ++i)
                            root += elements[i] + '\\';
                        return root + elements[filenameIndex];
                    }
                }
            }
        }

        #endregion CLASSES MOSTRECENTFILES END
        #region FORM LOAD, CLOSING START
        /// <summary>
        /// Commands are bound before the shutdown check, so they exist even if construction stops
        /// early. The native service is initialized before the callback is registered, and crtFiles
        /// is taken from FileList before anything that reads it.
        /// </summary>
        public ScriptEdit()
        {
            InitializeComponent();
            GridContent.Background =
                Parameters.Settings.GetEditorBackground();
            //Add the requests for the standard commands to the Commands' collection.
            CommandBindings.Add(new CommandBinding(SaveCommand, this.OnBnClickedSave));
            CommandBindings.Add(new CommandBinding(RedoCommand, this.OnBnClickedRedo));
            CommandBindings.Add(new CommandBinding(UndoCommand, this.OnBnClickedUndo));
            CommandBindings.Add(new CommandBinding(HelpCommand, this.OnBnClickedHelp));
            CommandBindings.Add(new CommandBinding(FileNewCommand, this.OnMenuFileNew));
            CommandBindings.Add(new CommandBinding(FileOpenCommand, this.OnMenuFileOpen));
            CommandBindings.Add(new CommandBinding(FileSaveAsCommand, this.OnMenuFileSaveAs));
            CommandBindings.Add(new CommandBinding(FileCloseCommand, this.OnMenuFileClose));
            CommandBindings.Add(new CommandBinding(FilePageSetupCommand, this.OnMenuFilepageSetup));
            CommandBindings.Add(new CommandBinding(EditCopyCommand, this.OnMenuEditCopy));
            CommandBindings.Add(new CommandBinding(EditPasteCommand, this.OnMenuEditPaste));
            CommandBindings.Add(new CommandBinding(EditCutCommand, this.OnMenuEditCut));
            CommandBindings.Add(new CommandBinding(EditFindCommand, this.OnMenuEditFind));
            CommandBindings.Add(new CommandBinding(CompileCommand, this.OnMenuToolsCompile));
            CommandBindings.Add(new CommandBinding(RunCommand, this.OnMenuToolsRun));
            CommandBindings.Add(new CommandBinding(StopCommand, this.OnMenuToolsStop));
            CommandBindings.Add(new CommandBinding(OptionsCommand, this.OnMenuToolsOptions));
            CommandBindings.Add(new CommandBinding(DeviceAnalyzerCommand, this.OnMenuToolsDeviceAnalyzer));
            CommandBindings.Add(new CommandBinding(EventTesterCommand, this.OnMenuToolsEventTester));
            CommandBindings.Add(new CommandBinding(FileExitCommand, this.OnMenuFileExit));
            CommandBindings.Add(new CommandBinding(FilePrintCommand, this.OnMenuFilePrint));
            CommandBindings.Add(new CommandBinding(SelectFileCommand, this.OnCtrlTab));
            CommandBindings.Add(new CommandBinding(SelectPreviousFileCommand, this.OnCtrlShiftTab));

            // During shutdown the constructor stops here, before touching the native service;
            // timers, workers and file loading are then never set up.
            if (App.IsShuttingDown)
                return;
            // Setup - Widget Device

            // DLL open connection
            uint ret = TmServiceControl.TmSCInitializeControl();
            // A nonzero result means initialization failed: the window builds a message, shows it,
            // and shuts the application down with exit code 1.
            if (ret != 0)
            {
                string strErrorInfo;
                TmServiceControl.TmSCHelpGetHresultStringEx(ret, out strErrorInfo);
                string strErrorDetails;
                // Example: a result of 0x1 is shown as "0x00000001", after the localized
                // error-code label.
                strErrorDetails = "\n\n" + FastBasic.Properties.Resources.ids_se_ErrorCode_Text + " " + string.Format("0x{0:X8}", ret);
                if (strErrorInfo != null && strErrorInfo.Length > 0)
                    strErrorDetails += "\n" + FastBasic.Properties.Resources.ids_se_ErrorInfo_Text + " " + strErrorInfo;

                string strErrorMessage;
                // The listed codes each pick one of three fixed resource messages. Any other code
                // gets a generic message with strErrorDetails appended, which holds the code and,
                // when the service returned one, its own description.
                switch (ret)
                {
                    case 0xE7:
                        strErrorMessage = FastBasic.Properties.Resources.ids_se_Error1_1Message_Text + "\n\n" + FastBasic.Properties.Resources.ids_se_Error1_2Message_Text;
                        break;
                    case 0x426:
                    case 0x427:
                    case 0x582:
                        {
                            strErrorMessage = FastBasic.Properties.Resources.ids_se_Error2_1Message_Text + "\n\n" + FastBasic.Properties.Resources.ids_se_Error2_2Message_Text;
                            break;
                        }
                    case 0x666:
                        {
                            strErrorMessage = FastBasic.Properties.Resources.ids_se_Error3Message_Text;
                            break;
                        }
                    default:
                        {
                            strErrorMessage = FastBasic.Properties.Resources.ids_se_Error4_1Message_Text + "\n\n" + FastBasic.Properties.Resources.ids_se_Error4_2Message_Text;
                            strErrorMessage += strErrorDetails;
                            break;
                        }
                }
                // The message is owned by the application's main window because this window is not
                // yet shown.
                FastMessageBox.Show(System.Windows.Application.Current.MainWindow, strErrorMessage, FastBasic.Properties.Resources.ids_se_ErrorTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                

                // The flag is set before Shutdown so other code can see the application is
                // closing; Shutdown(1) sets exit code 1, and the return skips the rest of setup.
                Parameters.IsShuttingDown = true;
                Application.Current.Shutdown(1);
                return;
            }

            //enable notification
            TmServiceControl.ServiceMessageCallbackDelegate cb_delegate = new TmServiceControl.ServiceMessageCallbackDelegate(ServiceMessageCallback);
            // The handle keeps the delegate reachable for as long as the native side may call it;
            // OnClosing frees it after unregistering.
            mess = GCHandle.Alloc(cb_delegate);
            TmServiceControl.TmSCSetMessageCallback(cb_delegate, IntPtr.Zero);

            // Registers this window's own handler, so each service message travels
            // ServiceMessageCallback, then MessageArrived, then MessageCallback on this window's
            // dispatcher.
            RegisterDeviceCallback(this, new MessageCallbackDelegate(MessageCallback));

            // A DispatcherTimer ticks on the UI thread, so the tick handler can touch controls
            // directly; setting IsEnabled to true starts it.
            fileNotSavedTimer = new DispatcherTimer();
            fileNotSavedTimer.Interval = new TimeSpan(0, 0, 0, 0, 333);
            fileNotSavedTimer.IsEnabled = true;
            fileNotSavedTimer.Tick += new EventHandler(fileNotSavedTimer_Tick);


            // Same 333 ms period as the other timer, so buffered output appears at most about a
            // third of a second after AppendText.
            outputTextTimer = new DispatcherTimer();
            outputTextTimer.Interval = new TimeSpan(0, 0, 0, 0, 333);
            outputTextTimer.IsEnabled = true;
            outputTextTimer.Tick += new EventHandler(outputTextTimer_Tick);


            // Initial status text; StopScript and a failed save during compile restore this same
            // text.
            StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem1_Text;

            // The as cast yields null if ItemsSource is not a Files instance, and nearly every
            // handler below dereferences crtFiles.
            crtFiles = FileList.ItemsSource as Files;

            Parameters.Initialize();

            // Restores the saved window size; OnClosing writes the size back.
            Height = Parameters.Settings.WindowHeight;
            Width = Parameters.Settings.WindowWidth;

            // The output box gets a one-item context menu whose handler, OnClearOutput, empties
            // the output.
            ContextMenu customContext = new ContextMenu();
            MenuItem item = new MenuItem();
            item.Header = FastBasic.Properties.Resources.ids_se_MenuItemHeader_Text;
            item.Click += new RoutedEventHandler(OnClearOutput);
            customContext.Items.Add(item);
            TextOutput.ContextMenu = customContext;

            // Both workers accept cancellation requests; OnMenuToolsRun calls CancelAsync on the
            // run worker when it is busy.
            bwCompileWorker.WorkerReportsProgress = true;
            bwCompileWorker.WorkerSupportsCancellation = true;
            bwCompileWorker.DoWork += new DoWorkEventHandler(bwCompileWorker_DoWork);
            bwCompileWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwCompileWorker_RunWorkerCompleted);

            bwRunWorker.WorkerReportsProgress = true;
            bwRunWorker.WorkerSupportsCancellation = true;
            bwRunWorker.DoWork += new DoWorkEventHandler(bwRunWorker_DoWork);
            bwRunWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwRunWorker_RunWorkerCompleted);
            // StopScript touches controls, so the keyboard hook and the run worker reach it
            // through this delegate and Dispatcher.BeginInvoke.
            stopDelegate = new StopCallbackDelegate(StopScript);
            // Files dropped through the shared drop settings are opened by DropFile, the same path
            // as a drop on this window.
            Parameters.dropSettings.SetDropDelegate(new Parameters.CDropSettings.DropDelegate(DropFile));

            UpdateScriptButtons();

            // If the service already has a script running or pending when the editor opens, the
            // status and bRun reflect that.
            if (IsScriptRunning || IsScriptPending)
            {
                bRun = true;
                StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem2_Text;

            }

            // A key combination detected by the shared keyboard hook stops the running script.
            Parameters.KeyHook.KeyCombinationDetected += new
                KeyboardHook.KeyboardHookEventHandler(kbHook_keyCombinationDetected);
            

            this.Drop += new DragEventHandler(ScriptEdit_Drop);
            this.DragOver += new DragEventHandler(ScriptEdit_DragOver);
            this.PreviewDragEnter += new DragEventHandler(ScriptEdit_PreviewDragEnter);

            // Files passed on the command line are opened first; the most recent file is then
            // opened as well when EditorLoadLastFile is on.
            this.OpenArgFile();

            if (Parameters.Settings.EditorLoadLastFile == true &&
                Parameters.Settings.RecentFiles.Count > 0)
            {
                LoadLastFile(Parameters.Settings.RecentFiles[0]);
            }
            // Sends the configured folder paths to the service, as OnMenuToolsOptions does again
            // after the options change.
            ApplyFoldersOptions();
            // The version label shows the executing assembly's version number.
            string VersionText = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            LabelVersion.Content = VersionText;
        }



        /// <summary>
        /// Opens one path into a new editor and selects it. Unlike the other open paths, it leaves
        /// the recent list and the read-only flags as they are.
        /// </summary>
        private void LoadLastFile(string path)
        {
            string strFile = System.IO.Path.GetFileName(path);
            EditorBox editor = new EditorBox();
            ApplyEditorSettings(editor);
            editor.IsSaved = true;
            editor.IsWriting = false;
            LoadDocument(path, editor);
            // When LoadDocument could not read the file, a second warning names the path and
            // nothing is added to the list.
            if (!bFileExists)
            {
                string message = FastBasic.Properties.Resources.ids_se_Error5_1Message_Text;
                message += " " + path + " " + FastBasic.Properties.Resources.ids_se_Error5_2Message_Text;
                FastMessageBox.Show(this, message, FastBasic.Properties.Resources.ids_se_ErrorTitle2_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                return;
            }
            // SetListItem appends the entry to crtFiles, the editor joins GridEditor, and
            // selecting the last index makes it current; OnFileListSelectionChanged then marks it
            // selected and sets the title.
            SetListItem(strFile, path, editor, true);
            GridEditor.Children.Add(editor);
            FileList.SelectedIndex = (FileList.Items.Count - 1);
        }


        public GetRecentItemTextDelegate GetRecentItemTextHandler { get; set; }
        /// <summary>
        /// Assigning OutputText also drops any text still waiting in outTextAppend, so messages not
        /// yet flushed are lost.
        /// </summary>
        private void OnClearOutput(object sender, RoutedEventArgs e)
        {
            OutputText = "";
            TextOutput.Text = OutputText;
        }

        /// <summary>
        /// Asks the service for its state; a pending script counts as running, so Stop is shown
        /// while it waits.
        /// </summary>
        private void UpdateScriptButtons()
        {
            bool bRunning;
            bRunning = (IsScriptRunning || IsScriptPending);
            UpdateScriptButtons(bRunning);
        }

        /// <summary>
        /// Picks the file that compile and run act on: the selected file if its extension is
        /// ".tmc", else the path ContainsOneCodeFile reports when it returns true, else null.
        /// </summary>
        private string GetFileToRun()
        {
            int FileListIndex = FileList.SelectedIndex;
            // With no selection, SelectedIndex is -1 and the method returns null.
            if (FileListIndex >= 0 && crtFiles.Count >= FileListIndex)
            {
                string path = crtFiles[FileListIndex].FilePath;

                string ext = System.IO.Path.GetExtension(path);
                // Path.GetExtension returns null for a null path, so a new file that has never
                // been saved gives null here and compile and run stay disabled.
                if (ext == null)
                    return null;
                // The comparison is case-sensitive: "main.tmc" matches, "MAIN.TMC" does not and
                // falls through to ContainsOneCodeFile.
                if (ext.CompareTo(".tmc") == 0)
                    return path;

                path = null;
                if (crtFiles.ContainsOneCodeFile(out path))
                {
                    return path;
                }
            }
            return null;
        }

        /// <summary>
        /// Compile and Run are allowed only when GetFileToRun finds a target; the tooltips then
        /// name that target, and otherwise keep their previous text.
        /// </summary>
        private void UpdateScriptButtons(bool bRunning)
        {
            bool bCompileOn = false;
            string filePath = GetFileToRun();
            bCompileOn = (filePath != null);
            if (filePath != null)
            {
                MenuCompile.ToolTip = FastBasic.Properties.Resources.ids_se_MenuCompile_ToolTip + " " + filePath;
                MenuRun.ToolTip = FastBasic.Properties.Resources.ids_se_MenuRun_ToolTip + " " + filePath;
            }

            UpdateScriptButtons(bRunning, bCompileOn);

        }

        /// <summary>
        /// Show run or stop button depending on script running
        /// </summary>
        /// <param name="bRunning"></param>
        private void UpdateScriptButtons(bool bRunning, bool? bCompileOn)
        {
            if (bRunning == true)
            {
                MenuRun.Visibility = Visibility.Collapsed;
                MenuStop.Visibility = Visibility.Visible;
                MenuCompile.IsEnabled = false;
            }
            else
            {
                MenuRun.Visibility = Visibility.Visible;
                MenuStop.Visibility = Visibility.Collapsed;
            }

            if (bCompileOn != null && bRunning == false)
            {
                MenuCompile.IsEnabled = (bool)bCompileOn;
                MenuRun.IsEnabled = (bool)bCompileOn;
            }
        }

        /// <summary>
        /// Relative paths from App.ArgFiles are skipped silently; missing files are skipped after
        /// LoadDocument has shown its warning.
        /// </summary>
        public void OpenArgFile()
        {
            if (App.ArgFiles.Count > 0)
            {
                foreach (string strFilePath in App.ArgFiles)
                {
                    if (System.IO.Path.IsPathRooted(strFilePath) == true)
                    {
                        string strFile = System.IO.Path.GetFileName(strFilePath);
                        EditorBox editor = new EditorBox();
                        ApplyEditorSettings(editor);
                        editor.IsSaved = true;
                        editor.IsWriting = false;

                        // get file content 
                        bool bOpenReadOnly = LoadDocument(strFilePath, editor);
                        if (bFileExists == false)
                            continue;

                        // add to the File List ListBox
                        SetListItem(strFile, strFilePath, editor, true);

                        // add editor
                        GridEditor.Children.Add(editor);
                        FileList.SelectedIndex = (FileList.Items.Count - 1);
                        // After the selection change, SelectedFileIndex points at the entry just
                        // added, so crtFiles[SelectedFileIndex] is the new file.
                        AddRecentFile(crtFiles[SelectedFileIndex].FilePath, true);

                        // LoadDocument returns true only for an access-denied failure; both the
                        // list entry and the editor are then marked read-only.
                        if (bOpenReadOnly == true)
                        {
                            crtFiles[SelectedFileIndex].IsReadOnly = true;
                            crtFiles[SelectedFileIndex].AssociatedEditor.IsReadOnly = true;
                        }
                        else
                            crtFiles[SelectedFileIndex].IsReadOnly = false;
                    }
                }
            }
        }

        /// <summary>
        /// Shows a drop as allowed only when the first dragged item is a rooted path to an existing
        /// file; Handled stops further processing of the event.
        /// </summary>
        private void ScriptEdit_PreviewDragEnter(object sender, DragEventArgs e)
        {
            var file = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (file == null || file[0] == null ||
             (System.IO.Path.IsPathRooted(file[0]) == false) ||
             (System.IO.File.Exists(file[0]) == false))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.All;
            }
            e.Handled = true;
        }


        /// <summary>
        /// Repeats the PreviewDragEnter check while the pointer moves, so the shown effect stays in
        /// step with the data.
        /// </summary>
        private void ScriptEdit_DragOver(object sender, DragEventArgs e)
        {

            var file = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (file == null || file[0] == null ||
             (System.IO.Path.IsPathRooted(file[0]) == false) ||
             (System.IO.File.Exists(file[0]) == false))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.All;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Only the first dropped path is opened; any further dropped files are ignored.
        /// </summary>
        private void ScriptEdit_Drop(object sender, DragEventArgs e)
        {
            // Note that you can have more than one file.
            var file = e.Data.GetData(DataFormats.FileDrop) as string[];

            if (file != null && file[0] != null && file[0] != "")
            {
                DropFile(file[0]);
            }
        }

        /// <summary>
        /// Opens a file path in a new editor, or selects its entry if the same path is already
        /// open. It is shared by window drops and drops forwarded through Parameters.dropSettings.
        /// </summary>
        public void DropFile(string filePath)
        {

            int i;
            // check if path exists and is not open already
            for (i = 0; i < crtFiles.Count; i++)
            {
                if (crtFiles[i].FilePath == null)
                {
                    break;
                }
                // An exact string match on the full path selects the existing entry, so a file is
                // not opened twice by the same path.
                if (crtFiles[i].FilePath.CompareTo(filePath) == 0)
                {
                    FileList.SelectedIndex = i;
                    return;
                }
            }

            string strFile = System.IO.Path.GetFileName(filePath);    


            EditorBox editor = new EditorBox();
            ApplyEditorSettings(editor);
            editor.IsSaved = true;
            editor.IsWriting = false;

            bool bOpenReadOnly = LoadDocument(filePath, editor);
            if (bFileExists == false)
                return;

            // add to the File List ListBox
            SetListItem(strFile, filePath, editor, true);

            // add editor
            GridEditor.Children.Add(editor);
            FileList.SelectedIndex = (FileList.Items.Count - 1);
            // The dropped file goes to the top of the recent list, the same as files opened from
            // the dialog.
            AddRecentFile(crtFiles[SelectedFileIndex].FilePath, true);

            if (bOpenReadOnly == true)
            {
                crtFiles[SelectedFileIndex].IsReadOnly = true;
                crtFiles[SelectedFileIndex].AssociatedEditor.IsReadOnly = true;
            }
            else
                crtFiles[SelectedFileIndex].IsReadOnly = false;

        }


        /// <summary>
        /// BeginInvoke queues StopScript on this window's dispatcher, so its UI work runs on the UI
        /// thread whichever thread raises the hook event.
        /// </summary>
        private void kbHook_keyCombinationDetected(KeyboardHook.KeyboardHookEventArgs e)
        {
            Dispatcher.BeginInvoke(stopDelegate);

        }

        /// <summary>
        /// Runs on the UI thread after compiling. A cancelled or failed worker returns at once,
        /// leaving the status text set when the compile started.
        /// </summary>
        private void bwCompileWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            if (e.Cancelled)
            {
                return;
            }
            if (e.Error != null)
            {

                return;
            }

            // add include files
            string folder = Path.GetDirectoryName(compileDelegateParam);
            // Opening the includes is optional; AddIncludeFiles skips files that are already
            // listed.
            if (Parameters.Settings.FilesAddIncludes == true)
                AddIncludeFiles(folder);

            // add function name to list
            AddFunctionsNameToAutoCplList();
            AddVariablesNameToAutoCplList();
            AddDefinesNameToAutoCplList();


            // On failure, the status shows the failure text and the buttons are refreshed; on
            // success, a line is added to the output and the status changes.
            if (bCompiled == false)
            {
                StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem3_Text;
                UpdateScriptButtons();

            }
            else
            {

                AppendTextLine(FastBasic.Properties.Resources.ids_se_AppendTextLine1_Text);

                StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem4_Text;
            }

            // Chains the run: the run worker gets the same path, but RunScript ignores it and runs
            // what the service last compiled.
            if (bRunAfterCompile == true)
            {
                runDelegateParam = compileDelegateParam;
                runDelegate = new RunCallbackDelegate(RunScript);
                // A start request still in progress is left to finish; starting the worker again
                // would throw.
                if (bwRunWorker.IsBusy == false)
                    bwRunWorker.RunWorkerAsync();


            }
        }

        /// <summary>
        /// Runs on a worker thread. Clearing bRunAfterCompile here on failure means the completion
        /// handler never starts a run after a failed compile.
        /// </summary>
        private void bwCompileWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            bCompiled = compileDelegate(compileDelegateParam);

            if (bCompiled == false)
            {
                bRunAfterCompile = false;
            }
        }

        /// <summary>
        /// RunScript starts the script asynchronously, so when this fires the script may still be
        /// running; UpdateScriptButtons asks the service for its real state.
        /// </summary>
        private void bwRunWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            UpdateScriptButtons();
        }

        /// <summary>
        /// A failed start queues StopScript on the dispatcher, so the status and buttons are reset
        /// on the UI thread.
        /// </summary>
        private void bwRunWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            bool bRunOK = runDelegate(runDelegateParam);
            if (bRunOK == false)
            {
                Dispatcher.BeginInvoke(stopDelegate);
            }
        }

        /// <summary>
        /// Called by the native service for each message; it only forwards to MessageArrived and
        /// returns 0 to the service.
        /// </summary>
        private int ServiceMessageCallback(IntPtr param, string message, FastControl.enTmOutputType_t type)
        {
            MessageArrived(message, type);
            return 0;
        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher. Status updates only refresh the buttons;
        /// every other message is added to the output buffer as it is, with no newline added.
        /// </summary>
        private void MessageCallback(string message, FastControl.enTmOutputType_t type)
        {
            switch (type)
            {
                case FastControl.enTmOutputType_t.msgNotifScriptStatusUpdate:
                    {
                        UpdateScriptButtons();
                        return;
                    }
                case FastControl.enTmOutputType_t.msgError:
                    {
                        if (message.Contains("Error") == false)
                            message = FastBasic.Properties.Resources.ids_se_AppendText2_Text + message;
                        break;
                    }
                case FastControl.enTmOutputType_t.msgErrorCompile:
                    {
                        if (message.Contains("Error") == false)
                            message = FastBasic.Properties.Resources.ids_se_AppendText3_Text + message;
                        break;
                    }
            }
            AppendText(message);
        }

        #endregion FORM LOAD, CLOSING END
        #region DEVICE SETTINGS START
        /// <summary>
        /// Devices
        /// </summary>
        /// <param name="wnd"></param>
        /// <param name="messageCb"></param>
        public void RegisterDeviceCallback(Window wnd, MessageCallbackDelegate messageCb)
        {
            message = messageCb;

            hidDevLock.Lock("RegisterDeviceCallback");

            if (!NotificationHandlers.ContainsKey(wnd))
            {
                NotificationHandlers.Add(wnd, message);
            }
            else
                NotificationHandlers[wnd] = message;
            

            hidDevLock.UnLock();
        }

        /// <summary>
        /// Removing a window that was never registered does nothing.
        /// </summary>
        public void RemoveDeviceCallback(Window wnd)
        {
            hidDevLock.Lock("RemoveDeviceCallback");

            NotificationHandlers.Remove(wnd);

            hidDevLock.UnLock();
        }

        /// <summary>
        /// Under the lock, queues each non-null handler on its own window's dispatcher at Normal
        /// priority. BeginInvoke returns at once, so the lock covers only the queuing and not the
        /// handlers; the result is always 0.
        /// </summary>
        public UInt32 MessageArrived(string message, FastControl.enTmOutputType_t type)
        {
            hidDevLock.Lock("MessageArrived");

            foreach (Window wnd in NotificationHandlers.Keys)
            {
                if (NotificationHandlers[wnd] != null)
                {
                    // The handler receives the message text and the type as its two arguments when
                    // the dispatcher runs it.
                    wnd.Dispatcher.BeginInvoke(DispatcherPriority.Normal, NotificationHandlers[wnd], message, new Object[] { type });
                }
            }

            hidDevLock.UnLock();

            return 0;
        }

        #endregion DEVICE SETTINGS END
        #region APP FUNCTIONS. START

        #region EDITOR TABBAR EVENTS START

        /// <summary>
        /// Splitter drags need no handling here; OnClosing reads the resulting column width and row
        /// height.
        /// </summary>
        private void OnDragDeltaSpliterEdit(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
        }

        private void OnDragDeltaSpliterOut(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
        }

        /// <summary>
        /// Polling step: with files open, it enables file commands, mirrors the editor's saved
        /// state into the list entry, refreshes edit commands, and updates title and caret
        /// position. With no files, it disables every file, edit, compile and run command.
        /// </summary>
        private void fileNotSavedTimer_Tick(object sender, EventArgs e)
        {
            if (crtFiles.Count > 0)
            {
                BtnClose.IsEnabled = true;
                BtnSave.IsEnabled = true;
                BtnSaveAs.IsEnabled = true;
                MenuFind.IsEnabled = true;
                QABtnSave.IsEnabled = true;

                // After the first file is closed the selection is -1, so the first file is
                // selected before the indexing below.
                if (SelectedFileIndex == -1)
                {
                    FileList.SelectedIndex = 0;
                }

                // The list entry's IsSaved follows the editor each tick; the entry's TextNotSaved
                // is then used in the title below.
                if (crtFiles[SelectedFileIndex].AssociatedEditor.IsSaved == false)
                {
                    crtFiles[SelectedFileIndex].IsSaved = false;
                }
                else
                {
                    crtFiles[SelectedFileIndex].IsSaved = true;
                }

                // Undo, redo, copy, cut and paste are refreshed only while the selected editor is
                // visible; otherwise they keep their last state.
                if (crtFiles[SelectedFileIndex].AssociatedEditor != null && crtFiles[SelectedFileIndex].AssociatedEditor.IsVisible == true)
                {
                    if (crtFiles[SelectedFileIndex].AssociatedEditor.CanUndo == true)
                    {
                        MenuUndo.IsEnabled = true;
                        QABtnUndo.IsEnabled = true;
                    }
                    else
                    {
                        MenuUndo.IsEnabled = false;
                        QABtnUndo.IsEnabled = false;
                    }
                    if (crtFiles[SelectedFileIndex].AssociatedEditor.CanRedo == true)
                    {
                        MenuRedo.IsEnabled = true;
                        QABtnRedo.IsEnabled = true;
                    }
                    else
                    {
                        MenuRedo.IsEnabled = false;
                        QABtnRedo.IsEnabled = false;
                    }
                    if (crtFiles[SelectedFileIndex].AssociatedEditor.SelectedText.CompareTo(string.Empty) != 0)
                    {
                        MenuCopy.IsEnabled = true;
                        MenuCut.IsEnabled = true;
                    }
                    else
                    {
                        MenuCopy.IsEnabled = false;
                        MenuCut.IsEnabled = false;
                    }
                    // Paste is enabled only while the clipboard holds text.
                    if (Clipboard.ContainsText(TextDataFormat.Text) == true)
                    {
                        MenuPaste.IsEnabled = true;
                    }
                    else
                    {
                        MenuPaste.IsEnabled = false;
                    }
                }
                // The title is assigned only when it differs, so a tick without changes does not
                // touch the window.
                string crtTitle = crtFiles[SelectedFileIndex].FileName + crtFiles[SelectedFileIndex].TextNotSaved + " " + "- TARGET Script Editor".ToUpper();
                if (this.Title != crtTitle)
                    this.Title = crtTitle;

                int iLineNr = crtFiles[SelectedFileIndex].AssociatedEditor.LineNumber;
                int iColumnNr = crtFiles[SelectedFileIndex].AssociatedEditor.ColumnNumber;

                string statusText = string.Format(FastBasic.Properties.Resources.ids_se_StatusLineColumnItem1_1_Text + ":{0,5}" + ", " + FastBasic.Properties.Resources.ids_se_StatusLineColumnItem1_2_Text + ":{1,5}", iLineNr, iColumnNr);

                // Like the title, the status item is written only when its text changes.
                if (statusText != StatusLineColumnItem.Content.ToString())
                    StatusLineColumnItem.Content = statusText;
            }
            else
            {
                BtnClose.IsEnabled = false;
                BtnSave.IsEnabled = false;
                BtnSaveAs.IsEnabled = false;
                MenuFind.IsEnabled = false;
                MenuUndo.IsEnabled = false;
                MenuRedo.IsEnabled = false;
                MenuCopy.IsEnabled = false;
                MenuCut.IsEnabled = false;
                MenuPaste.IsEnabled = false;
                MenuCompile.IsEnabled = false;
                MenuRun.IsEnabled = false;
                QABtnSave.IsEnabled = false;
                QABtnRedo.IsEnabled = false;
                QABtnUndo.IsEnabled = false;

            }

        }

        /// <summary>
        /// Moves buffered output into the box. The view follows new text only if the caret was
        /// already at the end, so a user reading earlier output is not scrolled away.
        /// </summary>
        private void outputTextTimer_Tick(object sender, EventArgs e)
        {
            if (outTextAppend == "")
                return;

            bool atEnd = false;
            if (TextOutput.CaretIndex == TextOutput.Text.Length)
                atEnd = true;

            // The flag makes OnOutputTextChanged accept this write instead of undoing it.
            bAllowOutputTextChange = true;

            TextOutput.AppendText(outTextAppend);
            // outText takes in the flushed text so the two strings together still equal the full
            // output.
            outText += outTextAppend;
            outTextAppend = "";

            bAllowOutputTextChange = false;

            if (atEnd == true)
                TextOutput.ScrollToEnd();
        }

        #endregion EDITOR TABBAR EVENTS END

        /// <summary>
        /// Runs once the window has a native handle: it makes the composition background
        /// transparent, tells the service the plugin folder, fills the recent list and restores the
        /// layout.
        /// </summary>
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            HwndSource hwndSource = HwndSource.FromHwnd(hwnd);
            hwndSource.CompositionTarget.BackgroundColor = Colors.Transparent;

            TmServiceControl.TmSCScriptSendLoadPluginDirectory(Parameters.MakeFullPath("Plugins\\"));

            MRUList.ItemsSource = new MostRecentFiles(Parameters.Settings.RecentFiles);
            this.IsMaximized = Parameters.Settings.WindowIsMaximized;

            // Column widths are set as star values, so only their ratio matters. The file list
            // gets its saved width, at least its MinWidth and at most 90% of the saved window
            // width, and the editor gets the rest of the current total.
            double totalWidth = ColumnFileList.ActualWidth + ColumnEditor.ActualWidth;
            if (Parameters.Settings.FileListWidth < ColumnFileList.MinWidth)
                ColumnFileList.Width = new GridLength(ColumnFileList.MinWidth, GridUnitType.Star);
            else
                ColumnFileList.Width = new GridLength(Parameters.Settings.FileListWidth, GridUnitType.Star);

            // Example: a saved list width of 1200 with a saved window width of 1000 is clamped to
            // 900; with a current total of 1000 the editor column then gets 100.
            if (Parameters.Settings.FileListWidth > Parameters.Settings.WindowWidth * 0.9)
                ColumnFileList.Width = new GridLength(Parameters.Settings.WindowWidth * 0.9, GridUnitType.Star);

            if (totalWidth - ColumnFileList.Width.Value > 0)
                ColumnEditor.Width = new GridLength(totalWidth - ColumnFileList.Width.Value, GridUnitType.Star);

            // A saved output height below MinHeight becomes a fixed pixel height of MinHeight;
            // otherwise it is a star value, and the editor row gets the remainder.
            if (Parameters.Settings.OutputHeight < RowOutput.MinHeight)
                RowOutput.Height = new GridLength(RowOutput.MinHeight);
            else
                RowOutput.Height = new GridLength(Parameters.Settings.OutputHeight, GridUnitType.Star);

            double totalHeight = RowOutput.ActualHeight + RowEditList.ActualHeight;
            if (totalHeight - RowOutput.Height.Value > 0)
                RowEditList.Height = new GridLength(totalHeight - RowOutput.Height.Value, GridUnitType.Star);

            // Marks application setup as finished, after the layout has been restored.
            Parameters.AppInitialized = true;
        }

        /// <summary>
        /// Layout is copied into the settings first, even when ExitFSE later cancels the close.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            Parameters.Settings.WindowHeight = this.Height;
            Parameters.Settings.WindowWidth  = this.Width;
            Parameters.Settings.FileListWidth = ColumnFileList.Width.Value;
            Parameters.Settings.OutputHeight = RowOutput.Height.Value;
            Parameters.Settings.WindowIsMaximized = this.IsMaximized;


            ExitFSE();
            switch (enExit)
            {
                case enExitResults.Saved:
                case enExitResults.NotSaved:
                case enExitResults.Exit:
                    {
                        // The native callback is cleared before its handle is freed, so the
                        // service never calls a collected delegate.
                        TmServiceControl.TmSCSetMessageCallback(null, IntPtr.Zero);

                        if (mess.IsAllocated == true)
                            mess.Free();

                        // During application shutdown it returns here, skipping settings release,
                        // base.OnClosing and service uninitialization.
                        if (App.IsShuttingDown == true)
                            return;

                        // With ScriptRunningOnExit on, 0 is passed to
                        // TmSCServiceSetStopOnClientClose before the service is released.
                        if (Parameters.Settings.ScriptRunningOnExit == true)
                            TmServiceControl.TmSCServiceSetStopOnClientClose(0);

                        Parameters.Release();
                        base.OnClosing(e);
                        TmServiceControl.TmSCUnInitialize();
                    }
                    break;

                // Cancel keeps the window open; the settings copied above have already been
                // changed.
                case enExitResults.Canceled:
                    e.Cancel = true;
                    break;
            }
        }

        private void ExitFSE()
        {
            // Sets enExit for OnClosing. Yes saves every unsaved file and stops at the first
            // failure with Canceled, which keeps the window; No discards the changes; Cancel keeps
            // the window. With nothing unsaved, or before crtFiles exists, the result is Exit.
            if (crtFiles == null)
            {
                enExit = enExitResults.Exit;
                return;
            }

            // Counts unsaved files using each editor's IsSaved rather than the list entry's flag.
            int countNotSavedFiles = 0;
            foreach (FileProperties item in crtFiles)
            {
                if (item.AssociatedEditor.IsSaved == false)
                {
                    countNotSavedFiles++;
                }
            }
            if (countNotSavedFiles > 0)
            {
                string message = FastBasic.Properties.Resources.ids_se_Warning1Message_Text;
                FastMessageBoxResult result = FastMessageBox.Show(this, message, FastBasic.Properties.Resources.ids_se_WarningTitle_Text.ToUpper(), FastMessageBoxButton.YesNoCancel, FastMessageBoxImage.Exclamation);
                if (result == FastMessageBoxResult.Yes)
                {
                    // New files go through the Save As dialog inside SaveFile, so cancelling that
                    // dialog also cancels the close.
                    foreach (FileProperties item in crtFiles)
                    {
                        if (item.AssociatedEditor.IsSaved == false)
                        {
                            bool bIsSaved = this.SaveFile(item);
                            if (bIsSaved == false)
                            {
                                enExit = enExitResults.Canceled;
                                return;
                            }
                            else
                            {
                                // Each file saved here also goes to the recent list.
                                AddRecentFile(item.FilePath, true);
                            }

                        }
                    }
                    enExit = enExitResults.Saved;
                    return;
                }
                else if (result == FastMessageBoxResult.No)
                {
                    enExit = enExitResults.NotSaved;
                    return;
                }
                else if (result == FastMessageBoxResult.Cancel)
                {
                    enExit = enExitResults.Canceled;
                    return;
                }
            }
            else
            {
                enExit = enExitResults.Exit;
            }
        }


        /// <summary>
        /// TmDebug.ProcessKey decides whether the key toggled debugging; the status changes only
        /// when debugging was turned on, and turning it off leaves the status unchanged.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Store whether user asked to set debug on any device
            bool bTmDebugSet = false;
            bTmDebugSet = TmDebug.ProcessKey(e);
            if (bTmDebugSet == true)
            {
                // Set status on associated device if any
                if (TmDebug.DebugEnabled == true)
                {
                    StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem5_Text;

                }
            }
        }

        /// <summary>
        /// Saves the selected file. On success it records the folder, updates the recent list and
        /// refreshes the buttons, since a new file now has a path and may have become the compile
        /// target.
        /// </summary>
        private void OnBnClickedSave(object sender, ExecutedRoutedEventArgs e)
        {

            if (crtFiles.Count == 0)
                return;

            int index = FileList.SelectedIndex;
            FileProperties item = crtFiles[index];
            // SaveFile opens the Save As dialog for new files; a cancelled or failed save returns
            // before any flags change.
            bool bIsSaved = this.SaveFile(item);
            if (bIsSaved == false)
                return;
            crtFiles[index].AssociatedEditor.IsSaved = true;
            crtFiles[index].AssociatedEditor.IsFileNew = false;
            string filePath = crtFiles[index].FilePath;
            FolderPath = Path.GetDirectoryName(filePath);
            AddRecentFile(filePath, false);
            UpdateScriptButtons();
        }

        /// <summary>
        /// Undoes on the selected editor's document, then scrolls to the caret's line so the change
        /// is in view.
        /// </summary>
        private void OnBnClickedUndo(object sender, ExecutedRoutedEventArgs e)
        {
            if (crtFiles.Count == 0)
                return;
            EditorBox associatedEditor = crtFiles[SelectedFileIndex].AssociatedEditor;
            if (associatedEditor != null && associatedEditor.IsVisible == true)
            {
                if (associatedEditor.Document.UndoStack.CanUndo == true)
                {
                    associatedEditor.Document.UndoStack.Undo();
                    associatedEditor.ScrollToLine(associatedEditor.Document.GetLocation(associatedEditor.CaretOffset).Line);
                }
            }
        }

        /// <summary>
        /// Same as undo, but for redo: the step is applied only when CanRedo is true, then the view
        /// scrolls to the caret.
        /// </summary>
        private void OnBnClickedRedo(object sender, ExecutedRoutedEventArgs e)
        {
            if (crtFiles.Count == 0)
                return;
            EditorBox associatedEditor = crtFiles[SelectedFileIndex].AssociatedEditor;
            if (associatedEditor != null && associatedEditor.IsVisible == true)
            {
                if (associatedEditor.Document.UndoStack.CanRedo == true)
                {
                    associatedEditor.Document.UndoStack.Redo();
                    associatedEditor.ScrollToLine(associatedEditor.Document.GetLocation(associatedEditor.CaretOffset).Line);
                }
            }
        }

        /// <summary>
        /// Opens the help PDF through the shell's file association.
        /// </summary>
        private void OnBnClickedHelp(object sender, ExecutedRoutedEventArgs e)
        {
            

            string helpFile = Parameters.PathTARGETResources + "TARGET_SCRIPT_EDITOR_basics.pdf";

            Process process = new Process();
            process.StartInfo.FileName = helpFile;

            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                // A Win32Exception with native code 1155 gets its own message; any other failure
                // shows the general message with the exception text.
                if (ex is System.ComponentModel.Win32Exception &&
                (ex as System.ComponentModel.Win32Exception).NativeErrorCode == 1155)
                {
                    FastMessageBox.Show(Application.Current.MainWindow, 
                        FastBasic.Properties.Resources.ids_se_Error6Message_Text, 
                        FastBasic.Properties.Resources.ids_se_ErrorTitle3_Text.ToUpper(), 
                        FastMessageBoxButton.OK, 
                        FastMessageBoxImage.Error);
                }
                else
                {
                    FastMessageBox.Show(Application.Current.MainWindow, 
                        FastBasic.Properties.Resources.ids_se_Error7Message_Text + "\n" + ex.Message, 
                        FastBasic.Properties.Resources.ids_se_ErrorTitle3_Text.ToUpper(), 
                        FastMessageBoxButton.OK, 
                        FastMessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Creates an unsaved file named in WindowNewFiles. Code files start from the template, and
        /// a template that fails to load leaves the editor empty.
        /// </summary>
        private void OnMenuFileNew(object sender, ExecutedRoutedEventArgs e)
        {
            WindowNewFiles newFiles = new WindowNewFiles();
            newFiles.Owner = this;
            if (newFiles.ShowDialog().Value == true)
            {
                EditorBox editor = new EditorBox();
                ApplyEditorSettings(editor);
                // IsFileNew makes the first save go through SaveFileAs.
                editor.IsFileNew = true;
                if (newFiles.IsCodeFile == true)
                {
                    try
                    {
                        editor.Load(Parameters.CodeFileTemplate);
                    }
                    catch (Exception)
                    {
                    }
                }
                // The entry gets a null path and bSaved false; GetFileToRun and CheckFileIsOpened
                // both treat a null path as no file on disk.
                this.SetListItem(newFiles.FileName, null, editor, false);
                GridEditor.Children.Add(editor);
                FileList.SelectedIndex = (FileList.Items.Count - 1);
            }
        }

        private void OnMenuFileOpen(object sender, ExecutedRoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "All files(*.*) | *.*" + "|" + "TARGET documents(*.tmc*, *.tmh*, *.ttm*)|*.tmc;*.tmh;*.ttm" + "|" + "TARGET code documents(*.tmc)|*.tmc" + "|" + "TARGET header documents(*.tmh)|*.tmh" + "|" + "TARGET macro files(*.ttm*)|*.ttm";
            // Filter indices start at 1, so 2 preselects the second filter, the combined document
            // filter.
            openFileDialog.FilterIndex = 2;
            bool? bResult = openFileDialog.ShowDialog();
            if ((bool)bResult)
            {
                // A file that is already open is neither reopened nor selected.
                if (this.CheckFileIsOpened(openFileDialog.FileName))
                    return;
                else
                {
                    string ext = Path.GetExtension(openFileDialog.FileName);
                     
                    EditorBox editor = new EditorBox();
                    editor.IsSaved = true;
                    editor.IsWriting = false;
                    ApplyEditorSettings(editor);
                    // Editor flags are set before loading; LoadDocument reports a missing or
                    // unreadable file through bFileExists, checked next.
                    bool bOpenReadOnly = LoadDocument(openFileDialog.FileName, editor);
                    if (bFileExists == false)
                        return;
                    this.SetListItem(openFileDialog.SafeFileName, openFileDialog.FileName, editor, true);
                    GridEditor.Children.Add(editor);
                    FileList.SelectedIndex = (FileList.Items.Count - 1);
                    AddRecentFile(crtFiles[SelectedFileIndex].FilePath, true);
                    if (bOpenReadOnly == true)
                    {
                        crtFiles[SelectedFileIndex].IsReadOnly = true;
                        crtFiles[SelectedFileIndex].AssociatedEditor.IsReadOnly = true;
                    }
                    else
                        crtFiles[SelectedFileIndex].IsReadOnly = false;
                    FolderPath = Path.GetDirectoryName(openFileDialog.FileName);
                }
            }
        }

        /// <summary>
        /// On failure or cancel, SaveFileAs hands back the current name, so the entry keeps its
        /// name and is marked unsaved. On success the entry takes the new name and path and is no
        /// longer new.
        /// </summary>
        private void OnMenuFileSaveAs(object sender, ExecutedRoutedEventArgs e)
        {
            if (crtFiles.Count == 0)
                return;
            bool bIsSaved = false;
            int index = FileList.SelectedIndex;
            string newFileName;
            string newFilePath;
            FileProperties item = crtFiles[index];
            bIsSaved = this.SaveFileAs(item, out newFileName, out newFilePath);
            if (bIsSaved == false)
            {
                crtFiles[index].AssociatedEditor.IsSaved = false;
                crtFiles[index].FileName = newFileName;
            }
            else
            {
                crtFiles[index].FileName = newFileName;
                crtFiles[index].FilePath = newFilePath;
                crtFiles[index].AssociatedEditor.IsSaved = true;
                crtFiles[index].AssociatedEditor.IsFileNew = false;
            }
            // newFilePath holds the old path on cancel, so a file that already had a path is
            // re-added to the recent list even then.
            if (newFilePath != string.Empty && newFilePath != null)
            {
                AddRecentFile(newFilePath, false);
            }
        }

        /// <summary>
        /// Closes the file popup first, then the file, and refreshes the buttons because the
        /// compile target may have changed.
        /// </summary>
        private void OnMenuFileClose(object sender, ExecutedRoutedEventArgs e)
        {
            FileMenuPopup.IsOpen = false;
            CloseSelectedFile();
            UpdateScriptButtons();
        }

        /// <summary>
        /// New files ask to save through Save As, modified files through SaveFile, and No discards
        /// the changes. Cancel, or a failed save, restores the selection and keeps the file open.
        /// </summary>
        private void CloseSelectedFile()
        {
            if (crtFiles.Count == 0)
                return;
            int index = FileList.SelectedIndex;
            FileProperties item = crtFiles[index];
            string filename;
            string filepath;
            if (item.AssociatedEditor.IsFileNew == true)
            {
                string message = FastBasic.Properties.Resources.ids_se_Exclamation1_1Message_Text + crtFiles[index].FileName;
                message += FastBasic.Properties.Resources.ids_se_Exclamation1_2Message_Text;
                FastMessageBoxResult result = FastMessageBox.Show(this, message, FastBasic.Properties.Resources.ids_se_ErrorTitle2_Text.ToUpper(), FastMessageBoxButton.YesNoCancel, FastMessageBoxImage.Warning);
                if (result == FastMessageBoxResult.Cancel)
                {
                    FileList.SelectedIndex = index;
                    return;
                }
                else if (result == FastMessageBoxResult.Yes)
                {
                    bool bIsSaved = false;
                    bIsSaved = this.SaveFileAs(item, out filename, out filepath);
                    if (bIsSaved == false)
                    {
                        FileList.SelectedIndex = index;
                        return;
                    }
                    AddRecentFile(filepath, false);
                }
            }
            else if (item.AssociatedEditor.IsSaved == false)
            {
                string message = FastBasic.Properties.Resources.ids_se_Exclamation1_1Message_Text + crtFiles[index].FileName;
                message += FastBasic.Properties.Resources.ids_se_Exclamation1_2Message_Text;
                FastMessageBoxResult result = FastMessageBox.Show(this, message, FastBasic.Properties.Resources.ids_se_ErrorTitle2_Text.ToUpper(), FastMessageBoxButton.YesNoCancel, FastMessageBoxImage.Warning);
                if (result == FastMessageBoxResult.Cancel)
                {
                    FileList.SelectedIndex = index;
                    return;
                }
                else if (result == FastMessageBoxResult.Yes)
                {
                    bool bIsSaved = false;
                    bIsSaved = this.SaveFile(item);
                    if (bIsSaved == false)
                    {
                        FileList.SelectedIndex = index;
                        return;
                    }
                    AddRecentFile(crtFiles[index].FilePath, false);
                }
            }
            // Closing any file clears the output pane.
            OutputText = "";
            // The selection moves to the previous index before removal. Example: closing index 0
            // sets -1, and the next timer tick selects index 0 again if files remain.
            FileList.SelectedIndex = index - 1;
            crtFiles.Remove(crtFiles[index]);
        }

        /// <summary>
        /// Each call starts from fresh default settings; the results are stored only when the
        /// dialog returns OK.
        /// </summary>
        private void OnMenuFilepageSetup(object sender, ExecutedRoutedEventArgs e)
        {


            System.Windows.Forms.PageSetupDialog setuppage = new System.Windows.Forms.PageSetupDialog();
            setuppage.PageSettings = new PageSettings();
            setuppage.PrinterSettings = new PrinterSettings();


            if (setuppage.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                pageSettings = setuppage.PageSettings;
                printerSettings = setuppage.PrinterSettings;
            }
        }

        /// <summary>
        /// Close raises OnClosing, so the unsaved-file prompt runs from here too.
        /// </summary>
        private void OnMenuFileExit(object sender, ExecutedRoutedEventArgs e)
        {

            Close();
        }

        /// <summary>
        /// With no files open it shows a warning instead of printing.
        /// </summary>
        private void OnMenuFilePrint(object sender, ExecutedRoutedEventArgs e)
        {
            if (crtFiles.Count == 0)
            {
                FastMessageBox.Show(this, FastBasic.Properties.Resources.ids_se_Exclamation2Message_Text, FastBasic.Properties.Resources.ids_se_WarningTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                return;
            }
            int index = FileList.SelectedIndex;
            PrintFile(index);
        }

        /// <summary>
        /// Converts a TextDocument with syntax highlighting into a Block.
        /// </summary>
        /// <param name="document">The document to convert</param>
        /// <param name="highlighter">The highlighter used to highlight the document</param>
        /// <returns>A Block that represents the highlighted document</returns>
        public static Block ConvertTextDocumentToBlock(TextDocument document, DocumentHighlighter highlighter)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            var p = new Paragraph();
            // The whole document becomes one Paragraph, with a LineBreak after each line, so line
            // structure is kept on paper.
            foreach (var documentLine in document.Lines)
            {
                int lineNumber = documentLine.LineNumber;
                var builder = new HighlightedInlineBuilder(document.GetText(documentLine));
                // Without a highlighter each line is a single plain run.
                if (highlighter != null)
                {
                    var highlightedLine = highlighter.HighlightLine(documentLine);
                    int documentLineOffset = documentLine.Offset;
                    foreach (var section in highlightedLine.Sections)
                    {
                        // Section offsets count from the start of the document, and the builder
                        // needs offsets from the start of the line. Example: a line at offset 100
                        // with a section at 104 of length 3 colors characters 4 to 6 of that line.
                        builder.SetHighlighting(section.Offset - documentLineOffset, section.Length, section.Color);
                    }
                }
                p.Inlines.AddRange(builder.CreateRuns());
                p.Inlines.Add(new LineBreak());
            }
            return p;
        }

        /// <summary>
        /// Creates a FlowDocument with highlighted text as in an editor.
        /// </summary>
        /// <param name="editor">The text editor.</param>
        /// <returns>The flow document with highlighted text</returns>
        public static FlowDocument CreateFlowDocumentForEditor(EditorBox editor)
        {
            // The as cast gives null when the text area has no DocumentHighlighter, and the output
            // is then uncolored.
            DocumentHighlighter highlighter = editor.TextArea.GetService(typeof(DocumentHighlighter)) as DocumentHighlighter;
            return new FlowDocument(ConvertTextDocumentToBlock(editor.Document, highlighter))
            {
                FontFamily = editor.FontFamily,
                FontSize = editor.FontSize
            };
        }

        private void PrintFile(int index)
        {
            // The printed text comes from the editor, unsaved changes included; a new file with
            // no path prints as well.
            FlowDocument flowDocument = CreateFlowDocumentForEditor(crtFiles[index].AssociatedEditor);
            // A LineHeight of 1.0 keeps printed lines close together.
            flowDocument.LineHeight = 1.0;

            PrintDocumentImageableArea pagesize = null;
            // CreateXpsDocumentWriter shows the print dialog and returns null when it is
            // cancelled, so nothing is printed.
            XpsDocumentWriter xpsdw = System.Printing.PrintQueue.CreateXpsDocumentWriter(ref pagesize);
            if (xpsdw != null && pagesize != null)
            {
                //Create a DocumentPaginator for a FlowDocument (Word like doc):
                DocumentPaginator paginator =
                  ((IDocumentPaginatorSource)flowDocument).DocumentPaginator;

                // Page size and margins come from the last confirmed page setup.
                if (pageSettings != null)
                {
                    //Change the PageSize and document settings of the DocumentPaginator.
                    paginator.PageSize = new System.Windows.Size(pageSettings.PaperSize.Width, pageSettings.PaperSize.Height);
                    flowDocument.PagePadding = new Thickness(pageSettings.Margins.Left, pageSettings.Margins.Top,
                        pageSettings.Margins.Right, pageSettings.Margins.Bottom);
                }
                else
                {
                    // Without saved settings, the page size is the chosen printer's media size and
                    // the margins are the defaults of a new PageSettings.
                    System.Windows.Forms.PageSetupDialog setuppage = new System.Windows.Forms.PageSetupDialog();
                    setuppage.PageSettings = new PageSettings();
                    paginator.PageSize = new System.Windows.Size(pagesize.MediaSizeWidth, pagesize.MediaSizeHeight);
                    flowDocument.PagePadding = new Thickness(setuppage.PageSettings.Margins.Left, setuppage.PageSettings.Margins.Top,
                        setuppage.PageSettings.Margins.Right, setuppage.PageSettings.Margins.Bottom);
                }
                //Send DocumentPaginator to the printer:
                xpsdw.Write(paginator);
            }
        }
        #region END OF EDIT MENU EVETS END
        /// <summary>
        /// Copy, paste and cut act on each editor whose IsVisible is true, not on the selected
        /// index.
        /// </summary>
        private void OnMenuEditCopy(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (FileProperties FileProp in crtFiles)
            {
                if (FileProp.AssociatedEditor != null && FileProp.AssociatedEditor.IsVisible == true)
                {
                    FileProp.AssociatedEditor.Copy();
                }
            }
        }

        private void OnMenuEditPaste(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (FileProperties FileProp in crtFiles)
            {
                if (FileProp.AssociatedEditor != null && FileProp.AssociatedEditor.IsVisible == true)
                {
                    FileProp.AssociatedEditor.Paste();
                }
            }
        }

        private void OnMenuEditCut(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (FileProperties FileProp in crtFiles)
            {
                if (FileProp.AssociatedEditor != null && FileProp.AssociatedEditor.IsVisible == true)
                {
                    FileProp.AssociatedEditor.Cut();

                }
            }
        }

        /// <summary>
        /// Opens a modeless find window bound to the selected editor; each call opens another
        /// window.
        /// </summary>
        private void OnMenuEditFind(object sender, ExecutedRoutedEventArgs e)
        {
            if (crtFiles.Count == 0)
                return;
            int index = FileList.SelectedIndex;
            FindWindow findWindow = new FindWindow(crtFiles[index].AssociatedEditor);
            findWindow.Owner = this;
            findWindow.Show();
        }
        #endregion END OF EDIT MENU EVETS END
        #region START OF TOOLS MENU EVETS START
        /// <summary>
        /// Starts the analyzer from the application's executable folder; a launch failure shows an
        /// information message with the path tried.
        /// </summary>
        private void OnMenuToolsDeviceAnalyzer(object sender, ExecutedRoutedEventArgs e)
        {
            string deviceAnalyzer = Parameters.ExePath + "TARGETDeviceAnalyzer.exe";           
            try
            {
                Process.Start(deviceAnalyzer);
            }
            catch (SystemException)
            {
                FastMessageBox.Show(this, FastBasic.Properties.Resources.ids_se_Information1Message_Text + "\n" + deviceAnalyzer, FastBasic.Properties.Resources.ids_se_ErrorTitle2_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Same pattern for the event tester, taken from the Tools folder under the application
        /// path.
        /// </summary>
        private void OnMenuToolsEventTester(object sender, ExecutedRoutedEventArgs e)
        {
            string path = Parameters.MakeFullPath("Tools\\") + "EventTester.exe";
            try
            {
                Process.Start(path);
            }
            catch (SystemException)
            {
                FastMessageBox.Show(this, FastBasic.Properties.Resources.ids_se_Information1Message_Text + path, FastBasic.Properties.Resources.ids_se_ErrorTitle2_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Compiles without running. It returns when the command is disabled, a compile is in
        /// progress, or no file is open; an unsaved selected file is saved first, and a failed save
        /// aborts.
        /// </summary>
        private void OnMenuToolsCompile(object sender, ExecutedRoutedEventArgs e)
        {
            if (MenuCompile.IsEnabled == false)
                return;
            // A compile still running is left to finish; starting the worker again would throw.
            if (bwCompileWorker.IsBusy)
                return;

            if (crtFiles.Count == 0)
                return;

            // Cleared so that a compile started from here never chains into a run.
            bRunAfterCompile = false;

            AppendTextLine(FastBasic.Properties.Resources.ids_se_AppendTextLine4_Text + crtFiles[FileList.SelectedIndex].FileName);
            StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem6_Text;
            if (crtFiles[FileList.SelectedIndex].AssociatedEditor.IsSaved == false)
            {
                bool bIsSaved = this.SaveFile(crtFiles[FileList.SelectedIndex]);
                if (bIsSaved == false)
                {
                    FastMessageBox.Show(this, FastBasic.Properties.Resources.ids_se_Warning2Message_Text, FastBasic.Properties.Resources.ids_se_Warning2Title_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Exclamation);
                    StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem1_Text;
                    return;
                }
            }

            AddRecentFile(crtFiles[FileList.SelectedIndex].FilePath, false);

            // The target comes from GetFileToRun, so with a header selected and one code file
            // open, the code file is compiled instead. Example: selected "keys.tmh" and open
            // "main.tmc" compiles main.tmc.
            compileDelegateParam = GetFileToRun();
            compileDelegate = new CompileCallbackDelegate(CompileScript);
            bwCompileWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Compiles, then runs. The output is replaced with a single start line, the selected file
        /// is saved if needed, and a successful compile starts the run worker.
        /// </summary>
        private void OnMenuToolsRun(object sender, ExecutedRoutedEventArgs e)
        {
            if (MenuRun.IsEnabled == false)
                return;

            if (FileList.SelectedIndex < 0)
            {
                FastMessageBox.Show(this, FastBasic.Properties.Resources.ids_se_Exclamation2Message_Text, FastBasic.Properties.Resources.ids_se_WarningTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                return;
            }
            OutputTextLine = FastBasic.Properties.Resources.ids_se_OutputTextLine1_Text + " " + GetFileToRun();
            // CancelAsync only sets the worker's cancellation flag; it does not wait for the
            // worker to finish.
            if (bwRunWorker.IsBusy)
                bwRunWorker.CancelAsync();
            bRun = true;

            if (crtFiles.Count == 0)
                return;
            if (crtFiles[FileList.SelectedIndex].AssociatedEditor.IsSaved == false)
            {

                bool bIsSaved = this.SaveFile(crtFiles[FileList.SelectedIndex]);
                if (bIsSaved == false)
                {

                    FastMessageBox.Show(this, FastBasic.Properties.Resources.ids_se_Warning3Message_Text, FastBasic.Properties.Resources.ids_se_Warning2Title_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Exclamation);
                    return;
                }

            }

            AddRecentFile(crtFiles[FileList.SelectedIndex].FilePath, false);

            // Buttons switch to the running state at once, before the compile has even started.
            UpdateScriptButtons(true);
            StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem7_Text;
            bRunAfterCompile = true;
            // A compile still running chains the run itself when it succeeds, since
            // bRunAfterCompile is set; starting the worker again would throw.
            if (bwCompileWorker.IsBusy)
                return;

            compileDelegateParam = GetFileToRun();
            compileDelegate = new CompileCallbackDelegate(CompileScript);
            bwCompileWorker.RunWorkerAsync();
        }

        /// <summary>
        /// The toolbar Stop goes straight to StopScript on the UI thread.
        /// </summary>
        private void OnMenuToolsStop(object sender, ExecutedRoutedEventArgs e)
        {
            StopScript();
        }

        /// <summary>
        /// The options dialog is modal; afterwards the recent list is rebuilt and the editor and
        /// folder settings are reapplied, however the dialog was closed.
        /// </summary>
        private void OnMenuToolsOptions(object sender, ExecutedRoutedEventArgs e)
        {
            WindowOptions windowOptions = new WindowOptions();
            windowOptions.Owner = this;
            windowOptions.ShowDialog();
            MRUList.ItemsSource = new MostRecentFiles(Parameters.Settings.RecentFiles);
            ApplyEditorSettings();
            ApplyFoldersOptions();
        }

        private void ApplyEditorSettings()
        {
            // The foreach casts each GridEditor child to EditorBox, so the grid is expected to
            // hold only editors.
            foreach (EditorBox item in GridEditor.Children)
            {
                this.ApplyEditorSettings(item);
            }
        }

        /// <summary>
        /// Copies the current settings onto one editor; new editors call this before loading so
        /// their display matches the open ones.
        /// </summary>
        private void ApplyEditorSettings(EditorBox editor)
        {
            editor.ShowLineNumbers = Parameters.Settings.EditorShowLineNumbers;
            editor.WordWrap = Parameters.Settings.EditorWrapText;
            editor.Options.ShowEndOfLine = Parameters.Settings.EditorShowEndOfLine;
            editor.Options.ShowSpaces = Parameters.Settings.EditorShowSpaces;
            editor.Options.ShowTabs = Parameters.Settings.EditorShowTabs;
            editor.Options.ConvertTabsToSpaces = Parameters.Settings.EditorConvertTabs;
            // The tab-size setting is cast to int for IndentationSize.
            editor.Options.IndentationSize = (int)Parameters.Settings.EditorTabSize;
            editor.FontSize = Parameters.Settings.EditorFontSize;
            editor.SyntaxHighlighting = Parameters.Settings.ColorHighlighting;
            editor.Foreground = new SolidColorBrush(Parameters.Settings.colors[(int)EditorBox.ColorSettings.defaultText]);
            GridContent.Background = Parameters.Settings.GetEditorBackground();
        }

        /// <summary>
        /// Sends each configured folder with its index, then an empty string at the next index;
        /// with two folders the calls use indices 0, 1 and 2.
        /// </summary>
        private void ApplyFoldersOptions()
        {
            int i;
            for (i = 0; i < Parameters.Settings.FilesPathList.Count; i++)
            {
                TmServiceControl.TmSCScriptSendFolderPath(i, Parameters.Settings.FilesPathList[i]);
            }
            TmServiceControl.TmSCScriptSendFolderPath(i, "");
        }
        #endregion END OF TOOLS MENU EVETS END

        #region SCRIPT PERORM START
        /// <summary>
        /// Runs on the compile worker thread: it loads the file into the service, passes "main" as
        /// the parameter string, and treats any nonzero compile result as failure.
        /// </summary>
        private bool CompileScript(String filePath)
        {
            TmServiceControl.TmSCScriptLoad(filePath);
            TmServiceControl.TmSCScriptSendParams("main");
            uint result = TmServiceControl.TmSCScriptCompile();

            if (result != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Skipped when autocomplete is off. The service returns space-separated names;
        /// RemoveEmptyEntries drops blanks, so "a  b" yields "a" and "b", and the list is sorted
        /// before it goes to SyntaxProvider.
        /// </summary>
        private bool AddFunctionsNameToAutoCplList()
        {
            if (Parameters.Settings.ShowAutoComplete == false)
                return false;

            List<string> fList = new List<string>();
            string strFunctionListSep;
            TmServiceControl.TmSCScriptGetFunctionListEx(out strFunctionListSep);
            string[] functionNames = strFunctionListSep.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < functionNames.Length; i++)
            {
                fList.Add(functionNames[i]);
                fList.Sort();
            }
            SyntaxProvider.SetFunctions(fList);

            return true;
        }

        /// <summary>
        /// Same steps for variable names, which go to SyntaxProvider.SetVariables.
        /// </summary>
        private bool AddVariablesNameToAutoCplList()
        {
            if (Parameters.Settings.ShowAutoComplete == false)
                return false;

            List<string> vList = new List<string>();
            string strVariableListSep;
            TmServiceControl.TmSCScriptGetVariableListEx(out strVariableListSep);
            string[] variableNames = strVariableListSep.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < variableNames.Length; i++)
            {
                vList.Add(variableNames[i]);
                vList.Sort();
            }
            SyntaxProvider.SetVariables(vList);

            return true;
        }

        /// <summary>
        /// Same steps for defined names, which go to SyntaxProvider.SetDefines.
        /// </summary>
        private bool AddDefinesNameToAutoCplList()
        {
            if (Parameters.Settings.ShowAutoComplete == false)
                return false;

            List<string> vList = new List<string>();
            string strDefinesListSep;
            TmServiceControl.TmSCScriptGetDefinesListEx(out strDefinesListSep);
            string[] definesNames = strDefinesListSep.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < definesNames.Length; i++)
            {
                vList.Add(definesNames[i]);
                vList.Sort();
            }
            SyntaxProvider.SetDefines(vList);

            return true;
        }

        /// <summary>
        /// Asks the service for include names by index, starting at 1, until it returns null, and
        /// opens each one not already listed.
        /// </summary>
        private void AddIncludeFiles(string folder)
        {

            int i = 1;
            while (true)
            {
                string strfilePath = folder;

                string includeFileName = "";
                TmServiceControl.TmSCScriptGetIncludesEx(i, out includeFileName);

                if (includeFileName == null)
                {
                    break;
                }

                // Relative names are joined to the folder with a backslash: folder "C:\s" and
                // "defs.tmh" give "C:\s\defs.tmh". Rooted names are used as they are, and the
                // display name is taken from the path.
                if (Path.IsPathRooted(includeFileName) == false)
                    strfilePath += @"\" + includeFileName;
                else
                {
                    strfilePath = includeFileName;
                    includeFileName = Path.GetFileName(strfilePath);
                }

                // check if path exists and is not open already
                if (crtFiles.ContainsFile(strfilePath) == false)
                {

                    EditorBox editor = new EditorBox();
                    ApplyEditorSettings(editor);
                    editor.IsSaved = true;
                    editor.IsWriting = false;
                    bool bOpenReadOnly = LoadDocument(strfilePath, editor);
                    // A missing include is skipped after LoadDocument has shown its warning, so
                    // each missing include shows one message.
                    if (bFileExists == false)
                    {
                        i++;
                        continue;
                    }

                    // add to the File List ListBox
                    SetListItem(includeFileName, strfilePath, editor, true);

                    // add editor
                    GridEditor.Children.Add(editor);

                    strfilePath = folder;

                    // The last entry is the one SetListItem just added; it is left unselected and
                    // marked as added automatically.
                    crtFiles[FileList.Items.Count - 1].Selected = false;
                    crtFiles[FileList.Items.Count - 1].IsAddedAutomaticaly = true;
                    if (bOpenReadOnly == true)
                    {
                        crtFiles[FileList.Items.Count - 1].IsReadOnly = true;
                        crtFiles[FileList.Items.Count - 1].AssociatedEditor.IsReadOnly = true;
                    }
                    else
                        crtFiles[FileList.Items.Count - 1].IsReadOnly = false;

                    bOpenReadOnly = false;

                }
                i++;
            }

        }

        /// <summary>
        /// Runs on the run worker thread. It ignores filePath and starts the script the service
        /// compiled last, with the configured timeout; a result of 0 means the start succeeded.
        /// </summary>
        private bool RunScript(String filePath)
        {
           

            uint ret = 1;
            ret = TmServiceControl.TmSCScriptRunAsync(Parameters.Settings.ScriptRunTimeout);
            if (ret == 0)
            {
                bRun = true;
                return true;
            }
            bRun = false;
            return false;
        }


        /// <summary>
        /// Runs on the UI thread. It clears bRun, asks the service to stop, and shows the idle
        /// buttons without asking the service for its state.
        /// </summary>
        private void StopScript()
        {
            bRun = false;
            TmServiceControl.TmSCScriptStop();
            StatusActionItem.Content = FastBasic.Properties.Resources.ids_se_StatusActionItem1_Text;
            UpdateScriptButtons(false);

        }

        #endregion SCRIPT PERORM END
        #region FILE FUNCTIONS START
        /// <summary>
        /// Opens the picked recent file, or selects it when it is already open, then closes the
        /// popup and moves the file to the top of the recent list.
        /// </summary>
        private void OnMostRecentFileSelected(object sender, SelectionChangedEventArgs e)
        {
            MostRecentFile mrFile = (sender as ListBox).SelectedItem as MostRecentFile;
            string strFile = System.IO.Path.GetFileName(mrFile.FullPath);

            if (this.CheckFileIsOpened(mrFile.FullPath) == false)
            {
                EditorBox editor = new EditorBox();
                ApplyEditorSettings(editor);
                editor.IsSaved = true;
                editor.IsWriting = false;

                bool bOpenReadOnly = LoadDocument(mrFile.FullPath, editor);
                if (bFileExists == true)
                {
                    this.SetListItem(strFile, mrFile.FullPath, editor, true);
                    GridEditor.Children.Add(editor);
                    FileList.SelectedIndex = (FileList.Items.Count - 1);
                    FolderPath = Path.GetDirectoryName(mrFile.FullPath);

                    if (bOpenReadOnly == true)
                    {
                        crtFiles[SelectedFileIndex].IsReadOnly = true;
                        crtFiles[SelectedFileIndex].AssociatedEditor.IsReadOnly = true;
                    }
                    else
                        crtFiles[SelectedFileIndex].IsReadOnly = false;
                }
            }
            else
            {
                // An already open file is selected by exact full-path match.
                for (int i = 0; i < crtFiles.Count; i++)
                {
                    if (mrFile.FullPath.CompareTo(crtFiles[i].FilePath) == 0)
                    {
                        FileList.SelectedIndex = i;
                    }
                }
            }

            // The popup closes whether the file was opened, selected, or failed to load.
            FileMenuPopup.IsOpen = false;
            //To clear the selection

            this.MRUList.SelectionChanged -= new SelectionChangedEventHandler(OnMostRecentFileSelected);
            this.AddRecentFile(mrFile.FullPath, true);
            this.MRUList.SelectionChanged += new SelectionChangedEventHandler(OnMostRecentFileSelected);
        }

        private void AddRecentFile(string path, bool bUpdate)
        {
            // The list control is rebuilt only when RecentFileAdd puts the path at the top.
            bool bAdded = Parameters.Settings.RecentFileAdd(path, bUpdate);
            if (bAdded == true)
            {
                if (MRUList.ItemsSource != null && MRUList.ItemsSource is MostRecentFiles)
                {
                    // The selection is cleared before the rebuild so no item stays highlighted
                    // after the list changes.
                    MRUList.SelectedIndex = -1;
                    (MRUList.ItemsSource as MostRecentFiles).ReSync(Parameters.Settings.RecentFiles);
                }
            }
        }

        private bool LoadDocument(string fileName, EditorBox editor)
        {
            // Returns true only when loading threw an exception whose message contains "denied";
            // callers then open the file read-only. Other load failures show the error and set
            // bFileExists to false. For a missing file it warns, reselects the previous entry and
            // sets bFileExists to false. Callers must check bFileExists.
            bool bPermissionDenied = false;
            if (System.IO.File.Exists(fileName))
            {
                bFileExists = true;
                try
                {
                    editor.Load(fileName);
                }
                catch (Exception ex)
                {
                    // Access denial is detected by a substring match on the exception message
                    // text.
                    if (ex.Message.Contains("denied") == true)
                        bPermissionDenied = true;
                    else
                    {
                        FastMessageBox.Show(this, ex.Message, FastBasic.Properties.Resources.ids_se_ErrorTitle3_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                        bFileExists = false;
                    }
                }
            }
            else
            {
                FastMessageBox.Show(this, FastBasic.Properties.Resources.ids_se_Warning4Message_Text, FastBasic.Properties.Resources.ids_se_Warning2Title_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Exclamation);
                // prevSelected is the last index OnFileListSelectionChanged made current, so the
                // previous file becomes current again.
                if (prevSelected != -1)
                    FileList.SelectedIndex = prevSelected;
                bFileExists = false;
            }
            return bPermissionDenied;
        }

        /// <summary>
        /// -1 until the first selection change; OnFileListSelectionChanged and LoadDocument both
        /// read it.
        /// </summary>
        int prevSelected = -1;

        private bool SaveFileAs(FileProperties file, out string newFileName, out string newFilePath)
        {
            // On cancel, or when the file cannot be opened, the out values hold the file's current
            // name and path and the result is false. On OK, FileMode.Create replaces any existing
            // file.
            FileStream fs = null;
            newFilePath = file.FilePath;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Txt file(*.txt*) | *.txt*" + "|" + "TARGET documents(*.tmc*, *.tmh*, *.ttm*)|*.tmc;*.tmh;*.ttm" + "|" + "TARGET code documents(*.tmc*)|*.tmc" + "|" + "TARGET header documents(*.tmh*)|*.tmh" + "|" + "TARGET code documents(*.ttm*)|*.ttm";
            // Preselects the combined document filter, as the open dialog does.
            saveFileDialog.FilterIndex = 2;
            saveFileDialog.FileName = file.FileName;
            newFileName = file.FileName;
            bool? bResult = saveFileDialog.ShowDialog();
            if ((bool)bResult)
            {
                newFilePath = saveFileDialog.FileName;
                newFileName = saveFileDialog.SafeFileName;
                try
                {
                    fs = new FileStream(newFilePath, FileMode.Create);
                }
                catch (Exception ex)
                {
                    FastMessageBox.Show(this, ex.Message, FastBasic.Properties.Resources.ids_se_ErrorTitle4_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                    newFilePath = file.FilePath;
                    newFileName = file.FileName;
                    return false;
                }
                if (fs != null)
                {
                    // Saves as ASCII, so any character outside ASCII is written as '?'.
                    file.AssociatedEditor.Encoding = System.Text.Encoding.ASCII;
                    file.AssociatedEditor.Save(fs);
                    fs.Close();
                }
                // FolderPath changes only after the file was written.
                FolderPath = Path.GetDirectoryName(newFilePath);
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// New files go through SaveFileAs and take its name and path, which on cancel are the
        /// current ones. Existing files are overwritten in place as ASCII and marked saved.
        /// </summary>
        private bool SaveFile(FileProperties file)
        {
            bool bIsSaved = false;
            if (file.AssociatedEditor.IsFileNew == true)
            {
                string newFileName = "";
                string newFilePath = "";
                bIsSaved = this.SaveFileAs(file, out newFileName, out newFilePath);
                file.FileName = newFileName;
                file.FilePath = newFilePath;
                if (bIsSaved == false)
                {
                    file.AssociatedEditor.IsSaved = false;
                    return false;
                }
                else
                {
                    file.AssociatedEditor.IsSaved = true;
                    file.AssociatedEditor.IsFileNew = false;
                    return true;
                }
            }

            FileStream fs = null;
            try
            {
                // FileMode.Create truncates the existing file before the editor writes to it.
                fs = new FileStream(file.FilePath, FileMode.Create);
            }
            catch (Exception ex)
            {
                FastMessageBox.Show(this, ex.Message, FastBasic.Properties.Resources.ids_se_ErrorTitle4_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                return false;
            }

            if (fs != null)
            {
                file.AssociatedEditor.Encoding = System.Text.Encoding.ASCII;
                file.AssociatedEditor.Save(fs);
                file.AssociatedEditor.IsSaved = true;
                fs.Close();
            }

            return true;
        }

        /// <summary>
        /// Converts the shell icon for a file into a WPF image: icon to bitmap, bitmap to PNG in
        /// memory, then a BitmapImage read from that stream.
        /// </summary>
        private BitmapImage GetFileIcon(string fileName)
        {
            Icon icn = System.Drawing.Icon.ExtractAssociatedIcon(fileName);
            Bitmap bmp = icn.ToBitmap();

            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Png);

            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // The stream is rewound before EndInit so decoding starts at its first byte.
            ms.Seek(0, SeekOrigin.Begin);
            image.StreamSource = ms;
            image.EndInit();

            return image;

        }
        #endregion FILE FUNCTIONS END
        #region INTERFACE EVETS START



        // Change the TEXT file
        private void OnCtrlTab(object sender, ExecutedRoutedEventArgs e)
        {
            // Moves to the next file and wraps around: with three files, index 2 goes to 0.
            int index = this.SelectedFileIndex;
            if (FileList.Items.Count <= index + 1)
            {
                FileList.SelectedIndex = 0;
                return;
            }
            FileList.SelectedIndex = index + 1;

        }

        // Change the TEXT file
        private void OnCtrlShiftTab(object sender, ExecutedRoutedEventArgs e)
        {
            // Moves to the previous file and wraps around: with three files, index 0 (or no
            // selection) goes to 2.
            int index = this.SelectedFileIndex;
            if (FileList.Items.Count < index + 1)
            {
                FileList.SelectedIndex = 0;
                return;
            }
            if (index - 1 < 0)
            {
                FileList.SelectedIndex = FileList.Items.Count - 1;
                return;
            }
            FileList.SelectedIndex = index - 1;
        }

        /// <summary>
        /// Clears Selected on the previously current entry, marks the new one, updates the title
        /// and buttons, and records the index in prevSelected for LoadDocument.
        /// </summary>
        private void OnFileListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = this.FileList.SelectedIndex;
            if (crtFiles.Count > 0)
            {

                if (prevSelected != -1 && crtFiles[prevSelected] != null)
                {
                    crtFiles[prevSelected].Selected = false;
                }
                // A selection of -1 after a close skips this block, so prevSelected keeps the old
                // index.
                if (crtFiles.Count >= index && index > -1)
                {
                    prevSelected = index;
                    crtFiles[index].Selected = true;
                    string strTitle = crtFiles[index].FileName + crtFiles[index].TextNotSaved + " " + "- " + FastBasic.Properties.Resources.ids_se_title;
                    this.Title = strTitle;
                    UpdateScriptButtons();
                }
            }
        }

        /// <summary>
        /// Each list entry gets its own context menu with a single item that closes a file; its
        /// colors and style come from application resources.
        /// </summary>
        private ContextMenu CreateContextMenu()
        {
            ContextMenu context = new ContextMenu();
            context.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
            context.BorderBrush = (SolidColorBrush)Application.Current.Resources["FASTBorderColor"];
            context.BorderThickness = new Thickness(3, 3, 3, 3);

            MenuItem item = new MenuItem();
            item.Header = FastBasic.Properties.Resources.ids_se_MenuItemHeader2_Text;
            item.Style = (Style)Application.Current.Resources["ContextMenuItemStyleFast"];
            item.Click += new RoutedEventHandler(this.item_Click);
            context.Items.Add(item);
            return context;
        }

        /// <summary>
        /// Closes FileList's current selection, which is not necessarily the entry whose menu was
        /// opened.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            this.CloseSelectedFile();
            UpdateScriptButtons();
        }

        /// <summary>
        /// The last four characters of the name decide the look: ".tmc" gives the code icon in
        /// lime, and anything else, including ".tmh", ".ttm" or names under four characters, gives
        /// the header icon in blue.
        /// </summary>
        private void SetListItem(string strFile, string filePath, EditorBox editor, bool bSaved)
        {
            ImageSourceConverter imgConverter = new ImageSourceConverter();
            ImageSource imgSrc = null;
            System.Windows.FontStyle fStyle = new System.Windows.FontStyle();
            FontWeight fWeight = new FontWeight();
            System.Windows.Media.Color fontColor = new System.Windows.Media.Color();
            string strExt = strFile;
            if (strExt.Length >= 4)
                strExt = strExt.Substring(strExt.Length - 4, 4);
            // Case-sensitive: "MAIN.TMC" gets the header icon and color.
            if (strExt.CompareTo(".tmc") == 0)
                imgSrc = (ImageSource)imgConverter.ConvertFromString(Parameters.GetResourceUri("/Images/TmC.ico"));

            else
                imgSrc = (ImageSource)imgConverter.ConvertFromString(Parameters.GetResourceUri("/Images/TmH.ico"));


            fStyle = FontStyles.Normal;
            fWeight = FontWeights.Normal;
            if (strExt.CompareTo(".tmc") == 0)
                fontColor = Colors.Lime;
            else
                fontColor = Colors.DodgerBlue;

            ContextMenu context = CreateContextMenu();

            // The entry is appended, so its index is crtFiles.Count - 1, which callers then
            // select.
            crtFiles.Add(strFile, imgSrc, fontColor, fStyle, fWeight, filePath, editor, bSaved, context);

        }

        /// <summary>
        /// True when an open entry has exactly this path; entries with a null path (new files)
        /// never match.
        /// </summary>
        private bool CheckFileIsOpened(string filePath)
        {
            bool bResult = false;
            if (this.crtFiles.Count > 0)
            {
                foreach (FileProperties item in crtFiles)
                {
                    if (item.FilePath != null && item.FilePath.CompareTo(filePath) == 0)
                    {
                        bResult = true;
                        break;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Returns -1 when nothing is selected; callers that index crtFiles with it check first or
        /// run after a selection has been made.
        /// </summary>
        private int SelectedFileIndex
        {
            get
            {
                return FileList.SelectedIndex;
            }
        }

        /// <summary>
        /// Queries the service on every read; any nonzero byte counts as running.
        /// </summary>
        private bool IsScriptRunning
        {
            get
            {
                byte bRunning = 0;

                TmServiceControl.TmSCScriptGetIsRunning(out bRunning);

                return (bRunning != 0);
            }
        }

        /// <summary>
        /// Same query pattern for the pending state; any nonzero byte counts as pending.
        /// </summary>
        private bool IsScriptPending
        {
            get
            {
                byte bPending = 0;

                TmServiceControl.TmSCScriptGetIsPending(out bPending);


                return (bPending != 0);
            }
        }


        #endregion INTERFACE EVETS END
        #region APP OUTPUT START

        /// <summary>
        /// Reading returns the shown and the buffered text together. Writing replaces both,
        /// rewrites the box with bAllowOutputTextChange set, and moves the caret to the end.
        /// </summary>
        private string OutputText
        {
            get
            {
                return outText + outTextAppend;
            }
            set
            {
                outTextAppend = "";
                outText = value;


                bAllowOutputTextChange = true;
                TextOutput.Text = outText;
                bAllowOutputTextChange = false;

                TextOutput.ScrollToEnd();
                TextOutput.CaretIndex = TextOutput.Text.Length;
            }
        }

        /// <summary>
        /// Adds a trailing newline when one is missing: "abc" becomes "abc\n", while "abc\n" is
        /// left as is.
        /// </summary>
        private string OutputTextLine
        {
            get
            {
                string ret = outText + outTextAppend;
                if (ret.EndsWith("\n"))
                    return ret;
                return ret + "\n";
            }
            set
            {
                if (value.EndsWith("\n"))
                {
                    OutputText = value;
                    return;
                }
                OutputText = value + "\n";
            }
        }

        /// <summary>
        /// Only buffers the text; it appears at the next outputTextTimer tick, up to about 333 ms
        /// later.
        /// </summary>
        protected void AppendText(string text)
        {
            outTextAppend += text;
        }

        /// <summary>
        /// Like AppendText, but makes sure the text ends with a newline.
        /// </summary>
        protected void AppendTextLine(string text)
        {
            if (text.EndsWith("\n"))
            {
                AppendText(text);
                return;
            }

            AppendText(text + "\n");
        }

        /// <summary>
        /// Called when the output text has changed.
        /// </summary>
        private void OnOutputTextChanged(object sender, TextChangedEventArgs e)
        {
            if (bAllowOutputTextChange == true)
                return;

            int outputIndex = TextOutput.CaretIndex;
            int respaceIndex = 0;

            foreach (TextChange change in e.Changes)
            {
                // Example: typing two characters with the caret at 10 leaves it at 12; the net
                // change is 2, so the caret is put back at 10. Only the last change in e.Changes
                // counts.
                respaceIndex = change.AddedLength - change.RemovedLength;
            }
            OutputText = OutputText;
            TextOutput.CaretIndex = Math.Max(outputIndex - respaceIndex, 0);
        }
        #endregion APP OUTPUT END
        #endregion APP FUNCTIONS END

        /// <summary>
        /// Opens the file popup holding the file commands and the recent list.
        /// </summary>
        private void OnClickBtnFile(object sender, RoutedEventArgs e)
        {
            FileMenuPopup.IsOpen = true;
        }
    }
}
