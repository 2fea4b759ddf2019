/*
 * Code-behind for the main window, which shows one of two views, CommandCenter or CommandGUI, and
 * swaps between them when either raises an action request. The constructor moves the title-bar
 * pieces into the window's title content, hides CommandGUI, and registers this window and
 * CommandCenter in Parameters.Commands for use elsewhere. Every way of closing ends in Close(), so
 * OnClosing runs the launcher callback each time. When a project path is set, OnClose first asks
 * whether to save.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;

using System.Reflection;
using System.IO;

namespace FastWizard

{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public delegate void LauncherCloseDelegate();

        /// <summary>
        /// Set through SetLauncherCloseCallback and run from OnClosing; it may stay null.
        /// </summary>
        private LauncherCloseDelegate _launcherCloseDel;
        public void SetLauncherCloseCallback(
             LauncherCloseDelegate del)
        {
            this._launcherCloseDel = del;
        }

        public MainWindow()
        {
            this.InitializeComponent();
            FastControl.TmServiceControl.TmSCServiceSetStopOnClientClose(0);
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            LabelVersion.Content = version;

            // A WPF element can have only one logical parent, so both grids are detached here
            // before being assigned as title content below.
            GridTitleBar.Children.Remove(GridTitleLeft);
            GridTitleBar.Children.Remove(GridTitleRight);
            GridTitleBar.Visibility =System.Windows.Visibility.Hidden;

            TitleBarContent = GridTitleLeft;
            TitleBarInfoContent = GridTitleRight;

            CommandGUI.Visibility = System.Windows.Visibility.Hidden;

            Parameters.Commands.CommandsWindow = this;
            Parameters.Commands.CommandsBase = CommandCenter;
        }

        private void SetTitleFileName()
        {
            // A null or empty path hides the label. Otherwise the label shows only the file name,
            // with the full path as its tooltip; for example, "C:\p\a.fwp" shows "a.fwp".
            if ((Parameters.Project.filePath == null) ||
                (Parameters.Project.filePath == ""))
            {
                TextFileName.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
            TextFileName.ToolTip = Parameters.Project.filePath;
            TextFileName.Content = Path.GetFileName(Parameters.Project.filePath);
            TextFileName.Visibility = System.Windows.Visibility.Visible;
        }

        private void OnActionRequestCommandCenter(object sender, RoutedEventArgs e)
        {
            RoutedActionRequestEventArgs re = e as RoutedActionRequestEventArgs;
            // Only CommandGuiSwitchMapping is acted on. CommandGUI is configured and the title
            // updated before the views swap, so the GUI appears already set up.
            switch (re.Action)
            {
                case ActionRequestEnum.CommandGuiSwitchMapping:
                    CommandGUI.SetConfiguration(re.Action);
                    SetTitleFileName();
                    CommandGUI.Visibility = System.Windows.Visibility.Visible;
                    CommandCenter.Visibility = System.Windows.Visibility.Hidden;
                    break;
                default:
                    break;
            }
        }

        private void OnActionRequestCommandGUI(object sender, RoutedEventArgs e)
        {
            RoutedActionRequestEventArgs re = e as RoutedActionRequestEventArgs;
            switch (re.Action)
            {
                case ActionRequestEnum.CommandCenterSwitch:
                    CommandGUI.Visibility = System.Windows.Visibility.Hidden;
                    CommandCenter.Visibility = System.Windows.Visibility.Visible;
                    // The extra step runs only when Parameter is a boxed true; any other value or
                    // type skips it.
                    if ((re.Parameter is Boolean) &&
                         ((Boolean)re.Parameter == true))
                    {
                        HideCommandGuiContent();
                    }
                    // The custom config file list is refreshed each time control returns to
                    // CommandCenter.
                    CommandCenter.UpdateCustomConfigFiles();
                    break;
                case ActionRequestEnum.CommandGuiExit:
                    this.Close();
                    break;
                default:
                    break;
            }
        }

        private void HideCommandGuiContent()
        {
        }

        private void OnButtonClickedSignOut(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnTitleGridMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                DragMove();
            }
        }

        private void OnClickMinimize(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void OnClose(Object sender, RoutedEventArgs e)
        {
            // With no project open, the window closes without a prompt. For example, Yes saves and
            // then closes, No closes without saving, and Cancel marks the event handled and
            // returns, leaving the window open.
            if ((Parameters.Project.filePath != null) &&
                (Parameters.Project.filePath != ""))
            {
                String projectname = Parameters.Project.filePath;
                projectname = Path.GetFileName(projectname);
                // The message is built as the question text, a space, the file name, a space and
                // the closing text; the title is upper-cased.
                FastBasic.FastMessageBoxResult result =
                    FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow,
                                                  FastBasic.Properties.Resources.ids_fw_mw_QuestionMessage_Text +
                                                  " " + projectname +
                                                  " " + FastBasic.Properties.Resources.ids_se_Exclamation1_2Message_Text,
                                                  FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper(),
                                                  FastBasic.FastMessageBoxButton.YesNoCancel,
                                                  FastBasic.FastMessageBoxImage.Question);
                if (result == FastBasic.FastMessageBoxResult.Yes)
                {
                    CommandGUI.SaveOnExit(this);
                }
                else if (result == FastBasic.FastMessageBoxResult.Cancel)
                {
                    e.Handled = true;
                    return;
                }
            }
            Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The base handler runs first, then the launcher is told the window is closing.
            base.OnClosing(e);

            if (_launcherCloseDel != null)
            {
                _launcherCloseDel();
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Parameters.AppInitialized = true;
        }

        /// <summary>
        /// Hides Window.Show behind a virtual member so that subclasses can override it; this
        /// version only calls the base.
        /// </summary>
        public virtual new void Show()
        {
            base.Show();
        }

    }
}
