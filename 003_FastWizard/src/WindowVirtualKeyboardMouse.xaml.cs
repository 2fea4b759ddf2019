/*
 * Lets the user pick one input command by clicking on-screen keys, game buttons, LED buttons, hat
 * positions or mouse controls, and hands it back through KeyCommand. The constructor walks the
 * XAML panels to attach click handlers, show LED panels for the selected devices and relabel keys
 * for the project's keyboard language. Each click handler clears the shared _keyCommand, refills
 * it with HidEvent objects and mirrors its text into TextKeyCommand. Saving prefers the command
 * held by TextKeyCommand when it has any events, then closes with DialogResult true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using FastBasic;

namespace FastWizard
{
    public partial class WindowVirtualKeyboardMouse : BasicWindow
    {
        /// <summary>
        /// Every keyboard button found under stackKeyboardButtons, filled by
        /// SetKeyboardButtonHandler during construction.
        /// </summary>
        private List<ButtonKeyboard> KeyboardButtons = new List<ButtonKeyboard>();
        /// <summary>
        /// The command being built; each click handler clears and refills it, so it holds only the
        /// latest selection.
        /// </summary>
        private HidEventList _keyCommand = new HidEventList();
        /// <summary>
        /// Text form of _keyCommand as last shown in TextKeyCommand; saving, adding a key or
        /// clearing does not update it.
        /// </summary>
        private string _keyCommandText = "";
        //many languages use the same USB code for a given physical key, so the deduced key name needs to be replaced at times
        private Dictionary<ButtonKeyboard, string> KbButtosNames = new Dictionary<ButtonKeyboard, string>();

        /// <summary>
        /// Read by the caller after the dialog closes; it may be replaced by TextKeyCommand's
        /// command on save.
        /// </summary>
        public HidEventList KeyCommand { get { return _keyCommand; } }
        public string KeyCommandText { get { return _keyCommandText; } }

        /// <summary>
        /// bHideLED keeps every LED panel collapsed whatever devices the project has selected.
        /// </summary>
        public WindowVirtualKeyboardMouse(bool bHideLED = false)
        {
            // Must run first so the named XAML elements used below exist.
            InitializeComponent();
            Owner = TargetLauncher.AppWindow;

            // Both this walk and InitLanguageKeys cover the same key panel tree: one wires clicks,
            // the other relabels.
            SetKeyboardButtonHandler(stackKeyboardButtons);
            SetDirectXButtonhandler(GridButtons);
            InitLEDControls(bHideLED);
            InitLanguageKeys(stackKeyboardButtons);
        }

        /// <summary>
        /// Recurses into nested StackPanels and wires every ButtonKeyboard to OnBnClickedKeyboard.
        /// The exact GetType comparison means subclasses of either type are skipped.
        /// </summary>
        private void SetKeyboardButtonHandler(StackPanel parent)
        {
            foreach (var child in parent.Children)
            {
                if (child.GetType() == typeof(StackPanel))
                {
                    SetKeyboardButtonHandler(child as StackPanel);
                }
                else if (child.GetType() == typeof(ButtonKeyboard))
                {
                    (child as ButtonKeyboard).Click += OnBnClickedKeyboard;
                    KeyboardButtons.Add(child as ButtonKeyboard);
                }
            }
        }

        /// <summary>
        /// The foreach casts each child, so the grid must hold only ButtonKeyboard items or the
        /// cast throws.
        /// </summary>
        private void SetDirectXButtonhandler(UniformGrid parent)
        {
            foreach (ButtonKeyboard child in parent.Children)
            {
                child.Click += OnBnClickedDirectX;
            }
        }

        /// <summary>
        /// Each LED button stores its device in Tag, which OnBnClickedLED reads back. If two
        /// selected devices match the same panel, the later one overwrites Tag and the handler is
        /// attached a second time.
        /// </summary>
        private void SetLEDButtonHandler(StackPanel parent, HIDController dev)
        {
            foreach (var child in parent.Children)
            {
                if (child.GetType() == typeof(ButtonKeyboard))
                {
                    var button = child as ButtonKeyboard;
                    button.Click += OnBnClickedLED;
                    button.Tag = dev;
                }
            }
        }

        /// <summary>
        /// All three LED panels start collapsed; each becomes visible only when a selected device
        /// has that role.
        /// </summary>
        private void InitLEDControls(bool bHideLED)
        {
            GridLEDThrottle.Visibility = Visibility.Collapsed;
            GridLEDMFD1.Visibility = Visibility.Collapsed;
            GridLEDMFD2.Visibility = Visibility.Collapsed;

            if (bHideLED)
            {
                return;
            }

            foreach (var dev in Parameters.Project.SelectedDevices)
            {
                if (dev.IsWarthogThrottle)
                {
                    GridLEDThrottle.Visibility = Visibility.Visible;
                    SetLEDButtonHandler(StackLEDThrottle, dev);
                }

                if (dev.IsMFD1Device)
                {
                    GridLEDMFD1.Visibility = Visibility.Visible;
                    SetLEDButtonHandler(StackLEDMFD1, dev);
                }

                if (dev.IsMFD2Device)
                {
                    GridLEDMFD2.Visibility = Visibility.Visible;
                    SetLEDButtonHandler(StackLEDMFD2, dev);
                }
            }
        }

        /// <summary>
        /// Returns the first Slider's value in the panel, truncated to a whole number, for example
        /// 200.7 becomes 200; returns 0 when the panel has no slider.
        /// </summary>
        private uint GetLEDStackSliderValue(StackPanel ledStack)
        {
            foreach (var child in ledStack.Children)
            {
                if (child is Slider)
                {
                    uint value = (uint)(child as Slider).Value;
                    return value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Uses "is", unlike the walk above, so subclasses of StackPanel and ButtonKeyboard are
        /// also visited.
        /// </summary>
        private void InitLanguageKeys(StackPanel keysStack)
        {
            foreach (var child in keysStack.Children)
            {
                if (child is StackPanel)
                {
                    InitLanguageKeys(child as StackPanel);
                }

                if (child is ButtonKeyboard)
                {
                    var button = child as ButtonKeyboard;
                    var name = HIDKeyMapping.GetKeyNameFromUSBCode(button.KeyCode, Parameters.Project.KeyboardLang);
                    // A lookup result of one character replaces the button label; longer names
                    // leave the XAML label as it is.
                    if (name.Length == 1)
                    {
                        //print only normal key names, Fn keys are already shown directly on the buttons
                        //otherwise the key names are probably same as we have with default US keyboard
                        button.Content = name;
                    }
                }
            }
        }

        /// <summary>
        /// Game (DirectX) buttons produce a single game button event whose code is the button's
        /// KeyCode, replacing any earlier selection.
        /// </summary>
        private void OnBnClickedDirectX(object sender, RoutedEventArgs e)
        {
            ClearMouseSelection();
            ClearJoystickSelection();

            var code = (sender as ButtonKeyboard).KeyCode;

            _keyCommand.Clear();
            var ev = new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Button, code);
            _keyCommand.Add(ev);
            _keyCommandText = _keyCommand.ToString();
            TextKeyCommand.Text = _keyCommandText;
        }

        /// <summary>
        /// With the USB-code box unchecked the event gets a language-specific name; when checked it
        /// keeps the name the HidEvent constructor gives it.
        /// </summary>
        private HidEvent CreateButtonHidEvent(uint keyUSBCode)
        {
            var hev = new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button, keyUSBCode);
            if (!CheckUSBCodes.IsChecked.Value)
            {
                hev.Name = hev.GetButtonName(Parameters.Project.KeyboardLang);
            }

            return hev;
        }

        /// <summary>
        /// Checks run in order Throttle, MFD1, MFD2, so a device with several flags gets the first
        /// matching label; any other device falls back to its Name.
        /// </summary>
        private string GetDeviceShortName(HIDController dev)
        {
            string filterName;

            if (dev.IsWarthogThrottle)
            {
                filterName = "Throttle";
            }
            else if (dev.IsMFD1Device)
            {
                filterName = "MFD1";
            }
            else if (dev.IsMFD2Device)
            {
                filterName = "MFD2";
            }
            else
            {
                filterName = dev.Name;
            }

            return filterName;
        }

        /// <summary>
        /// Builds a single LED event for the device tagged on the clicked button and names it, so
        /// an intensity button on the throttle with its slider at 128 gives "LEDI128(Throttle)".
        /// </summary>
        private void OnBnClickedLED(object sender, EventArgs e)
        {
            ClearMouseSelection();
            ClearJoystickSelection();

            var button = sender as ButtonKeyboard;
            var dev = button.Tag as HIDController;
            // Returning here leaves the previous command and its text unchanged.
            if (dev == null)
            {
                //all LED buttons are expected to specify their device
                return;
            }

            _keyCommand.Clear();
            var keyUSBCode = button.KeyCode;

            string hidEventName = "";
            // Buttons whose KeyCode carries the intensity flag take their level from the slider in
            // the same panel. The level is masked to its low 8 bits and ORed into the code, so the
            // flag bit stays set.
            if ((keyUSBCode & HidEvent.LEDIntensityFlag) != 0)
            {
                var intensity = GetLEDStackSliderValue(button.Parent as StackPanel) & 0xFF;
                keyUSBCode = keyUSBCode | intensity;
                hidEventName = "LEDI" + intensity;
            }
            else
            {
                hidEventName = "LED" + keyUSBCode;
            }
            var ev = new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.LED, keyUSBCode);

            //name format should be: LED# (device), where
            //# is one or a combination of (\d, I\d)
            //device is one of: MFD1, MFD2, Throttle (the only three LED-capable Warthog devices).
            hidEventName += "(" + GetDeviceShortName(dev) + ")";

            ev.Name = hidEventName;
            // The event is tied to the physical device through its serial number.
            ev.deviceNumber = (int)dev.SerialNo;
            _keyCommand.Add(ev);

            _keyCommandText = _keyCommand.ToString();
            TextKeyCommand.Text = _keyCommandText;
        }

        /// <summary>
        /// Modifier keys act as toggles that stay checked; any other key completes a combination.
        /// For example, checking Left Ctrl and then clicking A gives the events Left Ctrl then A,
        /// and resets the modifiers for the next pick.
        /// </summary>
        private void OnBnClickedKeyboard(object sender, EventArgs e)
        {
            var bn = sender as ButtonKeyboard;

            ClearMouseSelection();
            ClearJoystickSelection();

            // The indicator lights are refreshed only when a modifier was clicked; each light is
            // lit if either its left or right key is checked.
            if ((bn == KeyShiftRight) || (bn == KeyShiftLeft) || (bn == KeyCtrlRight) || (bn == KeyCtrlLeft)
              || (bn == KeyAltRight) || (bn == KeyAltLeft) || (bn == KeyWinLeft) || (bn == KeyWinRight))
            {
                if ((KeyShiftRight.IsChecked == true) || (KeyShiftLeft.IsChecked == true))
                {
                    KeyLightShift.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFef8700"));
                    KeyLightShift.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFef8700"));
                }
                else
                {
                    KeyLightShift.Fill = null;
                    KeyLightShift.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
                }
                if ((KeyCtrlRight.IsChecked == true) || (KeyCtrlLeft.IsChecked == true))
                {
                    KeyLightCtrl.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFef8700"));
                    KeyLightCtrl.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFef8700"));
                }
                else
                {
                    KeyLightCtrl.Fill = null;
                    KeyLightCtrl.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
                }
                if ((KeyAltRight.IsChecked == true) || (KeyAltLeft.IsChecked == true))
                {
                    KeyLightAlt.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFef8700"));
                    KeyLightAlt.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFef8700"));
                }
                else
                {
                    KeyLightAlt.Fill = null;
                    KeyLightAlt.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
                }
                if ((KeyWinRight.IsChecked == true) || (KeyWinLeft.IsChecked == true))
                {
                    KeyLightWin.Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFef8700"));
                    KeyLightWin.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFef8700"));
                }
                else
                {
                    KeyLightWin.Fill = null;
                    KeyLightWin.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
                }
            }


            // The command is rebuilt from scratch on every click, so clicking only modifiers
            // yields a command made of modifiers alone.
            _keyCommand.Clear();
            _keyCommandText = "";

            // Checked modifiers are added in a fixed order (Shift, Ctrl, Alt, Win, right before
            // left), regardless of the order they were clicked.
            if (KeyShiftRight.IsChecked == true)
            {
                _keyCommand.Add(CreateButtonHidEvent(KeyShiftRight.KeyCode));
            }
            if (KeyShiftLeft.IsChecked == true)
            {
                _keyCommand.Add(CreateButtonHidEvent(KeyShiftLeft.KeyCode));
            }
            if (KeyCtrlRight.IsChecked == true)
            {
                _keyCommand.Add(CreateButtonHidEvent(KeyCtrlRight.KeyCode));
            }
            if (KeyCtrlLeft.IsChecked == true)
            {
                _keyCommand.Add(CreateButtonHidEvent(KeyCtrlLeft.KeyCode));
            }
            if (KeyAltRight.IsChecked == true)
            {
                _keyCommand.Add(CreateButtonHidEvent(KeyAltRight.KeyCode));
            }
            if (KeyAltLeft.IsChecked == true)
            {
                _keyCommand.Add(CreateButtonHidEvent(KeyAltLeft.KeyCode));
            }
            if (KeyWinRight.IsChecked == true)
            {
                _keyCommand.Add(CreateButtonHidEvent(KeyWinRight.KeyCode));
            }
            if (KeyWinLeft.IsChecked == true)
            {
                _keyCommand.Add(CreateButtonHidEvent(KeyWinLeft.KeyCode));
            }

            // A non-modifier key unchecks all modifiers and resets their lights, then is added
            // last, after the modifiers already collected above.
            if (bn != KeyShiftLeft && bn != KeyShiftRight && bn != KeyCtrlLeft && bn != KeyCtrlRight &&
              bn != KeyAltLeft && bn != KeyAltRight && bn != KeyWinLeft && bn != KeyWinRight)
            {
                KeyShiftRight.IsChecked = KeyShiftLeft.IsChecked = false;
                KeyCtrlRight.IsChecked = KeyCtrlLeft.IsChecked = false;
                KeyAltRight.IsChecked = KeyAltLeft.IsChecked = false;
                KeyWinRight.IsChecked = KeyWinLeft.IsChecked = false;
                KeyLightShift.Fill = KeyLightCtrl.Fill = KeyLightAlt.Fill = KeyLightWin.Fill = null;
                KeyLightShift.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
                KeyLightCtrl.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
                KeyLightAlt.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
                KeyLightWin.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));

                var hev = CreateButtonHidEvent(bn.KeyCode);
                _keyCommand.Add(hev);
            }

            _keyCommandText = _keyCommand.ToString();
            TextKeyCommand.Text = _keyCommandText;
        }

        /// <summary>
        /// buttonsOnly keeps the mouse axis radio buttons, which OnCheckedMouseAxis needs so it
        /// does not uncheck its own sender.
        /// </summary>
        private void ClearMouseSelection(bool buttonsOnly=false)
        {
            MouseLeft.IsChecked = false;
            MouseMiddle.IsChecked = false;
            MouseRight.IsChecked = false;
            if (!buttonsOnly)
            {
                MouseYUp.IsChecked = false;
                MouseYDown.IsChecked = false;
                MouseXLeft.IsChecked = false;
                MouseXRight.IsChecked = false;
            }
        }

        private void ClearJoystickSelection()
        {
            // Casts each child to RadioButton, so gridHatPositions must contain only radio
            // buttons.
            foreach (RadioButton childRadioButton in this.gridHatPositions.Children)
            {
                childRadioButton.IsChecked = false;
            }
        }

        /// <summary>
        /// All mouse controls are cleared before the sender is rechecked, so at most one mouse
        /// button is selected. Left, right and middle map to button codes 1, 2 and 3.
        /// </summary>
        private void OnBnMouseClick(object sender, RoutedEventArgs e)
        {
            var bn = sender as ToggleButton;
            ClearMouseSelection();
            ClearJoystickSelection();
            bn.IsChecked = true;

            _keyCommandText = "";
            _keyCommand.Clear();
            if (MouseLeft.IsChecked == true)
            {
                _keyCommand.Add(new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 1));
            }
            if (MouseRight.IsChecked == true)
            {
                _keyCommand.Add(new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 2));
            }
            if (MouseMiddle.IsChecked == true)
            {
                _keyCommand.Add(new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Button, 3));
            }

            _keyCommandText = _keyCommand.ToString();
            TextKeyCommand.Text = _keyCommandText;
        }

        void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A non-empty command from the text box takes precedence over the one built by clicks,
        /// which covers commands the user edited or typed there.
        /// </summary>
        private void OnClickBtnSaveKeyCommand(object sender, RoutedEventArgs e)
        {
            if (TextKeyCommand.KeyCommand.Count > 0)
            {
                _keyCommand = TextKeyCommand.KeyCommand;
            }
            this.DialogResult = true;
            Close();
            e.Handled = true;
        }

        /// <summary>
        /// Resets every selection and the displayed text but leaves _keyCommand as it was; focus
        /// moves to the text box for typing.
        /// </summary>
        private void OnClickBtnClear(object sender, RoutedEventArgs e)
        {
            KeyShiftRight.IsChecked = KeyShiftLeft.IsChecked = false;
            KeyCtrlRight.IsChecked = KeyCtrlLeft.IsChecked = false;
            KeyAltRight.IsChecked = KeyAltLeft.IsChecked = false;
            KeyWinRight.IsChecked = KeyWinLeft.IsChecked = false;
            KeyLightAlt.Fill = KeyLightCtrl.Fill = KeyLightShift.Fill = KeyLightWin.Fill = null;
            KeyLightAlt.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
            KeyLightCtrl.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
            KeyLightShift.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
            KeyLightWin.Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
            ClearMouseSelection();
            ClearJoystickSelection();
            TextKeyCommand.Text = "";
            FocusManager.SetFocusedElement(this, TextKeyCommand);
        }

        /// <summary>
        /// The command is cleared even when the sender is not a RadioButton, in which case the
        /// shown text is left as it was.
        /// </summary>
        private void OnCheckedPOV(object sender, RoutedEventArgs e)
        {
            _keyCommandText = "";
            _keyCommand.Clear();

            if (sender is RadioButton)
            {
                var bn = sender as RadioButton;
                ClearMouseSelection();

                uint code = 0;
                // Hat positions are numbered clockwise from 1 (up) to 8 (up-left); unrecognised
                // content keeps code 0.
                switch (bn.Content.ToString())
                {
                    case "POVU":
                        code = 1;
                        break;
                    case "POVUR":
                        code = 2;
                        break;
                    case "POVR":
                        code = 3;
                        break;
                    case "POVDR":
                        code = 4;
                        break;
                    case "POVD":
                        code = 5;
                        break;
                    case "POVDL":
                        code = 6;
                        break;
                    case "POVL":
                        code = 7;
                        break;
                    case "POVUL":
                        code = 8;
                        break;
                }

                var ev = new HidEvent(HidEvent.enHidType.Game, HidEvent.enControlType.Hat, code);
                _keyCommand.Add(ev);
                _keyCommandText = _keyCommand.ToString();
                TextKeyCommand.Text = _keyCommandText;
            }
        }

        /// <summary>
        /// Axis 0 is X and 1 is Y; up and left give a Down event named with "(-)", while down and
        /// right give an Up event named with "(+)".
        /// </summary>
        private void OnCheckedMouseAxis(object sender, RoutedEventArgs e)
        {
            _keyCommandText = "";
            _keyCommand.Clear();

            if (sender is RadioButton)
            {
                var bn = sender as RadioButton;
                ClearMouseSelection(true);
                ClearJoystickSelection();

                var ev = new HidEvent(HidEvent.enHidType.Mouse, HidEvent.enControlType.Axis, 0);
                switch (bn.Content.ToString())
                {
                    case "YUp": ev.typeIndex = 1; ev.typeEvent = HidEvent.enEventType.Down; break;
                    case "YDown": ev.typeIndex = 1; ev.typeEvent = HidEvent.enEventType.Up; break;
                    case "XLeft": ev.typeIndex = 0; ev.typeEvent = HidEvent.enEventType.Down; break;
                    case "XRight": ev.typeIndex = 0; ev.typeEvent = HidEvent.enEventType.Up; break;
                }
                if (ev.typeEvent == HidEvent.enEventType.Up)
                {
                    ev.Name = ev.DefaultName() + " (+)";
                }
                else
                {
                    ev.Name = ev.DefaultName() + " (-)";
                }
                _keyCommand.Add(ev);
                _keyCommandText = _keyCommand.ToString();
                TextKeyCommand.Text = _keyCommandText;
            }
        }

        /// <summary>
        /// Save is enabled only while the command text box holds some text.
        /// </summary>
        private void OnTextChangedKeyCommand(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (TextKeyCommand.Text != "")
            {
                BtnSaveKeyCommand.IsEnabled = true;
            }
            else
            {
                BtnSaveKeyCommand.IsEnabled = false;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// With useUsbCodes true it records each button's current label the first time that button
        /// is seen. With it false it restores the recorded labels, which requires an earlier
        /// recording call, otherwise the dictionary lookup throws.
        /// </summary>
        private void CompleteKbButtonsContent(StackPanel parent, bool useUsbCodes)
        {
            foreach (var child in parent.Children)
            {
                if (child.GetType() == typeof(StackPanel))
                {
                    CompleteKbButtonsContent(child as StackPanel, useUsbCodes);
                }
                else if (child.GetType() == typeof(ButtonKeyboard))
                {
                    //populate the dictionary when USB codes are checked
                    if (useUsbCodes)
                    {
                        if (!KbButtosNames.ContainsKey(child as ButtonKeyboard))
                        {
                            KbButtosNames.Add(child as ButtonKeyboard, (child as ButtonKeyboard).Content.ToString());
                        }
                    }
                    //use the dictionary containing the native names when USB codes are unchecked
                    else
                    {
                        (child as ButtonKeyboard).Content = KbButtosNames[child as ButtonKeyboard];
                    }
                }
            }
        }

        /// <summary>
        /// The manual key-code entry and its Add button are usable only in USB-code mode; the text
        /// box is told the same mode.
        /// </summary>
        private void OnClickCheckUsbCodes(object sender, RoutedEventArgs e)
        {
            if (CheckUSBCodes.IsChecked.Value)
            {
                TextKeyCommand.CheckUSBCodes = true;
                this.ValueAddKey.IsEnabled = true;
                BtnAddKey.IsEnabled = true;
            }
            else
            {
                TextKeyCommand.CheckUSBCodes = false;
                this.ValueAddKey.IsEnabled = false;
                BtnAddKey.IsEnabled = false;
            }

            //change keyboard buttons' layout for this single window
            CompleteKbButtonsContent(stackKeyboardButtons, CheckUSBCodes.IsChecked.Value);
        }

        /// <summary>
        /// Builds one keyboard event from the typed code; the text box shows that event directly,
        /// and _keyCommandText is not updated.
        /// </summary>
        private void OnBnClickAddKey(object sender, RoutedEventArgs e)
        {
            _keyCommand.Clear();

            var hev = CreateButtonHidEvent((uint)ValueAddKey.Value);
            _keyCommand.Add(hev);

            TextKeyCommand.Text = hev.ToString();
        }

        /// <summary>
        /// The checks run in order, so an invalid value shows the invalid-code message whatever the
        /// lookup returned. An empty name shows the unknown-key text, and a null name ends as an
        /// empty label.
        /// </summary>
        private void OnValueAddKeyChanged(object sender, RoutedEventArgs e)
        {
            string keyName = "";
            keyName = HIDKeyMapping.GetKeyNameFromUSBCode((uint)ValueAddKey.Value, Parameters.Project.KeyboardLang);

            if (!ValueAddKey.ValueIsValid)
            {
                keyName = FastBasic.Properties.Resources.ids_fw_wvkm_InvalidKeyCode_Text;
            }

            if (keyName == "")
            {
                keyName = FastBasic.Properties.Resources.ids_fw_wvkm_Unknown_Text;
            }

            if (keyName == null)
            {
                keyName = "";
            }

            TextKeyName.Text = keyName.ToUpper();
        }

        /// <summary>
        /// Closes with DialogResult true and leaves a clone of the null event as the only entry in
        /// the command returned to the caller.
        /// </summary>
        private void OnBnClickNullEvent(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();

            _keyCommand.Clear();
            _keyCommand.Add(HidEvent.NullEvent.Clone());
        }
    }
}
