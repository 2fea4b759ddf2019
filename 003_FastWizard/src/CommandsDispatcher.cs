/*
 * Runs the GUI's project, script and message commands around the shared Parameters state. The
 * project methods load, save, create and unload a ProjectConfig, and an empty path stands for the
 * current Parameters.Project. Running a project goes through GenerateScript and then Run, which
 * shows a wait dialog and hands it RunScript, StopScript and RunGame. Initialize gives two
 * callbacks to TmServiceControl. Service messages then reach MessageArrived, which posts them,
 * under a mutex, to each registered UI element. Each Run registers an output box for its duration
 * and removes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using FastControl;
using Microsoft.Win32;
using FastBasic;
using System.Diagnostics;

namespace FastWizard
{

    /// <summary>
    /// Handled all TARGET GUI commands.
    /// </summary>
    public class CommandsDispatcher 
    {
        /// <summary>
        /// Owner window for the print preview and for the script wait dialog.
        /// </summary>
        protected Window commandsWindow;
        public Window CommandsWindow
        {
            get { return commandsWindow; }
            set { commandsWindow = value; }
        }

        /// <summary>
        /// Element on which SendActionRequest raises its routed events, so it must be set before
        /// that method is called.
        /// </summary>
        protected CommandBase _commandsBase;
        public CommandBase CommandsBase
        {
           get { return _commandsBase; }
           set { _commandsBase = value; }
        }

        /// <summary>
        /// Handlers get the message text and its type, and MessageArrived queues them on each
        /// element's dispatcher.
        /// </summary>
        public delegate void MessageCallbackDelegate(string message, FastControl.enTmOutputType_t type);
        /// <summary>
        /// Holds the most recently registered callback, because RegisterDeviceCallback overwrites
        /// it on every call.
        /// </summary>
        public MessageCallbackDelegate message; 

        /// <summary>
        /// Guards NotificationHandlers so that registering, removing and dispatching do not touch
        /// the dictionary at the same time.
        /// </summary>
        protected ThreadLock hidDevLock = new ThreadLock();

        /// <summary>
        /// GC handles on the two delegates passed to native code in Initialize. They keep the
        /// delegates reachable, so the garbage collector does not collect them while the service
        /// can still call them.
        /// </summary>
        GCHandle mess = new GCHandle();
        GCHandle notif = new GCHandle();

        /// <summary>
        /// Holds one handler per UI element, so registering an element again replaces its handler
        /// instead of adding a second one.
        /// </summary>
        Dictionary<UIElement, MessageCallbackDelegate> NotificationHandlers = new Dictionary<UIElement, MessageCallbackDelegate>();

        public CommandsDispatcher()
        {

        }


        /// <summary>
        /// Create the message and notification callback.
        /// CommandsDispatcher must be initialized after loading Device Database and after initializing UI.
        /// </summary>
        public void Initialize()
        {

            // The delegate is allocated a GC handle before it is passed to the service, so it
            // stays alive for as long as the service holds it.
            TmServiceControl.ServiceMessageCallbackDelegate serviceMessageCallbackDelegate = new TmServiceControl.ServiceMessageCallbackDelegate(ServiceMessageCallback);

            mess = GCHandle.Alloc(serviceMessageCallbackDelegate);

            unsafe
            {
                // Zero is passed as the context value, and the callbacks ignore their param
                // argument.
                TmServiceControl.TmSCSetMessageCallback(serviceMessageCallbackDelegate, (nint)0);

                TmServiceControl.ServiceNotificationCallbackDelegate serviceNotificationCallbackDelegate = new TmServiceControl.ServiceNotificationCallbackDelegate(ServiceNotificationCallback);
                notif = GCHandle.Alloc(serviceNotificationCallbackDelegate);
                TmServiceControl.TmSCSetNotifCallback(serviceNotificationCallbackDelegate, (nint)0);
            }
        }
        /// <summary>
        /// to make TARGET more thread safe because register devices should be done on the dispatcher thread!
        /// </summary>
        public class ThreadLock
        {
            /// <summary>
            /// A Mutex is owned by a thread: the thread that locks it must be the one that unlocks
            /// it, and that thread may lock it again without blocking.
            /// </summary>
            System.Threading.Mutex threadMutex = new System.Threading.Mutex();
            /// <summary>
            ///  Lock a mutex
            /// </summary>
            /// <param name="label">debug ouptut</param>
            public bool Lock(string label)
            {
                // WaitOne with no timeout blocks until the mutex is acquired, so whenever it
                // returns normally the result is true.
                bool ret = threadMutex.WaitOne();
                return ret;
            }
            /// <summary>
            /// Unlock a mutex
            /// </summary>
            public void UnLock()
            {
                // ReleaseMutex throws if the calling thread does not own the mutex, so every
                // UnLock must follow a Lock on the same thread.
                threadMutex.ReleaseMutex();
            }
        }


        #region Project Commands

        /// <summary>
        /// Get a project from file path, the project is loaded.
        /// </summary>
        /// <param name="filePath">project path</param>
        /// <returns>reference to loaded project or null if error</returns>
        protected ProjectConfig GetProject(string filePath)
        {
            bool ret;
            // An empty path returns the current project as it stands, without reloading it from
            // disk, which is what GenerateScript(null) and Print(null) rely on.
            if (string.IsNullOrEmpty(filePath))
            {
                return Parameters.Project;
            }
            // Otherwise a fresh ProjectConfig is loaded, and Parameters.Project is left untouched.
            ProjectConfig project = new ProjectConfig();
            project.filePath = filePath;
            ret = project.LoadFile();
            if (!ret)
            {
                return null;
            }
            project.FileLoaded = true;
            return project;
        }

        /// <summary>
        /// Save a project.
        /// </summary>
        /// <param name="project">the project to save</param>
        /// <param name="filePath">the file path, if null use the one in project</param>
        protected bool Save(ProjectConfig project, string filePath)
        {
            // A null path saves to the project's own path. A given path updates both filePath and
            // ConfigurationFilePath, so the recent-files list records the new location.
            if (filePath != null)
            {
                project.filePath = filePath;
                project.ConfigurationFilePath = filePath;
            }
            bool ret = project.SaveFile();
            if (ret)
            {
                // The file is added to the recent list only when SaveFile reports success.
                Parameters.Settings.AddConfigFileToList(project.ConfigurationFilePath);
            }
            // A canceled or failed save returns before the running script is stopped and before
            // the project path is cleared.
            if (project.SaveCanceled || !ret)
            {
                return false;
            }
            // After a successful save, the project is marked not loaded, any running or pending
            // script is stopped, and the project path is cleared.
            project.FileLoaded = false;
            if (Parameters.Script.IsScriptRunning || Parameters.Script.IsScriptPending)
            {
                TmServiceControl.TmSCScriptStop();
            }
            Parameters.ClearProjectPath();
            return true;
        }

        /// <summary>
        /// Opens a print preview for the project at filePath, or for the current project when the
        /// path is empty. It returns false only when loading fails, and otherwise returns true once
        /// the modal window closes. printInfo is passed through to every print control.
        /// </summary>
        public bool Print(string filePath, string printInfo = null)
        {
            ProjectConfig project = GetProject(filePath);
            if (project == null) return false;
            PrintWindow printWindow = new PrintWindow();
            printWindow.Owner = commandsWindow;
            List<PrintControlBase> printControlList = new List<PrintControlBase>();
            // Each selected device adds a device-specific control when its HardwareId matches, and
            // always adds a table control. For example, two devices with one match give three
            // pages.
            foreach (HIDController device in project.SelectedDevices)
            {
                PrintControlBase printControl = null;
                // The first substring match wins, and some pairs of IDs map to the same control
                // class. An unmatched device gets only the table.
                if (device.HardwareId.Contains("VID_044F&PID_0400"))
                { printControl = new PrintControlCougarJoystick(); }
                else if (device.HardwareId.Contains("VID_044F&PID_0402"))
                { printControl = new PrintControlWarthogJoystick(); }
                else if (device.HardwareId.Contains("VID_044F&PID_0403"))
                { printControl = new PrintControlWarthogJoystickF12(); }
                else if (device.HardwareId.Contains("VID_044F&PID_0404"))
                { printControl = new PrintControlWarthogThrottle(); }
                else if (device.HardwareId.Contains("VID_044F&PID_B10A"))
                { printControl = new PrintControlT16000(); }
                else if (device.HardwareId.Contains("VID_044F&PID_B351") || device.HardwareId.Contains("VID_044F&PID_B352"))
                { printControl = new PrintControlMFD(); }
                else if (device.HardwareId.Contains("VID_044F&PID_B687"))
                { printControl = new PrintControlT16000Throttle(); }
                else if (device.HardwareId.Contains("VID_044F&PID_B679"))
                { printControl = new PrintControlTFRPRudder(); }
                else if (device.HardwareId.Contains("VID_044F&PID_B10B"))
                { printControl = new PrintControlT16000Left(); }
                else if (device.HardwareId.Contains("VID_044F&PID_B68F"))
                { printControl = new PrintControlTFRPHARudder(); }
                else if (device.HardwareId.Contains("VID_044F&PID_0405"))
                { printControl = new PrintControlA320Pilot(); }
                else if (device.HardwareId.Contains("VID_044F&PID_0406"))
                { printControl = new PrintControlA320Copilot(); }
                else if (device.HardwareId.Contains("VID_044F&PID_0407"))
                { printControl = new PrintControlTCAQuadrant(); }
                else if (device.HardwareId.Contains("VID_044F&PID_0408"))
                { printControl = new PrintControlTCAQuadrant(); }
                else if (device.HardwareId.Contains("VID_044F&PID_040A"))
                { printControl = new PrintControlQBoeing(); }
                else if (device.HardwareId.Contains("VID_044F&PID_040B"))
                { printControl = new PrintControlQBoeing(); }
                else if (device.HardwareId.Contains("VID_044F&PID_0409"))
                { printControl = new PrintControlTCAYokeBoeing(); }
                if (printControl != null)
                {
                    printControl.AssociateController(device, project, printInfo);
                    printControlList.Add(printControl);
                }
                PrintControlTable table = new PrintControlTable();
                table.AssociateController(device, project, printInfo);
                printControlList.Add(table);
            }

            printWindow.SetPrintPreview(printControlList);
            // ShowDialog is modal, so Print returns only after the preview window is closed.
            printWindow.ShowDialog();
            return true;
        }

        /// <summary>
        /// Create a new project.
        /// </summary>
        /// <param name="filePath">the file path, if null use the one in project</param>
        public void NewProject(string filePath, bool advancedConfig)
        {
            //Load Default project
            Parameters.Project.Clear();
            // The current project object is cleared in place rather than replaced. Its path may be
            // null until it is saved.
            Parameters.Project.FileLoaded = false;
            Parameters.Project.filePath = filePath;
            Parameters.Project.IsAdvancedConfig = advancedConfig;
        }

        /// <summary>
        /// Save the current project.
        /// </summary>
        public bool SaveProject()
        {
            ProjectConfig project = Parameters.Project;
            // A read-only project is never overwritten in place: the user must choose a new file,
            // and cancelling the dialog returns false.
            if (project.IsReadOnly == true)
            {
                if (SaveProjectAs() == true)
                {
                    return true;
                }
                return false;
            }
            return Save(project, null);
        }

        /// <summary>
        /// Save the current project to file path.
        /// </summary>
        public bool SaveProjectAs()
        {
            ProjectConfig project = Parameters.Project;
            SaveFileDialog dialog = new SaveFileDialog();

            // Limits the dialog to project files and appends the project extension when the user
            // types none.
            dialog.Filter = "TARGET project files (*.fcf*)|*.fcf";
            dialog.DefaultExt = ".fcf";
            dialog.FilterIndex = 0;
            dialog.RestoreDirectory = true;

            // ShowDialog returns a nullable bool, and only true means a file was chosen.
            if (dialog.ShowDialog() == true)
            {
                return Save(project, dialog.FileName);
            }
            return false;
        }

        /// <summary>
        /// Clears the current project, its stored path and its loaded flag, while keeping the same
        /// Parameters.Project object.
        /// </summary>
        public void UnloadProject()
        {
            Parameters.Project.Clear();
            Parameters.ClearProjectPath();
            Parameters.Project.FileLoaded = false;
        }

        /// <summary>
        /// Load a project to be used by user.
        /// </summary>
        /// <param name="filePath">project to load</param>
        /// <returns>true if ok</returns>
        public bool LoadProject(string filePath, bool bIsReadOnly=false)
        {
            bool ret = false;
            //read config file
            ProjectConfig project = GetProject(filePath);
            // Parameters.Project is replaced only when loading succeeds. With an empty path, the
            // current project is kept and only its read-only flag changes.
            if (project == null) return ret;
            //Load this project
            Parameters.Project = project;
            Parameters.Project.IsReadOnly = bIsReadOnly;
            return true;
        }

        #endregion // project commands

        #region Request Commands
        /// <summary>
        /// Send a Action request to device panel as a routed command.
        /// </summary>
        /// <param name="req">request type</param>
        /// <param name="param">param content</param>
        public void SendActionRequest(ActionRequestEnum req, Object param)
        {
            // Packs the request into routed event args and raises them on CommandsBase, so a
            // handler for CommandBase.ActionRequestEvent can pick them up.
            _commandsBase.RaiseEvent(new RoutedActionRequestEventArgs(req, param, CommandBase.ActionRequestEvent));
        }
    
        #endregion //Request Commands

        #region Script Commands

        /// <summary>
        /// Get a file path to compile Project.
        /// </summary>
        private string GetAutomaticScriptPath(string filePath)
        {
            // The script is named after the project file; for example, "projects/myproj.fcf" gives
            // UserScriptsPath + "myproj.tmc". No separator is inserted, so UserScriptsPath has to
            // end with one.
            string projectName = Path.GetFileNameWithoutExtension(filePath);
            string scriptPath = Parameters.UserScriptsPath + projectName + ".tmc";
            return scriptPath;
        }

        /// <summary>
        /// Generate a project or the current one.
        /// </summary>
        /// <param name="filePath">the file path, if null use the current project</param>
        /// <returns>the file path of the generated file</returns>
        public string GenerateScript(string filePath = null)
        {
            ProjectConfig project = GetProject(filePath);
            if (project == null)
            {
                return null;
            }

            // The path is returned after generation without checking any result, so callers see
            // null only when the project fails to load.
            string scriptFilePath = GetAutomaticScriptPath(project.filePath);
            ScriptMgmt scriptMgr = new ScriptMgmt(project);
            scriptMgr.GenerateScript(scriptFilePath, null);
            
            return scriptFilePath;
        }

        /// <summary>
        /// Compile and run a project.
        /// </summary>
        /// <param name="projectFilePath">the file path, if null use the current project</param>
        /// <param name="data">the game to launch, or null</param>
        public bool RunProject(string projectFilePath = null, AssociationData data = null)
        {
            // A null or empty path from GenerateScript means no project could be loaded, and the
            // method returns false without running anything.
            string scriptFilePath = GenerateScript(projectFilePath);

            if (String.IsNullOrEmpty(scriptFilePath))
                return false;

            return Run(scriptFilePath, data);
        }

        /// <summary>
        /// Run a script file.
        /// </summary>
        /// <param name="scriptFilePath">the script to run</param>
        /// <param name="data">the game to launch, or null</param>
        public bool Run(string scriptFilePath, AssociationData data = null)
        {
            // A fresh output box is built for each run, at 600 by 300, to show the messages of
            // that run.
            OutputTextBox outputTextBox = new OutputTextBox();
            outputTextBox.Width = 600;
            outputTextBox.Height = 300;

            object[] parms = new object[1];
            parms[0] = scriptFilePath;

            // Registering the box makes MessageArrived post service messages to it on its own
            // dispatcher, including the launch notice from RunGame.
            RegisterDeviceCallback(outputTextBox, outputTextBox.MessageCallback);

            // Without association data, the game arguments are null, and RunGame then does nothing
            // because the game path is null.
            if(data == null)
                ScriptWaitDialog.ShowWaitDialog(RunScript, parms, commandsWindow, FastBasic.Properties.Resources.ids_fw_gui_ScriptWaitDialogTitle_Text.ToUpper(), StopScript, outputTextBox, RunGame, null, null, null, true);
            else
                ScriptWaitDialog.ShowWaitDialog(RunScript, parms, commandsWindow, FastBasic.Properties.Resources.ids_fw_gui_ScriptWaitDialogTitle_Text.ToUpper(), StopScript, outputTextBox, RunGame, data.GamePath, data.GameParameters, data.GameWorkingDir, true);

            // The box is unregistered once the dialog returns, so no further messages are posted
            // to it.
            RemoveDeviceCallback(outputTextBox);

            // Always returns true, whatever the script or the game did.
            return true;
        }


        public void RunGame(string gamePath, string gameParams, string gameWorkingDir)
        {
            // A null or empty game path skips launching altogether.
            if (gamePath != null && gamePath != "")
            {
                // Leading and trailing double quotes are stripped, so "\"game.exe\"" becomes
                // "game.exe". TrimStart and TrimEnd remove every repeated quote.
                string tmpPath = gamePath.TrimStart('"');
                gamePath = tmpPath.TrimEnd('"');

                Process p = new Process();

                p.StartInfo.FileName = gamePath;
                if (gameParams != null && gameParams != "")
                    p.StartInfo.Arguments = gameParams;
                if (gameWorkingDir != null && gameWorkingDir != "")
                    p.StartInfo.WorkingDirectory = gameWorkingDir;
                // The "Open" verb and the given working directory are set on StartInfo before
                // Start is called.
                p.StartInfo.Verb = "Open";
                 
                //launch it
                string command_line = gamePath +" "+ ((gameParams != null) ? gameParams : "");
                // The launch notice goes through ServiceMessageCallback, so it reaches the
                // registered output boxes just like service messages.
                ServiceMessageCallback(0, "Launching <" + command_line + ">", enTmOutputType_t.msgInfo);
                try
                {
                    p.Start();
                }
                catch (SystemException)
                {
                    // A failed start that throws a SystemException shows an error box naming the
                    // path, instead of letting the exception propagate.
                    FastMessageBox.Show(null, FastBasic.Properties.Resources.ids_se_Information1Message_Text + gamePath, FastBasic.Properties.Resources.ids_se_ErrorTitle3_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                }
            }
        }
        
        /// <summary>
        /// Run script callback delegate for service control, used by ScriptWaitDialog
        /// </summary>
        /// <param name="param">the param for script to run: only one string for file path</param>
        private object RunScript(object[] param)
        {
            // param[0] is the script path that Run packed. The method returns whatever
            // Parameters.Script.RunScript returns, or null when no path was given.
            if (param[0] != null)
            {
                string path = param[0].ToString();
                return Parameters.Script.RunScript(path);
            }
            return null;
        }
        /// <summary>
        /// Stop script callback delegate for service control, used by ScriptWaitDialog
        /// </summary>
        private bool StopScript()
        {
            // Always reports success once the stop request has been made.
            Parameters.Script.StopScript();
            return true;
        }

        /// <summary>
        /// Output controller messages.
        /// </summary>
        /// <param name="param">unused</param>
        /// <param name="message">the message to show</param>
        /// <param name="type">the message type</param>
        int ServiceMessageCallback(nint param, string message, enTmOutputType_t type)
        {
            // Service messages are written to the console and then passed to MessageArrived. The
            // service always receives 0.
            Console.WriteLine("ServiceMessageCallback: " + message);
            MessageArrived(message, type);

            return 0;
        }

        void MessageCallback(string message, enTmOutputType_t type)
        {
            switch (type)
            {
                case enTmOutputType_t.msgError:
                    if (!message.Contains("Error"))
                    {
                        message = "Error: " + message;
                    }
                    break;
                case enTmOutputType_t.msgErrorCompile:
                    if (!message.Contains("Error"))
                    {
                        message = "Compile Error: " + message;
                    }
                    break;
            }
        }
        #endregion // script commands

        #region Notification System

       

        /// <summary>
        /// Stores messageCb both in the public message field and as wnd's handler. An existing
        /// entry for wnd is overwritten, not duplicated.
        /// </summary>
        public void RegisterDeviceCallback(UIElement wnd, MessageCallbackDelegate messageCb)
        {          
            message = messageCb;

            hidDevLock.Lock("RegisterDeviceCallback");      
            if (!NotificationHandlers.ContainsKey(wnd))
            {
                NotificationHandlers.Add(wnd, message);
            }
            else
            {
                NotificationHandlers[wnd] = message;
            }
            hidDevLock.UnLock();
        }

        public void RemoveDeviceCallback(UIElement wnd)
        {
            hidDevLock.Lock("RemoveDeviceCallback");
            // Removing an element that was never registered does nothing.
            NotificationHandlers.Remove(wnd);
            hidDevLock.UnLock();
        }
        /// <summary>
        /// BeginInvoke queues each handler on its element's own dispatcher and returns at once, so
        /// the lock is held only while posting, not while handlers run. Null handlers are skipped,
        /// and the method always returns 0.
        /// </summary>
        public UInt32 MessageArrived(string message, enTmOutputType_t type)
        {
            hidDevLock.Lock("MessageArrived");
            //dispatch messsages to all registered handles
            foreach (UIElement wnd in NotificationHandlers.Keys)
            {
                if (NotificationHandlers[wnd] != null)
                    wnd.Dispatcher.BeginInvoke(DispatcherPriority.Normal, NotificationHandlers[wnd], message, type);
            }
            hidDevLock.UnLock();
            return 0;
        }

        /// <summary>
        /// Service notifications are only written to the console, and 0 is returned to the service.
        /// </summary>
        int ServiceNotificationCallback(nint param, enTmServiceNotification_t enNotif, UInt32 SerialNo)
        {
            Console.WriteLine("ServiceNotificationCallback: " + enNotif + " Serial: " + SerialNo);
            return 0;
        }

        #endregion

    }
}
