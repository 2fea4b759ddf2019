/*
 * Starts the application through a hidden window. It initializes the shared Parameters, sends the
 * plugins folder to the service and reads the command-line arguments. It then either performs a
 * one-shot action and closes or opens the main window. Current holds the first launcher created,
 * and AppWindow exposes that launcher's main window to other code, such as ProjectFileMgmt's error
 * prompt. AppWindow stays null until construction reaches the GUI step. The main window gets
 * CloseTarget as a callback that closes this launcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using FastBasic;

namespace FastWizard
{
    /// <summary>
    /// Logica di interazione per TargetLauncher.xaml
    /// </summary>
    public partial class TargetLauncher : Window
    {
        /// <summary>
        /// Created only when CheckArgs returns true, so in the one-shot paths it stays null and
        /// AppWindow returns null.
        /// </summary>
        private MainWindow TargetMainWindow;
        /// <summary>
        /// Set by the first constructor call only and never reset here.
        /// </summary>
        private static TargetLauncher _current = null;
        public static TargetLauncher Current
        {
            get
            {
                 return _current; 
            }
        }
        public static MainWindow AppWindow
        {
            get
            {
                if (Current != null)
                {
                    return Current.TargetMainWindow;
                }
                return null;
            }
        }

        public TargetLauncher()
        {

            // Later instances do not replace the first one.
            if (_current == null)
                _current = this;

            // initialize parameters
             // ParametersInit returns true even after a failed start; IsShuttingDown tells it.
             bool initialized = Parameters.ParametersInit() && !Parameters.IsShuttingDown;

             // InitializeComponent runs even on a failed start, before the early Close.
             InitializeComponent();

             // A failed start (no service) ends here, without the GUI.
             if (!initialized)
             {
                this.Close();
                return;
             }

             // The zero size and Hidden visibility keep the launcher invisible; it only drives
             // startup.
             this.Width = 0;
             this.Height = 0;
             this.Visibility = System.Windows.Visibility.Hidden ;

             // This happens before any argument is handled, so -r and -f runs start after the
             // plugin folder has been sent.
             FastControl.TmServiceControl.TmSCScriptSendLoadPluginDirectory(Parameters.MakeFullPath("Plugins\\"));


             List<string> arg = App.ArgFiles;
             
             // run command line arguments
             if (CheckArgs(arg))
             {
                 // start the gui
                 TargetMainWindow = new MainWindow();
                TargetMainWindow.SetLauncherCloseCallback(new MainWindow.LauncherCloseDelegate(this.CloseTarget));
                 if (TargetMainWindow.Visibility != Visibility.Visible)
                 {
                     TargetMainWindow.Show();
                    // A project may already be loaded at this point, for example by -l, and in
                    // that case the GUI is asked to switch to its mapping view.
                    if(Parameters.Project.FileLoaded)
                        {
                            Parameters.Commands.SendActionRequest(ActionRequestEnum.CommandGuiSwitchMapping, null);
                        }
                 }
             }
             else
             {
                // CheckArgs returned false because a one-shot action ran, help was shown or an
                // error was reported.
                this.Close();
            }

        }


        /// <summary>
        /// Returns true when at least neededAfter arguments follow index. For ["-t", "500"] with
        /// index 0, Count 2 &gt; 1 passes; ["-t"] fails and shows the error.
        /// </summary>
        private bool CheckParamCount(List<string> args, int index, int neededAfter)
        {
            if ((args.Count > (index + neededAfter)))
            {
                return true;
            }
            else
            {
                FastMessageBox.Show(null, FastBasic.Properties.Resources.ids_fw_tl_Error1Message_Text, FastBasic.Properties.Resources.ids_fw_fnc_ErrorTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
          return false;
            }
        }
        /// <summary>
        /// Options are read in order. -t sets the wait and goes on, so it must come before the
        /// option it should affect, as in "-t 500 -r x.tmc". -help, -r and -f end without opening
        /// the GUI. -l loads and opens the GUI, ignoring anything after it, or ends when its file
        /// is missing. Unknown arguments are skipped, and no options opens the GUI.
        /// </summary>
        private bool CheckArgs(List<string> args)
        {
            for (int i = 0; i < args.Count; i++)
            {
                if (args[i] == "-help")
                {
                    ShowHelp();
                    return false;
                }
                if (args[i] == "-t")
                {
                    if (CheckParamCount(args, i, 1) == false)
                    {
                        return false;
                    }
                    try
                    {
                        // Must parse as an unsigned integer; negative or non-numeric text shows an
                        // error and stops argument handling.
                        Parameters.WaitMs = System.Convert.ToUInt32(args[i+1]);
                    }
                    catch (Exception)
                    {
                         FastMessageBox.Show(null, FastBasic.Properties.Resources.ids_fw_tl_Error2Message_Text, FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                        return false;
                    }
                    // Skips the consumed value so it is not read as an option.
                    i++;
                    continue;
                }
                if (args[i] == "-r")
                {
                    if (CheckParamCount(args, i, 1) == false)
                    {
                        return false;
                    }
                    RunPathFile(args[i+1]);
                    return false;
                }
                if (args[i] == "-l")
                {
                    if (CheckParamCount(args, i, 1) == false)
                    {
                        return false;
                    }
                    return LoadConfiguration(args[i+1]);
                }
                if (args[i] == "-f")
                {
                    if (CheckParamCount(args, i, 1) == false)
                    {
                        return false;
                    }
                    FlyNowAssociation(args[i + 1]);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the first association whose name matches exactly. Extensions are compared
        /// case-sensitively, so a path ending in ".TMC", or with any other extension, does nothing.
        /// </summary>
        private void FlyNowAssociation(string association)
        {
            bool bFound = false;
            AssociationData AD = null ;
            foreach(AssociationData asso in Parameters.GameAssociations.AssociationsList)
            {
                if (asso.AssociationName == association)
                {
                    bFound = true;
                    AD = asso;
                    break;
                }
            }
            if(!bFound)
            {
                    FastMessageBox.Show(null, FastBasic.Properties.Resources.ids_fw_tl_Error3Message_Text, FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                    return;
            }
            // A script association runs as it is, a configuration is first compiled to a script.
            if (System.IO.Path.GetExtension(AD.ConfigurationPath) == ".tmc")
            {
                Parameters.Commands.Run(AD.ConfigurationPath, AD);
            }
            else if (System.IO.Path.GetExtension(AD.ConfigurationPath) == ".fcf")
            {
                Parameters.Commands.RunProject(AD.ConfigurationPath, AD);
            }
        }
        /// <summary>
        /// A missing file closes the launcher and returns false. Otherwise the project is loaded
        /// and true lets the constructor open the GUI.
        /// </summary>
        private bool LoadConfiguration(string strPath)
        {
            // ?controlla se il file esiste
            if(!File.Exists(strPath))
            {
                FastMessageBox.Show(null, FastBasic.Properties.Resources.ids_fw_tl_Error4Message_Text, FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                this.Close();
                return false;
            }
            Parameters.Commands.LoadProject(strPath, false);
            return true;
        }
        /// <summary>
        /// Dispatches on the exact extension without an association; any other extension does
        /// nothing after the existence check.
        /// </summary>
        private void RunPathFile(string strPath)
        {
            if (!File.Exists(strPath))
            {
                FastMessageBox.Show(null, FastBasic.Properties.Resources.ids_fw_tl_Error4Message_Text, FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
                this.Close(); 
                return;
            }

            string strExt = System.IO.Path.GetExtension(strPath);
            if (strExt == ".fcf")
            {
                Parameters.Commands.RunProject(strPath, null);
            }
            else if (strExt == ".tmc")
            {
                Parameters.Commands.Run(strPath, null);
            }
        }

        /// <summary>
        /// The option names are fixed text, and each description comes from the localized
        /// resources.
        /// </summary>
        private void ShowHelp()
        {
            FastMessageBox.Show(null, "-help\n\t" + FastBasic.Properties.Resources.ids_fw_tl_Question1_1Message_Text + "\n-t <value>\n\t" + FastBasic.Properties.Resources.ids_fw_tl_Question1_2Message_Text + "\n-r <filePath>\n\t" + FastBasic.Properties.Resources.ids_fw_tl_Question1_3Message_Text + " (*.fcf, *.tmc files)\n-l <filePath>\n\t" + FastBasic.Properties.Resources.ids_fw_tl_Question1_4Message_Text + " (*.fcf files)\n-f <FlyNowName>\n\t" + FastBasic.Properties.Resources.ids_fw_tl_Question1_5Message_Text, FastBasic.Properties.Resources.ids_fw_tl_QuestionTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Information);
        }


        /// <summary>
        /// Registered with the main window in the constructor, so closing from there also closes
        /// this hidden launcher.
        /// </summary>
        public void CloseTarget()
        {
            this.Close();
        }
        
     }
}
