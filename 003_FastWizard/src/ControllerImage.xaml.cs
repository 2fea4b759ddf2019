/*
 * A WPF card that shows one HID controller: its upper-cased name, the first 3D model the
 * controller creates, a plugged or unplugged state line, a firmware line and a hardware-settings
 * button. Setting AssociatedController fills in the name and the image. The Show* properties
 * switch between a quick-links panel, a checkbox and a radio selector, and their setters keep the
 * check and radio selectors from showing together; IsSelected reads or writes whichever selector
 * is shown. Clicks on inner controls are raised again from the card itself as bubbling routed
 * events, so a parent can handle them per card. Two cards are equal when their displayed names
 * match.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using FastBasic;

namespace FastWizard
{
    /// <summary>
	/// Interaction logic for ControllerImage.xaml
	/// </summary>
    public partial class ControllerImage : ControllerQuickLinksEvents, IEquatable<ControllerImage>
    {
        #region Member variables
        //data model is a controller
        HIDController _associatedController;
        #endregion

        #region Constructors
        // ---------------------------------------------------------------------------------------
        //	ControllerImage
        // ---------------------------------------------------------------------------------------
        public ControllerImage()
        {
            // InitializeComponent must run first, because Initialize and every property below use
            // named XAML elements, which are only assigned while it loads the markup.
            this.InitializeComponent();
            Initialize();
        }

        // ---------------------------------------------------------------------------------------
        //	ControllerImage
        // ---------------------------------------------------------------------------------------
        public ControllerImage(HIDController dev)
        {
            this.InitializeComponent();
            Initialize();
            // Assigned after Initialize, so the name and 3D model go onto a control already reset
            // to its hidden defaults; dev must not be null, because the setter reads its name at
            // once.
            AssociatedController = dev;
        }

        // ---------------------------------------------------------------------------------------
        //	Initialize
        // ---------------------------------------------------------------------------------------
        protected void Initialize()
        {
            // All three end collapsed. A false value never touches the other selectors, so the
            // order of these three lines does not change the result.
            ShowCheck = false;
            ShowRadio = false;
            ShowQuickLinks = false;

            // force event off, in case we pulled a control off a different window
            CheckSelect.IsChecked = false;
            CheckRadio.IsChecked = false;

            // disable content...wait till setup is complete (connect and select)
            GridImage.IsEnabled = false;
            // Hidden, unlike Collapsed, keeps each element's layout space, so the card does not
            // resize when these parts are shown later.
            GridFirmware.Visibility = Visibility.Hidden;
            GridFirmwareButton.Visibility = Visibility.Hidden;
            TextFirmware.Visibility = Visibility.Hidden;
            TextState.Visibility = Visibility.Hidden;
            TextConfigure.Visibility = Visibility.Hidden;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Forwards to the image grid's MinWidth, so a host can reserve room for the 3D model
        /// before one is set.
        /// </summary>
        public double MinImageWidth
        {
            get { return GridImage.MinWidth; }
            set { GridImage.MinWidth = value; }
        }

        public double MinImageHeight
        {
            get { return GridImage.MinHeight; }
            set { GridImage.MinHeight = value; }
        }
        #endregion

        #region Event Handlers
        // ---------------------------------------------------------------------------------------
        //	ClickSelectEvent
        // ---------------------------------------------------------------------------------------
        public static readonly RoutedEvent ClickCheckSelectEvent = EventManager.RegisterRoutedEvent("ClickCheckSelect", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ControllerImage));
        /// <summary>
        /// Bubbling event raised from the card when its select checkbox is clicked; handlers on any
        /// ancestor receive it with this card as the source.
        /// </summary>
        public event RoutedEventHandler ClickCheckSelect
        {
            add { AddHandler(ClickCheckSelectEvent, value); }
            remove { RemoveHandler(ClickCheckSelectEvent, value); }
        }

		// ---------------------------------------------------------------------------------------
		//	ClickCheckRadioEvent
		// ---------------------------------------------------------------------------------------
		public static readonly RoutedEvent ClickCheckRadioEvent = EventManager.RegisterRoutedEvent("ClickCheckRadio  ", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ControllerImage));
		/// <summary>
		/// Bubbles the same way as ClickCheckSelect, but is raised from the radio selector.
		/// </summary>
		public event RoutedEventHandler ClickCheckRadio
		{
			add { AddHandler(ClickCheckRadioEvent, value); }
			remove { RemoveHandler(ClickCheckRadioEvent, value); }
		}

        // ---------------------------------------------------------------------------------------
        //	OnClickTestController
        // ---------------------------------------------------------------------------------------
        private void OnClickTestController(object sender, RoutedEventArgs e)
        {
            // This re-raises the inner button's click as the shared quick-link event, with this
            // card as the source; the inner event stops here, so a parent gets each click once.
            e.Handled = true;
            RoutedEventArgs args = new RoutedEventArgs(ControllerQuickLinksEvents.ClickTestControllerEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickCalibrateController
        // ---------------------------------------------------------------------------------------
        private void OnClickCalibrateController(object sender, RoutedEventArgs e)
        {
            // Same pattern as the test-controller handler: the inner click is marked handled, and
            // the matching quick-link event is raised from the card.
            e.Handled = true;
            RoutedEventArgs args = new RoutedEventArgs(ControllerQuickLinksEvents.ClickCalibrateControllerEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickConfigureAxes
        // ---------------------------------------------------------------------------------------
        private void OnClickConfigureAxes(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RoutedEventArgs args = new RoutedEventArgs(ControllerQuickLinksEvents.ClickConfigureAxesEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickBasicConfiguration
        // ---------------------------------------------------------------------------------------
        private void OnClickBasicConfiguration(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RoutedEventArgs args = new RoutedEventArgs(ControllerQuickLinksEvents.ClickBasicConfigurationEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickAdvancedConfiguration
        // ---------------------------------------------------------------------------------------
        private void OnClickAdvancedConfiguration(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RoutedEventArgs args = new RoutedEventArgs(ControllerQuickLinksEvents.ClickAdvancedConfigurationEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickDownloadConfiguration
        // ---------------------------------------------------------------------------------------
        private void OnClickDownloadConfiguration(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RoutedEventArgs args = new RoutedEventArgs(ControllerQuickLinksEvents.ClickDownloadConfigurationEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickPrintMap
        // ---------------------------------------------------------------------------------------
        private void OnClickPrintMap(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            RoutedEventArgs args = new RoutedEventArgs(ControllerQuickLinksEvents.ClickPrintMapEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickShowSpecifications
        // ---------------------------------------------------------------------------------------
        private void OnClickShowSpecifications(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // The specifications link maps to the base class's
            // ClickShowControllerSpecificationsEvent, whose name differs from this handler's name.
            RoutedEventArgs args = new RoutedEventArgs(ControllerQuickLinksEvents.ClickShowControllerSpecificationsEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickCheckSelect
        // ---------------------------------------------------------------------------------------
        private void OnClickCheckSelect(object sender, RoutedEventArgs e)
        {
            // Unlike the quick-link handlers, this does not mark the inner click handled, so the
            // click keeps bubbling alongside ClickCheckSelect and an ancestor listening for plain
            // clicks sees both.
            RoutedEventArgs args = new RoutedEventArgs(ClickCheckSelectEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnClickCheckRadio
        // ---------------------------------------------------------------------------------------
        private void OnClickCheckRadio(object sender, RoutedEventArgs e)
        {
            // A toggle button changes its checked state before raising Click, so listeners to
            // ClickCheckRadio can already read the new IsSelected value.
            RoutedEventArgs args = new RoutedEventArgs(ClickCheckRadioEvent);
            this.RaiseEvent(args);
        }

        // ---------------------------------------------------------------------------------------
        //	OnBtnClickGetFirmware
        // ---------------------------------------------------------------------------------------
        private void OnBtnClickGetFirmware(object sender, RoutedEventArgs e)
        {
            // The request is made before the fields are read. If FirmwareSerialNo is still null
            // afterwards, the display is left unchanged and the get button stays as it was.
            AssociatedController.RequestFirmware();
            // With version 1.2 and serial 42, the text becomes the firmware label, a space, 1.2,
            // three spaces, the serial label, a space, then 42.
            if (AssociatedController.FirmwareSerialNo != null)
                FirmwareVersion = FastBasic.Properties.Resources.ids_fw_ci_Fw_Text + " " + AssociatedController.FirmwareVersion + "   " + FastBasic.Properties.Resources.ids_fw_ci_Sn_Text + " " + AssociatedController.FirmwareSerialNo;
        }

		// ---------------------------------------------------------------------------------------
		//	OnButtonClickedCenterDeadzone
		// ---------------------------------------------------------------------------------------
		private void OnButtonClickedCenterDeadzone(object sender, RoutedEventArgs e)
		{
			// Opens a modal settings window owned by the application window and passes it the
			// controller and both capability flags; ShowDialog blocks this handler until the
			// window closes.
			new WindowControllerHardwareSettings(AssociatedController, HasDeadzones, HasLEDControl) { Owner = TargetLauncher.AppWindow }.ShowDialog();
        }
        #endregion

        #region public Methods
        // ---------------------------------------------------------------------------------------
        //	ShowQuickLinks
        // ---------------------------------------------------------------------------------------
		public bool ShowQuickLinks
		{
			get
			{
				return QuickLinks.Visibility == Visibility.Visible;
			}
			set
			{
				// Turning quick links on first hides both selectors, so this setter never leaves
				// links and a selector showing together; turning them off leaves the selectors as
				// they are.
				if (value == true)
				{
					if (ShowCheck == true)
						ShowCheck = false;
					if (ShowRadio == true)
						ShowRadio = false;
				}
				// Collapsed rather than Hidden, so hidden quick links give up their space in the
				// card.
				QuickLinks.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
			}
        }

        // ---------------------------------------------------------------------------------------
        //	ShowCheck
        // ---------------------------------------------------------------------------------------
        public bool ShowCheck
        {
            get
            {
                return CheckSelect.Visibility == Visibility.Visible;
            }
            set
            {
                // Check and radio exclude each other: showing one collapses the other, while
                // hiding one never shows the other.
                if (value == true && ShowRadio == true)
                    ShowRadio = false;

                CheckSelect.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // ---------------------------------------------------------------------------------------
        //	ShowRadio
        // ---------------------------------------------------------------------------------------
        public bool ShowRadio
        {
            get
            {
                return CheckRadio.Visibility == Visibility.Visible;
            }
            set
            {
                // Mirror of ShowCheck: turning the radio on collapses the checkbox first.
                if (value == true && ShowCheck == true)
                    ShowCheck = false;

                CheckRadio.Visibility = (value == true) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        // ---------------------------------------------------------------------------------------
        //	ControllerName
        // ---------------------------------------------------------------------------------------
        public string ControllerName
        {
            get { return TextName.Text; }
            set
            {
                // The name is stored upper-cased, so Stick reads back as STICK. A null value
                // throws, because ToUpper is called on it.
                TextName.Text = value.ToUpper();
            }
        }

        // ---------------------------------------------------------------------------------------
        //	ShowFirmware
        // ---------------------------------------------------------------------------------------
        public bool ShowFirmware
		{
			get { return GridFirmware.Visibility == Visibility.Visible; }
			set
			{
				// Turning it off collapses rather than hides, so the grid then frees its layout
				// space, unlike the Hidden state Initialize gives it.
				if (value == true)
					GridFirmware.Visibility = Visibility.Visible;
				else
					GridFirmware.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// A capability flag read by UpdateHardwareSettingButton and passed to the settings window;
		/// setting it does not refresh the button by itself.
		/// </summary>
		public bool HasDeadzones { get; set; }


		public bool HasLEDControl { get; set; }

		// ---------------------------------------------------------------------------------------
		//	FirmwareVersion
		// ---------------------------------------------------------------------------------------
		public string FirmwareVersion
        {
            get { return TextFirmware.Text; }
            set
            {
                // Null or empty shows the get button instead of the text. The previous text is
                // kept, so the getter can still return an older version after this.
                if (value == null || value == "")
                {
                    TextFirmware.Visibility = Visibility.Hidden;
                    BtnGetFirmware.Visibility = Visibility.Visible;
                    return;
                }

                TextFirmware.Text = value;
                TextFirmware.Visibility = Visibility.Visible;
                BtnGetFirmware.Visibility = Visibility.Hidden;
            }
        }
		
        // ---------------------------------------------------------------------------------------
        //	ControllerModel
        // ---------------------------------------------------------------------------------------
        public GameModel3D ControllerModel
        {
            set 
            {                     
                // Clearing first keeps exactly one model in the image grid and replaces any
                // earlier one.
                GridImage.Children.Clear();

                GameModel3D model = value;
                GridImage.Children.Add(model);                
            }
        }

        // ---------------------------------------------------------------------------------------
        //	IsSelected
        // ---------------------------------------------------------------------------------------
        public bool IsSelected
        {
            get 
            { 
                // The checkbox wins when it is shown, then the radio. With neither visible the
                // card reports not selected, and a null IsChecked also reads as false.
                if(ShowCheck)
                    return CheckSelect.IsChecked == true;

                if (ShowRadio)
                    return CheckRadio.IsChecked == true;

                return false;
            }
            set
            {
                // With neither selector visible the assignment is dropped, so set ShowCheck or
                // ShowRadio before IsSelected.
                if (ShowCheck)
                    CheckSelect.IsChecked = value;
                else if (ShowRadio)
                    CheckRadio.IsChecked = value;
            }
        }

        // ---------------------------------------------------------------------------------------
        //    AssociatedController
        // ---------------------------------------------------------------------------------------
        public HIDController AssociatedController
        {
            get { return _associatedController; }
            set
            {   
                _associatedController = value;

                // value must not be null: its name is read here at once and upper-cased by
                // ControllerName.
                ControllerName = _associatedController.Name;

                // Only the first model is shown; if the list is empty, the image grid keeps
                // whatever it held before.
                List<GameModel3D> models = _associatedController.Create3DModels();
                if (models.Count > 0)
                    ControllerModel = models[0];
            }
        }

        // ---------------------------------------------------------------------------------------
        //	IsDevicePlugged
        // ---------------------------------------------------------------------------------------
        public bool IsDevicePlugged
        {
            set
            {
                // Only the text and colour change here; TextState keeps the Hidden visibility from
                // Initialize unless something else shows it.
                if (value == true)
				{
					TextState.Text = FastBasic.Properties.Resources.ids_fw_ci_TextStateC_Text;
					TextState.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFEF8700")); /*orange*/
				}
                else
				{
					TextState.Text = FastBasic.Properties.Resources.ids_fw_ci_TextStateD_Text;
					TextState.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF4D4D4D")); /*charcoal*/
				}
            }
        }
		#endregion

		#region Helpers
		// ---------------------------------------------------------------------------------------
		//	UpdateHardwareSettingButton
		// ---------------------------------------------------------------------------------------
		public void UpdateHardwareSettingButton()
		{
			// The flags pick one of three labels: both set gives the CH text, deadzones alone the
			// CCD text, and LED control alone the CLS text; with neither set the whole button grid
			// collapses. Call this after changing HasDeadzones or HasLEDControl.
			if (HasDeadzones || HasLEDControl)
			{
				if (HasDeadzones && HasLEDControl)
					ButtonCenterDeadzone.Content = FastBasic.Properties.Resources.ids_fw_ci_ButtonCenterDeadzoneCH_Text.ToUpper();
				else if (HasDeadzones)
					ButtonCenterDeadzone.Content = FastBasic.Properties.Resources.ids_fw_ci_ButtonCenterDeadzoneCCD_Text.ToUpper();
				else if (HasLEDControl)
					ButtonCenterDeadzone.Content = FastBasic.Properties.Resources.ids_fw_ci_ButtonCenterDeadzoneCLS_Text.ToUpper();

				GridFirmwareButton.Visibility = Visibility.Visible;
			}
			else
			{
				GridFirmwareButton.Visibility = Visibility.Collapsed;
			}
		}


		// ---------------------------------------------------------------------------------------
		//	==
		// ---------------------------------------------------------------------------------------
		public bool Equals(ControllerImage other)
        {
            // Equality depends only on the displayed name, which ControllerName upper-cases, so
            // cards named Stick and STICK are equal even when different controllers sit behind
            // them.
            if (other == null)
                return false;

            if (TextName.Text == other.TextName.Text)
                return true;

            return false;
        }
        #endregion
    }
}
