/*
 * Shows a controller's deadzone and LED settings and writes each change straight back through
 * TmServiceControl, keyed by the controller's serial number. The constructor reveals the deadzone
 * panel, the LED panel or both, according to its flags. It then reads the current state from the
 * service. LED checkboxes carry a bit value in their Tag, and SetLEDFromFlags and GetLEDFlags
 * convert between those boxes and a flag byte. Every LED click or slider change sends the whole
 * flag byte together with the current intensity.
 */
using System;
using System.Windows;
using FastBasic;
using FastControl;

namespace FastWizard
{
    public partial class WindowControllerHardwareSettings : BasicWindow
    {
        public bool HasDeadzone { get; protected set; }
        public bool HasLEDControl { get; protected set; }

        private HIDController associatedController;
        /// <summary>
        /// Last intensity read or sent. The slider handler compares against it to skip writes that
        /// would repeat the same byte.
        /// </summary>
        private byte LedIntensityValue;

        public WindowControllerHardwareSettings(HIDController associatedController, bool bHasDeadzone, bool bHasLedControl)
        {
            InitializeComponent();

            HasDeadzone = bHasDeadzone;
            HasLEDControl = bHasLedControl;
            this.associatedController = associatedController;

            GridDeadzone.Visibility = System.Windows.Visibility.Hidden;
            GridLEDControl.Visibility = System.Windows.Visibility.Hidden;

            // Each Tag is a distinct bit (1 through 32), so OR-ing the tags of checked boxes
            // builds the flag byte. For example, the backlight and LED2 checked gives 1 | 4 = 5.
            CheckLEDBacklight.Tag = Convert.ToByte(1);
            CheckLED1.Tag = Convert.ToByte(2);
            CheckLED2.Tag = Convert.ToByte(4);
            CheckLED3.Tag = Convert.ToByte(8);
            CheckLED4.Tag = Convert.ToByte(16);
            CheckLED5.Tag = Convert.ToByte(32);

            if (HasDeadzone)
            {
                GridDeadzone.Visibility = Visibility.Visible;
                Title = FastBasic.Properties.Resources.ids_fw_wchs_Title_Text;

                byte deadzoneState = 1;
                TmServiceControl.TmSCUsbGetControllerDeadzoneState(this.associatedController.SerialNo, out deadzoneState);
                // Only a reported state of exactly 0 unchecks the box; any other value counts as
                // enabled.
                if (deadzoneState == 0)
                {
                    CheckDeadzones.IsChecked = false;
                }
                else
                {
                    CheckDeadzones.IsChecked = true;
                }
            }
            if (HasLEDControl)
            {
                GridLEDControl.Visibility = System.Windows.Visibility.Visible;
                Title = FastBasic.Properties.Resources.ids_fw_wchs_Title2_Text;

                // All LED boxes are hidden first, and then only the indices enumerated from
                // LEDControlCount are shown again. Indices past the child count are ignored.
                // Hidden boxes are skipped when reading and writing flags, so their bits are never
                // sent.
                foreach (System.Windows.Controls.CheckBox child in StackLEDs.Children)
                {
                    child.Visibility = System.Windows.Visibility.Hidden;
                }
                foreach (Int32 idx in associatedController.LEDControlCount)
                {
                    if (idx < StackLEDs.Children.Count)
                    {
                        StackLEDs.Children[idx].Visibility = System.Windows.Visibility.Visible;
                    }
                }
                // A step of 0 hides the slider. Otherwise the step sets both the tick spacing and
                // the large change.
                if (associatedController.LEDIntensityStep == 0)
                {
                    SliderBackgroundIntensity.Visibility = System.Windows.Visibility.Hidden;
                }
                else
                {
                    SliderBackgroundIntensity.TickFrequency = associatedController.LEDIntensityStep;
                    SliderBackgroundIntensity.LargeChange = associatedController.LEDIntensityStep;
                    SliderBackgroundIntensity.Maximum = associatedController.LEDMaxValue;

                }
                if (associatedController.IsMFDDevice)
                {
                    associatedController.CheckFilteredAddIfNeeded();
                }

                byte ledFlags = 0;
                {
                    byte ledIntensity = 0;
                    TmServiceControl.TmSCUsbGetControllerLEDState(associatedController.SerialNo, out ledFlags, out ledIntensity);
                    // LedIntensityValue is set before the slider's Value. If assigning Value
                    // raises ValueChanged, the handler sees an equal byte and returns, instead of
                    // writing back flags from checkboxes that SetLEDFromFlags has not yet set.
                    LedIntensityValue = ledIntensity;
                    SliderBackgroundIntensity.Value = ledIntensity;
                    SetLEDFromFlags(ledFlags);
                }
            }
            // With both panels shown, this title replaces whichever one was set last.
            if (bHasDeadzone)
            {
                if (bHasLedControl)
                {
                    Title = FastBasic.Properties.Resources.ids_fw_wchs_Title3_Text;
                }
            }
        }

        protected void SetLEDFromFlags(Byte ledFlags)
        {
            Byte ledFlag;
            foreach (System.Windows.Controls.CheckBox child in StackLEDs.Children)
            {
                if (child != null)
                {
                    if (child.Visibility == System.Windows.Visibility.Visible)
                    {
                        ledFlag = (Byte)(child.Tag);
                        // A box is checked when its bit is set. For example, flags 5 checks the
                        // boxes tagged 1 and 4 and unchecks the rest.
                        if ((ledFlags & ledFlag) != 0)
                        {
                            child.IsChecked = true;
                        }
                        else
                        {
                            child.IsChecked = false;
                        }
                    }
                }
            }
        }

        protected Byte GetLEDFlags()
        {
            Byte ledFlags = 0;
            foreach (System.Windows.Controls.CheckBox child in StackLEDs.Children)
            {
                if (child != null)
                {
                    if (child.Visibility == System.Windows.Visibility.Visible)
                    {
                        // IsChecked is nullable, and only an explicit true adds the bit.
                        if ((child.IsChecked == true) && (child.IsChecked != null))
                        {
                            ledFlags |= (Byte)(child.Tag);
                        }
                    }
                }
            }
            return ledFlags;
        }

        protected Byte GetLEDIntensity()
        {
            // The cast drops the fraction, so a slider value of 37.8 is sent as 37.
            return (Byte)SliderBackgroundIntensity.Value;
        }

        private void OnCheckDeadzonesClicked(object sender, RoutedEventArgs e)
        {
            // ?? binds tighter than ?:, so an indeterminate (null) state is sent as 0.
            byte value = CheckDeadzones.IsChecked ?? false ? (byte)1 : (byte)0;
            TmServiceControl.TmSCUsbSetControllerDeadzoneState(associatedController.SerialNo, value);
        }

        private void OnButtonDoneClicked(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnCheckLEDClicked(object sender, RoutedEventArgs e)
        {
            // Each click resends all visible flags along with the intensity, not just the bit that
            // was toggled.
            TmServiceControl.TmSCUsbSetControllerLEDState(associatedController.SerialNo, GetLEDFlags(), GetLEDIntensity());
        }

        private void OnSliderBackgroundIntensityValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            byte val = (byte)SliderBackgroundIntensity.Value;
            // Small slider moves within one byte value, such as 12.0 to 12.4, both cast to 12 and
            // send nothing.
            if (val == LedIntensityValue)
            {
                return;
            }
            if (associatedController == null)
            {
                return;
            }
            LedIntensityValue = val;
            TmServiceControl.TmSCUsbSetControllerLEDState(associatedController.SerialNo, GetLEDFlags(), GetLEDIntensity());
        }
    }
}
