/*
 * Shows one device's inputs in three groups: buttons, axes and the hat. The groups are built from
 * the capabilities of the device that the base class creates. Changed inputs are recorded into an
 * events table, with keyboard values converted first.
 */
using System;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows;
using FastControl;

namespace FASTDeviceTester
{
    public partial class DisplayDevice : HidDeviceControl
    {
        /// <summary>
        /// Without a device id the device has no capabilities, so OnInitialized collapses all three
        /// groups.
        /// </summary>
        public DisplayDevice()
            : base(Device.INVALID_DEVICE_ID)
        {
            this.InitializeComponent();
        }

        public DisplayDevice(uint devId)
            : base(devId)
        {
            this.InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            
            // The base call creates the device, so it must run before AssociatedDevice is read.
            base.OnInitialized(e);

            if (AssociatedDevice.Buttons.Count == 0)
            {
                GroupButtons.Visibility = Visibility.Collapsed;
            }

            if (AssociatedDevice.Axes.Count == 0)
            {
                GroupAxes.Visibility = Visibility.Collapsed;
            }

            if (AssociatedDevice.Hats.Count == 0)
            {
                GroupHat.Visibility = Visibility.Collapsed;
            }
            
            foreach (DeviceCapability btnCap in AssociatedDevice.Buttons)
            {               
                ControlButtonsPanel.Children.Add(CreateControl(btnCap, new DisplayButton()));
            }
                   
            foreach (DeviceCapability axCap in AssociatedDevice.AxesSorted)
            {                
                ControlAxesPanel.Children.Add(CreateControl(axCap, new DisplayAxis()));
            }

            // Only the first hat gets a control; any further hats are not shown.
            if (AssociatedDevice.Hats.Count > 0)
            {
                ControlPovPanel.Children.Add(CreateControl(AssociatedDevice.Hats[0], new DisplayPov()));
            }
            GroupDevice.Header = AssociatedDevice.DeviceName;            
        }


        /// <summary>
        /// Passing false makes all three groups visible, including any that OnInitialized collapsed
        /// for having no controls.
        /// </summary>
        public override void ShowEventsOnly(bool bEventsOnly)
        {
            Visibility visibility = bEventsOnly ? Visibility.Collapsed : Visibility.Visible;
            GroupButtons.Visibility = visibility;
            GroupAxes.Visibility = visibility;
            GroupHat.Visibility = visibility;
        }

        protected override void RecordEvent(DeviceInputValue val)
        {
            // For keyboard devices the value is wrapped as a KeyboardInputValue, and that wrapper
            // is what gets recorded and listed.
            if (IsKeyboard)
            {
                KeyboardInputValue keyboardVal = new KeyboardInputValue(val);
                base.RecordEvent(keyboardVal);
                EventsTable.AddEvent(keyboardVal);
            }
            else
            {
                base.RecordEvent(val);
                EventsTable.AddEvent(val);
            }
        }

        protected override void LogEvent(DeviceInputValue val, bool bRecord)
        {
            base.LogEvent(val, bRecord);
        }

        private void OnCkeckRecordClicked(object sender, RoutedEventArgs e)
        {
            // Only button and hat controls follow the checkbox, and an unset IsChecked counts as
            // unchecked. Each panel's children are cast to the type OnInitialized added to it.
            foreach (DisplayButton db in ControlButtonsPanel.Children)
            {
                db.RecordSelected = CheckRecord.IsChecked == true ? true : false;
            }

            foreach (DisplayPov dp in ControlPovPanel.Children)
            {
                dp.RecordSelected = CheckRecord.IsChecked == true ? true : false;
            }
        }
    }
    
}
