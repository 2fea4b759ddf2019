/*
 * Drives a step-by-step wizard for configuring HID controllers. A state machine moves through
 * selecting controllers, configuring options, mapping axes and mapping controls. Each state shows
 * one grid and its own set of Back/Save/Next/Finish buttons. The constructor caches one
 * ControllerImage per connected device, keyed by serial number, and links the child views so they
 * receive each other's HID element events. The Next and Back handlers read crtState and call
 * SwitchTo. Leaving the selection step writes the chosen images into Parameters.Project and builds
 * the mapping views from that selection. Several exit paths clear the views, unload the project
 * and raise a CommandCenterSwitch request.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Windows.Markup;
using System.Windows.Threading;
using FastBasic;

namespace FastWizard
{
    public partial class CommandGUI : CommandBase
    {
        // Define the internal state of the GUI.
        public enum GUIState
        {
            /// <summary>
            /// None shows no grid and clears the child content. The other values are the wizard
            /// steps, but Next from SelectController jumps straight to MapAxes.
            /// </summary>
            None = 0,
            SelectController,
            Configuration,
            MapAxes,
            MapControls,
        }

        // Represents the internal state machine.
        GUIState crtState;

        // Creates the images for each HID device.
        public void InitializeModels()
        {
            // Called from the constructor. Every device in Parameters.Controllers.Devices gets an
            // image keyed by SerialNo. Dictionary.Add throws ArgumentException if two devices
            // report the same serial number, so serial numbers must be unique here.
            ControllerImage controllerImg;
            foreach (HIDController dev in Parameters.Controllers.Devices)
            {
                controllerImg = CreateControllerImage(dev);

                // Add the Controller image to the Images dictionary.
                CachedModelsDict.Add(dev.SerialNo, controllerImg);
            }
        }

        /// <summary>
        /// Every image, cached or not, gets both click events wired to this class, so selection
        /// clicks always come back to OnControllerImgClickCheckSelect. IsDevicePlugged is read only
        /// once, here, so a cached image keeps the plug state it had when it was built.
        /// </summary>
        protected ControllerImage CreateControllerImage(HIDController dev)
        {
            ControllerImage controllerImg = new ControllerImage(dev);
            controllerImg.MinImageWidth = 200;
            controllerImg.IsDevicePlugged = dev.IsDevicePlugged;
            controllerImg.HorizontalAlignment = HorizontalAlignment.Center;
            controllerImg.VerticalAlignment = VerticalAlignment.Stretch;
            controllerImg.Margin = new Thickness(20);

            // Assign the event handler to the Check button.
            controllerImg.ClickCheckRadio +=
                new RoutedEventHandler(this.OnControllerImgClickCheckRadio);
            controllerImg.ClickCheckSelect +=
                new RoutedEventHandler(this.OnControllerImgClickCheckSelect);
            return controllerImg;
        }
        /// <summary>
        /// Returns the cached image for the controller's serial number. When the cache is empty or
        /// has no entry for that serial, a new image is built and returned without being stored in
        /// CachedModelsDict.
        /// </summary>
        public ControllerImage GetModel(HIDController controller)
        {
            if (CachedModelsDict.Keys.Count == 0)
            {
                return CreateControllerImage(controller);
            }
            else if (!CachedModelsDict.ContainsKey(controller.SerialNo))
            {
                return CreateControllerImage(controller);
            }
            else
            {
                return CachedModelsDict[controller.SerialNo];
            }
        }

        /// <summary>
        /// Filled by InitializeModels and read by GetModel. BuildControllersImage reuses these same
        /// instances, so each image's IsSelected and check states carry over each time
        /// ListControllers is rebuilt.
        /// </summary>
        public Dictionary<UInt32, ControllerImage> CachedModelsDict =
            new Dictionary<UInt32, ControllerImage>();

        // Constructor of the CommandGUI class.
        public CommandGUI()
        {
            // Must run first, because the named XAML elements used below (ControllerModel,
            // EventsView, the grids) are null until it has run.
            InitializeComponent();

            // The dictionary field initializer has already run before this constructor body, so
            // the cache exists when it is filled here.
            InitializeModels();

            // Event dependencies
            ParametersAdvanced.AddHidElementSource(ControllerModel);
            // Registers HID element sources: ParametersAdvanced takes ControllerModel and
            // EventsView, EventsView takes ParametersAdvanced back, and AxesResponse takes
            // AxesMapping.
            ParametersAdvanced.AddHidElementSource(EventsView);
            EventsView.AddHidElementSource(ParametersAdvanced);
            AxesResponse.AddHidElementSource(AxesMapping);
            // Drop events from the controller model and the events view are forwarded with only
            // their DragEventArgs.
            ControllerModel.Drop += (s, e) => OnDropSelectControl(e);
            EventsView.Drop += (s, e) => OnDropSelectEvents(e);
            // The SwitchTo(None) call below also empties ListControllers, so the selection list
            // stays empty until BuildControllersImage refills it from the cache.
            HideAll();

            // Switch to the None state; all items should be hidden.
            this.SwitchTo(GUIState.None);
        }

        /// <summary>
        /// SetConfiguration hides the menu again when the mapping wizard is entered.
        /// </summary>
        public void ShowMenu()
        {
            this.GuiMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only the four step grids are hidden. Button visibility is left for the SwitchTo case
        /// that shows a step.
        /// </summary>
        private void HideAll()
        {
            this.GridSelectControllers.Visibility = Visibility.Hidden;
            this.GridConfigOptions.Visibility = Visibility.Hidden;
            this.GridAxesConfig.Visibility = Visibility.Hidden;
            this.GridControlsConfig.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Do the creation of all elements that are defined after the Controller selection.
        /// This function must be called only once the selection is fixed.
        /// </summary>
        protected void InitializeVisuals()
        {
            // An empty EventMapping means there is no mapping yet, so a configuration is created
            // before the views below read it. A project that already has mappings keeps them.
            if (Parameters.Project.EventMapping.Count == 0)
            {
                Parameters.Project.CreateConfig(true);
            }

            // Order matters: the virtual axes are built before AxesMapping customises them, and
            // EventsView is initialised with the advanced flag before UpdateMapping fills it.
            BuildAxisElements();

            AxesMapping.InitializeCustomization();
            EventsView.InitializeMapping(Parameters.Project.IsAdvancedConfig);
            EventsView.UpdateMapping();
            // Reads Parameters.Project.SelectedDevices, so the selection must already be written
            // to the project. OnClickNext ensures this by calling UpdateSelectedControllers first.
            BuildControllersModel();

            ParametersAdvanced.AdvancedMode = Parameters.Project.IsAdvancedConfig;
        }

        /// <summary>
        /// Shows the requested step and only then stores it in crtState. If MapAxes redirects, the
        /// inner call stores MapControls and the outer call returns before it can overwrite it. An
        /// unlisted value returns with everything hidden and crtState unchanged.
        /// </summary>
        protected void SwitchTo(GUIState state)
        {
            // Hide all until we know better.
            HideAll();

            switch (state)
            {
                case GUIState.None:
                    {
                        // This also removes the images from ListControllers but not from
                        // CachedModelsDict. Entering SelectController later rebuilds the list from
                        // the same instances.
                        this.ClearCommandGuiControlsContent();
                    }
                    break;

                case GUIState.SelectController:
                    {
                        // true shows check boxes rather than radio buttons on each image.
                        BuildControllersImage(true);
                        // For each image, Next is enabled exactly when SelectedDevices is
                        // non-empty. With no images at all, Next keeps its previous state. An
                        // image is marked selected if its controller matches one in
                        // SelectedDevices, and other images keep their old IsSelected. Example:
                        // SelectedDevices {A}, list [A, B] gives A selected, B unchanged and Next
                        // enabled.
                        foreach (ControllerImage img in this.ListControllers.Children)
                        {
                            if (Parameters.Project.SelectedDevices.Count == 0)
                            {
                                BtnNext.IsEnabled = false;
                            }
                            else
                            {
                                BtnNext.IsEnabled = true;
                            }
                            foreach (HIDController controller in Parameters.Project.SelectedDevices)
                            {
                                if (img.AssociatedController == controller)
                                {
                                    img.IsSelected = true;
                                    break;
                                }
                            }
                        }

                        // SaveAxesMapping(true) runs on entry to SelectController, Configuration
                        // and MapControls, meaning on every transition except into MapAxes and
                        // None.
                        AxesResponse.SaveAxesMapping(true);
                        this.GridSelectControllers.Visibility = Visibility.Visible;
                        this.GridConfigOptions.Visibility = Visibility.Hidden;
                        this.GridAxesConfig.Visibility = Visibility.Hidden;
                        this.GridControlsConfig.Visibility = Visibility.Hidden;

                        // Only Next is visible on the first step.
                        this.BtnBack.Visibility = Visibility.Hidden;
                        this.BtnSave.Visibility = Visibility.Hidden;
                        this.BtnNext.Visibility = Visibility.Visible;
                        this.BtnFinish.Visibility = Visibility.Hidden;
                    }
                    break;

                case GUIState.Configuration:
                    {
                        // The options step offers Back and Next only.
                        this.BtnBack.Visibility = Visibility.Visible;
                        this.BtnSave.Visibility = System.Windows.Visibility.Hidden;
                        this.BtnNext.Visibility = Visibility.Visible;
                        this.BtnFinish.Visibility = System.Windows.Visibility.Hidden;

                        AxesResponse.SaveAxesMapping(true);
                        this.GridSelectControllers.Visibility = Visibility.Hidden;
                        this.GridConfigOptions.Visibility = Visibility.Visible;
                        this.GridAxesConfig.Visibility = Visibility.Hidden;
                        this.GridControlsConfig.Visibility = Visibility.Hidden;
                    }
                    break;

                case GUIState.MapAxes:
                    {
                        // These buttons are set before a possible redirect. The MapControls case
                        // never touches BtnSave, so Save stays visible after the redirect.
                        this.BtnBack.Visibility = Visibility.Visible;
                        this.BtnSave.Visibility = Visibility.Visible;
                        this.BtnNext.Visibility = Visibility.Visible;
                        this.BtnFinish.Visibility = System.Windows.Visibility.Hidden;

                        // False when every selected device has serial 1004 or 1005, or when no
                        // device is selected.
                        if (!ShowAxesMapping())
                        {
                            // The Driving and Racing controllers don't need axes mapping.
                            SwitchTo(GUIState.MapControls);
                            // Returning here skips the crtState assignment at the end, so the
                            // MapControls value stored by the inner call is kept.
                            return;
                        }
                        else
                        {
                            this.GridSelectControllers.Visibility = Visibility.Hidden;
                            this.GridConfigOptions.Visibility = Visibility.Hidden;
                            this.GridAxesConfig.Visibility = Visibility.Visible;
                            this.GridControlsConfig.Visibility = Visibility.Hidden;
                        }
                    }
                    break;

                case GUIState.MapControls:
                    {
                        // BtnSave is not set in this case. It keeps whatever visibility the
                        // previous step gave it, for example visible when coming from MapAxes.
                        AxesResponse.SaveAxesMapping(true);
                        this.GridSelectControllers.Visibility = Visibility.Hidden;
                        this.GridConfigOptions.Visibility = Visibility.Hidden;
                        this.GridAxesConfig.Visibility = Visibility.Hidden;
                        this.GridControlsConfig.Visibility = Visibility.Visible;

                        this.BtnBack.Visibility = Visibility.Visible;
                        this.BtnNext.Visibility = Visibility.Hidden;
                        this.BtnFinish.Visibility = Visibility.Visible;
                    }
                    break;

                // An unknown state leaves every grid hidden and does not update crtState.
                default:
                    return;
            }

            // Finally update the internal state to the desired value.
            crtState = state;
        }
        /// <summary>
        /// Returns true as soon as one selected device has a serial other than 1004 and 1005.
        /// Example: serials {1004, 2000} give true, {1004, 1005} give false, and an empty selection
        /// gives false.
        /// </summary>
        bool ShowAxesMapping()
        {
            foreach (HIDController controller in Parameters.Project.SelectedDevices)
            {
                if (controller.SerialNo != 1004 && controller.SerialNo != 1005)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// CommandGuiSwitch only resets to None. CommandGuiSwitchMapping hides the menu, syncs the
        /// project's devices from the current images without the warning dialog, and then opens the
        /// selection step. Any other request value is ignored. If ListControllers is empty at that
        /// moment, no device is added or removed.
        /// </summary>
        public void SetConfiguration(ActionRequestEnum enConfig)
        {
            switch (enConfig)
            {
                case ActionRequestEnum.CommandGuiSwitch:
                    this.SwitchTo(GUIState.None);
                    break;
                case ActionRequestEnum.CommandGuiSwitchMapping:
                    GuiMenu.Visibility = Visibility.Hidden;
                    UpdateSelectedControllers(false);
                    this.SwitchTo(GUIState.SelectController);
                    break;
            }
        }

        /// <summary>
        /// Order matters: the project is saved before UnloadProject discards its data. The check
        /// boxes are cleared before SwitchTo(None) empties the list. The exit request is raised
        /// last, with the caller as source.
        /// </summary>
        public void SaveOnExit(object sender)
        {
            this.ControllerModel.Clear();
            this.EventsView.Clear();

            // Save existing mapping and response mapping before switching.
            Parameters.Commands.SaveProject();

            // The images come from CachedModelsDict and are reused, so their checks would
            // otherwise carry over into the next wizard session.
            foreach (ControllerImage img in this.ListControllers.Children)
            {
                img.CheckSelect.IsChecked = false;
            }

            // Reset The backed data members
            Parameters.Commands.UnloadProject();
            this.SwitchTo(GUIState.None);

            // Raise the command "exit" signal.
            this.RaiseEvent(new RoutedActionRequestEventArgs(
                ActionRequestEnum.CommandCenterSwitch,
                sender,
                ActionRequestEvent));
        }

        // Clears the content of all child controls.
        public void ClearCommandGuiControlsContent()
        {
            // Removes the images from the list only. The cached instances survive and are added
            // again by BuildControllersImage.
            this.ListControllers.Children.Clear();
            this.AxesMapping.Clear();
            this.AxesResponse.Clear();
            this.EventsView.Clear();
            this.ParametersAdvanced.Clear();
        }

        // Event Handlers
        void OnControllerImgClickCheckRadio(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps controllers whose HardwareId contains "PID_0402" and those containing "PID_0403"
        /// from being selected together. Selecting one kind deselects every image of the other
        /// kind. Next is then enabled when any image remains selected. Example: a 0403 image is
        /// selected and the user selects a 0402 image, so the 0403 image is deselected and Next
        /// stays enabled.
        /// </summary>
        void OnControllerImgClickCheckSelect(object sender, RoutedEventArgs e)
        {
            ControllerImage img = (ControllerImage)sender;

            if (img.IsSelected)
            {
                if (img.AssociatedController.HardwareId.Contains("PID_0402"))
                {
                    foreach (ControllerImage Oppimg in this.ListControllers.Children)
                    {
                        if (Oppimg.AssociatedController.HardwareId.Contains("PID_0403"))
                        {
                            Oppimg.IsSelected = false;
                        }
                    }
                }
            }

            if (img.IsSelected)
            {
                if (img.AssociatedController.HardwareId.Contains("PID_0403"))
                {
                    foreach (ControllerImage Oppimg in this.ListControllers.Children)
                    {
                        if (Oppimg.AssociatedController.HardwareId.Contains("PID_0402"))
                        {
                            Oppimg.IsSelected = false;
                        }
                    }
                }
            }

            // Next is enabled on the first selected image found and disabled when none is
            // selected.
            foreach (ControllerImage Checkimg in this.ListControllers.Children)
            {
                if (Checkimg.IsSelected)
                {
                    this.BtnNext.IsEnabled = true;
                    return;
                }
            }
            BtnNext.IsEnabled = false;
        }

        /// <summary>
        /// Only an explicit true from the nullable DialogResult continues. This path raises the
        /// exit request before clearing, passes true as the source, and neither saves nor unloads
        /// the project. It resets CheckRadio rather than CheckSelect.
        /// </summary>
        private void OnBasicClickDone(object sender, RoutedEventArgs e)
        {
            ConfigFileExitDialog dlg = new ConfigFileExitDialog();
            dlg.ShowDialog();

            if ((dlg.DialogResult == true) && (dlg.DialogResult != null))
            {
                // Raise the command "exit" signal.
                this.RaiseEvent(new RoutedActionRequestEventArgs(
                     ActionRequestEnum.CommandCenterSwitch,
                     true,
                     ActionRequestEvent));
                this.ControllerModel.Clear();
                this.EventsView.Clear();

                foreach (ControllerImage img in this.ListControllers.Children)
                {
                    img.CheckRadio.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Requests the switch immediately, without saving, clearing views or changing state.
        /// </summary>
        private void OnMenuCommandCenter(object sender, RoutedEventArgs e)
        {
            // Raise the command "exit" signal.
            this.RaiseEvent(new RoutedActionRequestEventArgs(
                ActionRequestEnum.CommandCenterSwitch,
                sender,
                ActionRequestEvent));
        }

        /// <summary>
        /// From the selection step, nothing moves if UpdateSelectedControllers returns false, which
        /// happens when the user declines the warning. Otherwise the views are rebuilt from the new
        /// selection each time before MapAxes, which may itself redirect to MapControls.
        /// MapControls has no case here because Next is hidden there.
        /// </summary>
        private void OnClickNext(object sender, RoutedEventArgs e)
        {
            switch (crtState)
            {
                case GUIState.SelectController:
                    {
                        if (UpdateSelectedControllers())
                        {
                            InitializeVisuals();
                            SwitchTo(GUIState.MapAxes);
                        }
                    }
                    break;

                case GUIState.Configuration:
                    {
                        SwitchTo(GUIState.MapAxes);
                    }
                    break;

                case GUIState.MapAxes:
                    {
                        SwitchTo(GUIState.MapControls);
                    }
                    break;
            }
        }

        /// <summary>
        /// Setting Owner ties the dialog to the application window. On confirmation it follows the
        /// same order as SaveOnExit: save, clear, reset checks, unload, go to None, then raise the
        /// exit request.
        /// </summary>
        private void OnClickFinish(object sender, RoutedEventArgs e)
        {
            ConfigFileExitDialog dlg = new ConfigFileExitDialog();
            dlg.Owner = TargetLauncher.AppWindow;
            dlg.ShowDialog();

            if ((dlg.DialogResult == true) && (dlg.DialogResult != null))
            {
                // Save existing mapping and response mapping before switching.
                Parameters.Commands.SaveProject();
                this.ControllerModel.Clear();
                this.EventsView.Clear();

                foreach (ControllerImage img in this.ListControllers.Children)
                {
                    img.CheckSelect.IsChecked = false;
                }

                // Reset The backed data members
                Parameters.Commands.UnloadProject();
                this.SwitchTo(GUIState.None);

                // Raise the command "exit" signal.
                this.RaiseEvent(new RoutedActionRequestEventArgs(
                    ActionRequestEnum.CommandCenterSwitch,
                    sender,
                    ActionRequestEvent));
            }
        }

        /// <summary>
        /// Configuration and MapAxes both return to the selection step. From the selection step,
        /// the wizard resets to None and exits without saving.
        /// </summary>
        private void OnClickBack(object sender, RoutedEventArgs e)
        {
            switch (crtState)
            {
                case GUIState.SelectController:
                    {
                        SwitchTo(GUIState.None);

                        // Raise the command "exit" signal.
                        this.RaiseEvent(new RoutedActionRequestEventArgs(
                            ActionRequestEnum.CommandCenterSwitch,
                            sender,
                            ActionRequestEvent));
                    }
                    break;

                case GUIState.Configuration:
                    {
                        SwitchTo(GUIState.SelectController);
                    }
                    break;

                case GUIState.MapAxes:
                    {
                        SwitchTo(GUIState.SelectController);
                    }
                    break;

                case GUIState.MapControls:
                    {
                        // This mirrors the redirect in SwitchTo. Going to MapAxes when no axes
                        // mapping applies would bounce straight back to MapControls.
                        if (ShowAxesMapping())
                        {
                            SwitchTo(GUIState.MapAxes);
                        }
                        else
                        {
                            SwitchTo(GUIState.SelectController);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Saves without leaving the current step or changing state.
        /// </summary>
        private void OnClickBtnSave(object sender, RoutedEventArgs e)
        {
            // Saves the project
            Parameters.Commands.SaveProject();
        }

        /// <summary>
        /// On Yes, the project is unloaded without saving, so all unsaved changes are dropped. On
        /// No, nothing changes.
        /// </summary>
        private void OnClickExit(object sender, RoutedEventArgs e)
        {
            FastMessageBoxResult result = FastMessageBox.Show(
                TargetLauncher.AppWindow,
                "By switching to Dashboard you will lose all your changes. Do you want to continue?",
                "TARGET Warning".ToUpper(),
                FastMessageBoxButton.YesNo,
                FastMessageBoxImage.Warning);

            if (result == FastMessageBoxResult.Yes)
            {
                // Reset all the data before exiting Command Guid
                Parameters.Commands.UnloadProject();
                this.ControllerModel.Clear();
                this.EventsView.Clear();

                foreach (ControllerImage img in this.ListControllers.Children)
                {
                    img.CheckSelect.IsChecked = false;
                }
                this.SwitchTo(GUIState.None);
                // Raise the command "exit" signal.
                this.RaiseEvent(new RoutedActionRequestEventArgs(
                    ActionRequestEnum.CommandCenterSwitch,
                    sender,
                    ActionRequestEvent));
            }
        }

        private void OnClickParametersAdvancedBtnClear(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On confirmation, the exit request is raised first, then all child content is cleared.
        /// The file is saved through Parameters.Project.SaveFile rather than Commands.SaveProject,
        /// and the project is not unloaded.
        /// </summary>
        private void OnClickParametersAdvancedBtnDone(object sender, RoutedEventArgs e)
        {
            // Confimation dialog
            ConfigFileExitDialog dlg = new ConfigFileExitDialog();
            dlg.ShowDialog();

            if ((dlg.DialogResult == true) && (dlg.DialogResult != null))
            {
                // Raise the command "exit" signal.
                this.RaiseEvent(new RoutedActionRequestEventArgs(
                     ActionRequestEnum.CommandCenterSwitch,
                     true,
                     ActionRequestEvent));

                this.ControllerModel.Clear();
                this.EventsView.Clear();
                this.ClearCommandGuiControlsContent();

                foreach (ControllerImage img in this.ListControllers.Children)
                {
                    img.CheckSelect.IsChecked = false;
                }

                // Save current file
                Parameters.Project.SaveFile();
            }
        }
        private void OnClickParametersAdvancedBtnSave(object sender, RoutedEventArgs e)
        {

        }
        void OnDropSelectControl(DragEventArgs e)
        {
        }

        void OnDropSelectEvents(DragEventArgs e)
        {
        }

        void OnDropParametersAdvanced(object sender, DragEventArgs e)
        {
        }

        // Refreshs the image mappings.
        public void BuildControllersImage(bool bCheckOrRadio)
        {
            int crtRows = Math.Min(Parameters.Controllers.CountDevices, 2);
            this.ListControllers.Children.Clear();

            ControllerImage controllerImg;
            foreach (HIDController dev in Parameters.Controllers.Devices)
            {
                controllerImg = GetModel(dev);

                controllerImg.TextState.Visibility = Visibility.Visible;
                controllerImg.TextConfigure.Visibility = Visibility.Visible;

                if (bCheckOrRadio)
                {
                    controllerImg.ShowCheck = true;
                }
                else
                {
                    controllerImg.ShowRadio = true;
                }
                this.ListControllers.Children.Add(controllerImg);
            }
            this.ListControllers.Rows = crtRows;
        }
        /// <summary>
        /// Removes both the models and the content before adding one model per selected device, so
        /// a previous selection leaves no models behind.
        /// </summary>
        public void BuildControllersModel()
        {
            this.ControllerModel.ClearModels();
            this.ControllerModel.Clear();

            foreach (HIDController dev in Parameters.Project.SelectedDevices)
            {
                this.ControllerModel.AddModel(dev);
            }
        }
        public void BuildAxisElements()
        {
            this.AxesMapping.BuildVirtualAxes();
        }
        /// <summary>
        /// With no file loaded, the project is cleared and no warning is shown. With a loaded file
        /// and bAsk set, the warning appears only when a device already in SelectedDevices is now
        /// deselected. Adding devices never warns. Declining returns false before any change.
        /// Example: SelectedDevices {A, B} with A unchecked triggers the warning, and Yes leads to
        /// RemoveDevice(A) and AddDevice(B).
        /// </summary>
        bool UpdateSelectedControllers(bool bAsk = true)
        {
            // Update the axes and button mappings from the config file.
            if (!Parameters.Project.FileLoaded)
            {
                Parameters.Project.Clear();
            }
            else if (bAsk)
            {
                bool bChangeSelection = false;
                foreach (ControllerImage img in this.ListControllers.Children)
                {
                    if (!img.IsSelected && Parameters.Project.SelectedDevices.Contains(img.AssociatedController))
                    {
                        bChangeSelection = true;
                        break;
                    }
                }

                if (bChangeSelection)
                {
                    // User warning
                    FastMessageBoxResult result = FastMessageBox.Show(
                        TargetLauncher.AppWindow,
                        FastBasic.Properties.Resources.ids_fw_gui_WarningMessage1_Text + "\n\n" +
                        FastBasic.Properties.Resources.ids_fw_gui_WarningMessage2_Text,
                        FastBasic.Properties.Resources.ids_fw_gui_WarningTitle_Text.ToUpper(),
                        FastMessageBoxButton.YesNo,
                        FastMessageBoxImage.Warning);

                    if (result != FastMessageBoxResult.Yes)
                    {
                        return false;
                    }
                }
            }

            // Every listed image is synced both ways, so the project ends up matching the current
            // checks.
            foreach (ControllerImage img in this.ListControllers.Children)
            {
                if (img.IsSelected)
                {
                    Parameters.Project.AddDevice(img.AssociatedController);
                }
                else
                {
                    Parameters.Project.RemoveDevice(img.AssociatedController);
                }
            }
            return true;
        }
        private void OnParametersMappingUpdated(object sender, RoutedEventArgs e)
        {
            // Refreshes the events list whenever the parameters view reports a mapping change.
            this.EventsView.UpdateMapping();
        }

        private void OnParametersScriptUpdated(object sender, RoutedEventArgs e)
        {
        }

        private void OnParametersViewScript(object sender, RoutedEventArgs e)
        {
        }

        private void OnAxesResetMapping(object sender, RoutedEventArgs e)
        {
            // Resets only the response curves in AxesResponse. AxesMapping is left as it is.
            this.AxesResponse.Clear();
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Hides each scroll bar when the wizard grid fits inside the viewer and sets it to Auto
        /// otherwise. Example: a grid 900 wide in a viewer 800 wide gets an Auto horizontal bar.
        /// </summary>
        void OnLayoutUpdated(object sender, EventArgs e)
        {
            ScrollBarVisibility hVisibility;
            if (this.GridWizard.ActualWidth <= this.ContentScrollViewer.ActualWidth)
            {
                hVisibility = ScrollBarVisibility.Hidden;
            }
            else
            {
                hVisibility = ScrollBarVisibility.Auto;
            }

            ScrollBarVisibility vVisibility;
            if (this.GridWizard.ActualHeight <= this.ContentScrollViewer.ActualHeight)
            {
                vVisibility = ScrollBarVisibility.Hidden;
            }
            else
            {
                vVisibility = ScrollBarVisibility.Auto;
            }

            // The viewer is touched only when a visibility actually changes. UpdateLayout raises
            // LayoutUpdated again, so an unconditional update would run this handler in a loop.
            bool bUpdateLayout = false;

            if (this.ContentScrollViewer.HorizontalScrollBarVisibility != hVisibility)
            {
                this.ContentScrollViewer.HorizontalScrollBarVisibility = hVisibility;
                bUpdateLayout = true;
            }
            if (this.ContentScrollViewer.VerticalScrollBarVisibility != vVisibility)
            {
                this.ContentScrollViewer.VerticalScrollBarVisibility = vVisibility;
                bUpdateLayout = true;
            }
            if (bUpdateLayout)
            {
                this.ContentScrollViewer.InvalidateScrollInfo();
                this.ContentScrollViewer.UpdateLayout();
            }
        }

        private void OnParametersSelectedModelNameUpdated(object sender, RoutedEventArgs e)
        {
            // Expects SelectController.MyRoutedEventArgs. With any other args type, the as cast
            // yields null and the next line throws NullReferenceException.
            SelectController.MyRoutedEventArgs args = e as SelectController.MyRoutedEventArgs;
            string modelName = args.SelectedModelName;
            this.EventsView.UpdateSelectedModelNameInList(modelName);
        }
    }
}
