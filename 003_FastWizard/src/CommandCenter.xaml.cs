/*
 * Drives the start page: on load it fills a grid with one tile per connected controller and wires
 * each tile's links to handlers here, while buttons open dialogs to create, load or run
 * configurations, print a controller map, launch external tools or pages and open help documents.
 * Create, load and run first stop any running or pending script, then work through the shared
 * Parameters state (Script, Settings, Project, Commands). A successful create or load sends a
 * CommandGuiSwitchMapping action request so the host can switch views. Run and print instead clear
 * the shared project afterwards.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;

using FastControl;
using FastBasic;

namespace FastWizard
{
	public partial class CommandCenter : CommandBase
	{
        public CommandCenter()
		{
			this.InitializeComponent();
		}

        private void OnClickCommandInterface(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Rebuilds the tile grid from scratch on each Loaded event; Loaded can fire again when the
        /// control re-enters the visual tree, so the grid's children are cleared first to keep
        /// tiles from being duplicated.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e) {
            // One zero margin is built here and assigned to every tile; Thickness is a struct, so
            // each tile gets its own copy.
            Thickness margin = new Thickness(0.0);

            // populate sticks view with images
            ListUsbControllers.Children.Clear();
            // Rows are fixed at two and columns are capped at three: with 5 devices nCols is 3,
            // giving six cells, and with 1 device nCols is 1.
            int nRows = 2;
            int nCols = Math.Min(Parameters.Controllers.CountPresentDevices, 3); 

            foreach (HIDController device in Parameters.Controllers.DevicesPresent) {
                ControllerImage image = new ControllerImage(device);
                image.MinImageWidth = 200.0;
                if (device.IsFirmwareAvailable) {
                    image.ShowFirmware = true;
                }
                image.HasDeadzones = device.IsDeadzonesAvailable;
                image.HasLEDControl = (device.LEDControlCount != null);  // better than device.IsWarthog
                // Called only after HasDeadzones and HasLEDControl have been assigned above.
                image.UpdateHardwareSettingButton();
                image.ShowQuickLinks = true;
                image.ClickTestController += new RoutedEventHandler(OnClickTestController);
                image.ClickCalibrateController += new RoutedEventHandler(OnClickCalibrateController);
                // Both configuration links go to the same handler, which tells them apart by
                // e.RoutedEvent; the print link relies on the sender being this tile.
                image.ClickBasicConfiguration += new RoutedEventHandler(OnClickBtnNewConfiguration);
                image.ClickAdvancedConfiguration += new RoutedEventHandler(OnClickBtnNewConfiguration);
                image.ClickPrintMap += new RoutedEventHandler(OnClickPrintMap);

                image.HorizontalAlignment = HorizontalAlignment.Left;
                image.VerticalAlignment = VerticalAlignment.Stretch;
                image.Margin = margin;
                ListUsbControllers.Children.Add(image);
            }
            ListUsbControllers.Rows = nRows;
            ListUsbControllers.Columns = nCols;

            LabelUSBCount.Content = Parameters.Controllers.DevicesPresent.Count.ToString();

            ConfigFiles.InitFiles();
        }

        /// <summary>
        /// Lets other code refresh the custom configuration file list held by ConfigFiles.
        /// </summary>
        public void UpdateCustomConfigFiles() {
            ConfigFiles.UpdateCustomFiles();
        }

        // Called when the New button is clicked
        private void OnClickBtnNewConfiguration(object sender, RoutedEventArgs e) {
    		// A running or pending script is stopped before the dialog opens; the load and run
    		// handlers open with the same guard.
    		if(Parameters.Script.IsScriptRunning || Parameters.Script.IsScriptPending){
                FastControl.TmServiceControl.TmSCScriptStop();
            }

            WindowNewConfiguration wndCreateNewConfig = new WindowNewConfiguration();
            wndCreateNewConfig.Owner = TargetLauncher.AppWindow;
            // A tile's advanced configuration link opens the dialog on the Advanced type.
            if (e.RoutedEvent == ControllerQuickLinksEvents.ClickAdvancedConfigurationEvent)
                wndCreateNewConfig.ComboConfigurationType.SelectedIndex = 1;

            // Only an explicit true result creates the project; false or null, as when the dialog
            // is closed, leaves everything unchanged.
            bool? dialogRes = wndCreateNewConfig.ShowDialog();
            if (dialogRes == true) {
                Parameters.Commands.NewProject(wndCreateNewConfig.ProjectFilePath, wndCreateNewConfig.IsAdvancedConfig);

                // The request is raised from this control with the clicked element as its source,
                // so whichever element handles CommandBase.ActionRequestEvent can switch to the
                // mapping view.
                RoutedActionRequestEventArgs actionRequest = new RoutedActionRequestEventArgs(ActionRequestEnum.CommandGuiSwitchMapping, sender, CommandBase.ActionRequestEvent);
                this.RaiseEvent(actionRequest);
            }
        }

        // Called when clicking on the Load button
        private void OnClickBtnLoadConfiguration(object sender, RoutedEventArgs e) {
    		if(Parameters.Script.IsScriptRunning || Parameters.Script.IsScriptPending){
                FastControl.TmServiceControl.TmSCScriptStop();
            }

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = Parameters.Settings.ConfigFileLocation;
            dlg.DefaultExt = ".fcf"; // Default file extension
            // Filter entries are separated by '|': the first pair shows .fcf files, the second all
            // files.
            dlg.Filter = "TARGET configuration file (*.fcf*) | *.fcf| All Files(*.*) | *.*"; // Filter files by extension
            
            bool hasLoaded;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();
            
            // Process open file dialog box results 
            if (result == true && File.Exists(dlg.FileName) == true){
                hasLoaded = Parameters.Commands.LoadProject(dlg.FileName, false);

                // The view switch is requested only when LoadProject reports success, here through
                // SendActionRequest with this control rather than a raised event.
                if (true == hasLoaded) {
                    Parameters.Commands.SendActionRequest(ActionRequestEnum.CommandGuiSwitchMapping, this);
                }
            }
        }


        // Called when clicking on the Run button next to TARGET Scripts with arrow
        private void OnClickBtnRunConfiguration(object sender, RoutedEventArgs e) {
            if(Parameters.Script.IsScriptRunning || Parameters.Script.IsScriptPending){
                FastControl.TmServiceControl.TmSCScriptStop();
            }

            // Clear run_project_path in the beginning, if launched with "Advanced mapping" later
            Parameters.Project.Clear();

            // Configure open file dialog box
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.InitialDirectory = Parameters.Settings.ConfigFileLocation;
            dlg.DefaultExt = ".fcf"; // Default file extension
            // The first entry lists both .fcf and .tmc files together; the other two narrow the
            // list to one type each.
            dlg.Filter = "TARGET files (*.fcf*, *.tmc*)|*.fcf;*.tmc| TARGET configuration files (*.fcf*) | *.fcf" +
                         "| TARGET Script files (*.tmc*) | *.tmc"; // Filter files by extension
            dlg.FilterIndex = 0; // by default, open .fcf (project) files

            // Show open file dialog box
            bool? result = dlg.ShowDialog();

            // ClearProjectPath at the end runs on every path, including a cancelled dialog or an
            // extension that matched nothing.
            string extension;
            // Process open file dialog box results 
            if (result == true && File.Exists(dlg.FileName) == true) {
                // Path.GetExtension keeps the dot and the comparison is exact and case-sensitive,
                // so "map.fcf" runs as a project, "test.tmc" as a script, and any other extension,
                // including "MAP.FCF", starts nothing.
                extension = Path.GetExtension(dlg.FileName);
                if (extension == ".fcf") {
                    Parameters.Commands.RunProject(dlg.FileName);
                } else if (extension == ".tmc") {
                    Parameters.Commands.Run(dlg.FileName);
                }
            }

            // clear the project path to not change the behaviour for subsequent launches of profiles
            Parameters.ClearProjectPath();
        }

        // A tile's test link starts the device tester, its calibrate link the game controllers
        // panel, as the script wait dialog does.
        private void OnClickTestController(object sender, RoutedEventArgs e) {
            // ExePath is joined by plain concatenation, so it must end with a separator; the full
            // path is appended to the error text so the message shows what could not be started.
            string fileName = Parameters.ExePath + "TARGETDeviceAnalyzer.exe";
            StartProcess(fileName, FastBasic.Properties.Resources.ids_fw_swd_ErrorMessage_Text + "\n" + fileName);
        }

        private void OnClickCalibrateController(object sender, RoutedEventArgs e) {
            StartProcess("joy.cpl", FastBasic.Properties.Resources.ids_fw_swd_Error2Message_Text);
        }

        /// <summary>
        /// A SystemException from Process.Start, such as the Win32Exception raised when the file
        /// cannot be started, is reported in a modal error box owned by the main window; other
        /// exceptions propagate.
        /// </summary>
        private void StartProcess(string fileName, string errorMessage) {
            try {
                Process.Start(fileName);
            } catch (System.SystemException) {
                FastMessageBox.Show(TargetLauncher.AppWindow, errorMessage, FastBasic.Properties.Resources.ids_fw_mw_QuestionTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Error);
            }
        }

        // Prints the map of the clicked tile's controller: the configuration holds just that
        // controller, selected as the New path selects it, and is cleared again afterwards.
        private void OnClickPrintMap(object sender, RoutedEventArgs e) {
            Parameters.Project.Clear();
            // The cast assumes the event came from a ControllerImage tile, as wired in OnLoaded;
            // any other sender throws InvalidCastException.
            Parameters.Project.AddDevice(((ControllerImage)sender).AssociatedController);
            Parameters.Commands.Print(null);
            Parameters.Commands.UnloadProject();
        }

        private void OnBnClickGoFlyNow(object sender, RoutedEventArgs e) {
            WindowFlyNowSelectSoftware wndFlyNowSoftware = new WindowFlyNowSelectSoftware();
            wndFlyNowSoftware.Owner = TargetLauncher.AppWindow;

            // With no associations yet, the user must add one first; if that dialog is not
            // confirmed, the selection window is never shown.
            if(Parameters.GameAssociations.AssociationsList.Count == 0){
                WindowFlyNowAddAssociation wndAddAssociation = new WindowFlyNowAddAssociation();
                wndAddAssociation.Owner = TargetLauncher.AppWindow;

                if (true == wndAddAssociation.ShowDialog()) {
                    // The new association is put into the selection window's list before the
                    // window is shown.
                    wndFlyNowSoftware.AddAssociationItemInList();
                    wndFlyNowSoftware.ShowDialog();
                }
            }else{
                wndFlyNowSoftware.ShowDialog();
            }
            // The association list below the button is rebuilt, as either window may have changed it.
            FlyNowHost.Content = new FlyNowControl();
        }

        /// <summary>
        /// Opens the page through the shell with the Open verb; any failure to start is ignored
        /// without a message.
        /// </summary>
        private void OnBnClickGarbenixJoysticks(object sender, RoutedEventArgs e) {
            Process FAQGarbenix = new Process();
            FAQGarbenix.StartInfo.FileName = "http://support.example/faq";
            FAQGarbenix.StartInfo.Verb = "Open";
            try {
                FAQGarbenix.Start();
            } catch { }
        }

        /// <summary>
        /// Same shell-open pattern as above, with failures ignored.
        /// </summary>
        private void OnBnClickGarbenixSupport(object sender, RoutedEventArgs e) {
            Process GarbenixSupport = new Process();
            GarbenixSupport.StartInfo.FileName = "http://support.example/";
            GarbenixSupport.StartInfo.Verb = "Open";
            try {
                GarbenixSupport.Start();
            } catch { }
        }

        /// <summary>
        /// Same shell-open pattern again, with failures ignored.
        /// </summary>
        private void OnBnClickTargetBugTracker(object sender, RoutedEventArgs e) {
            Process process = new Process();
            process.StartInfo.FileName = "http://shop.example";
            process.StartInfo.Verb = "Open";
            try {
                process.Start();
            } catch { }
        }

        private void OnBnClickGoHowDoI(object sender, RoutedEventArgs e) {
            // Does nothing unless the selection is a ComboBoxItem whose Tag is a string naming the
            // document or link.
            if (ComboBoxHowDoI.SelectedItem == null || !(ComboBoxHowDoI.SelectedItem is ComboBoxItem)) {
                return;
            }
            ComboBoxItem item = ComboBoxHowDoI.SelectedItem as ComboBoxItem;
            if (item.Tag == null || !(item.Tag is String)) {
                return;
            }
            string fileName = item.Tag as String;
            OpenButtonsNamesFile(fileName);
        }

        private void OpenButtonsNamesFile(string fileName) {
            Process cmdprocess = new Process();

            bool isOnlineLink = fileName.StartsWith("http://");
            if (!isOnlineLink) {
                fileName = Parameters.PathTARGETResources + fileName;
			}
            cmdprocess.StartInfo.FileName = fileName;
            try {
                cmdprocess.Start();
            } catch (Exception ex) {
                // Native error code 1155 on a local file shows the first warning alone; every
                // other failure, or that code on a link, shows the second warning followed by
                // ex.Message.
                if (ex is System.ComponentModel.Win32Exception && (ex as Win32Exception).NativeErrorCode == 1155 && !isOnlineLink) {
                    FastMessageBox.Show(TargetLauncher.AppWindow, FastBasic.Properties.Resources.ids_se_Error6Message_Text,
                        FastBasic.Properties.Resources.ids_se_ErrorTitle3_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                } else {
                    FastMessageBox.Show(TargetLauncher.AppWindow,
                        FastBasic.Properties.Resources.ids_se_Error7Message_Text + ex.Message, FastBasic.Properties.Resources.ids_se_ErrorTitle3_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Opens the chosen document as soon as it is picked, then clears the selection so the same
        /// entry can be picked again.
        /// </summary>
        private void OnComboHowDoISelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Setting SelectedIndex to -1 at the end raises this event again synchronously; that
            // nested call only hides the prompt and returns, and the outer call then makes it
            // visible.
            if (ComboBoxHowDoI.SelectedIndex == -1) {
                TextSelectManual.Visibility = Visibility.Hidden;
                return;
            }

            ComboBoxItem item = ComboBoxHowDoI.SelectedItem as ComboBoxItem;
            // A non-string Tag returns before the reset, leaving the selection in place.
            if (item.Tag == null || !(item.Tag is String)) {
                return;
            }
            string fileName = item.Tag as String;
            OpenButtonsNamesFile(fileName);

            ComboBoxHowDoI.SelectedIndex = -1;
            TextSelectManual.Visibility = Visibility.Visible;
        }
	}
}
