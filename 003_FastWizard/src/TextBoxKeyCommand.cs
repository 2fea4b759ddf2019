/*
 * A text box that records a key combination instead of text: most key presses, or a paste of one
 * character, replace the stored list of keyboard HID events and show their names. OnPreviewKeyDown
 * turns the WPF key into a scan code through the Windows keyboard-mapping API and adds one event
 * for each held Ctrl, Shift and Alt key. It then maps the scan code to a USB key code and adds the
 * key itself. CreateButtonHidEvent builds every event and sets its display name unless
 * CheckUSBCodes is on. KeyCommand passes the list through CloneListAndEvents on both get and set.
 */
using System;

using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace FastWizard
{
    class TextBoxKeyCommand : TextBox
    {
        /// <summary>
        /// Names of the captured events separated by single spaces, with no leading space.
        /// </summary>
        private string _keyCommandText = "";
        /// <summary>
        /// Events of the last captured combination: held modifiers first, then the key.
        /// </summary>
        private HidEventList _keyCommand = new HidEventList();

        public string KeyCommandText
        {
            get { return _keyCommandText; }
            set { _keyCommandText = value; }
        }
        /// <summary>
        /// When true, CreateButtonHidEvent gives the events no Name.
        /// </summary>
        private bool _checkUSBCodes = false;
        public bool CheckUSBCodes
        {
            get { return _checkUSBCodes; }
            set { _checkUSBCodes = value; }
        }
        public HidEventList KeyCommand
        {
            get { return _keyCommand.CloneListAndEvents() ; }
            set { _keyCommand = value.CloneListAndEvents(); }
        }

        public TextBoxKeyCommand() : base()
        {
            // Disable undo
            this.IsUndoEnabled = false;
            // Custom paste evaluation

            DataObject.AddPastingHandler(this, HandlePaste);
        }
        /// <summary>
        /// Always cancels the normal paste, then captures only the first character, e.g. pasting
        /// "ab" records 'a' as a single key event without modifiers. The key code is looked up by
        /// the character's name in the project's keyboard language. Characters above 0xFF are
        /// ignored and leave the previous capture in place.
        /// </summary>
        private void HandlePaste(object sender, DataObjectPastingEventArgs e)
        {
            e.Handled = true;
            e.CancelCommand();

            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText) return;

            string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
            if (String.IsNullOrEmpty(text)) return;

            char c = text[0];
            if (c > 0xFF) return;

            _keyCommand.Clear();
            _keyCommandText = "";

            uint keyCode = HIDKeyMapping.GetKeyUSBCodeFromName(new string(c, 1), Parameters.Project.KeyboardLang);
            HidEvent hidUsage = CreateButtonHidEvent(keyCode, c);
            _keyCommandText = hidUsage.ToString();
            _keyCommand.Add(hidUsage);

            this.Text = _keyCommandText;
        }

        /// <summary>
        /// Builds a keyboard button event for the USB code. If names are enabled, a key that uses
        /// ASCII gets the typed character as its name when one was given, and any other key gets
        /// the mapped name for the project language.
        /// </summary>
        HidEvent CreateButtonHidEvent(uint keyUSBCode, uint keyAscii = 0)
        {
            HidEvent hidEvent = new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button, keyUSBCode);
            // sets events for complex keys and keep empty name for simple readable keys
            if (!CheckUSBCodes)
            {
                if (HIDKeyMapping.KeyUsesAscii(keyUSBCode))
                {
                    if (keyAscii != 0) hidEvent.Name = new string((char)keyAscii, 1);
                }
                else
                {
                    hidEvent.Name = HIDKeyMapping.GetKeyNameFromUSBCode(keyUSBCode, Parameters.Project.KeyboardLang);
                }
            }
            return hidEvent;
        }

#region GetScanCode
        private const uint MAPVK_VK_TO_VSC = (0x00);
        private const uint MAPVK_VSC_TO_VK = (0x01);
        private const uint MAPVK_VK_TO_CHAR = (0x02);
        private const uint MAPVK_VSC_TO_VK_EX = (0x03);
        private const uint MAPVK_VK_TO_VSC_EX = (0x04);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern uint MapVirtualKey(uint uCode, uint uMapType);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr dwhkl);
        [DllImport("user32.dll")]
        public static extern IntPtr GetKeyboardLayout(uint idThread);

        /// <summary>
        /// Maps the virtual key to a character with the current thread's layout and lowercases it.
        /// Results above 255, which include dead keys flagged in the high bit, become 0.
        /// </summary>
        protected uint GetKeyASCII(Key key)
        {
            uint ascii;
            int virtualKey = KeyInterop.VirtualKeyFromKey(key);

            // http://msdn.microsoft.com/en-us/library/ms646306(VS.85).aspx
            IntPtr dwhkl = GetKeyboardLayout(0); // Retrieves the active input locale identifier (formerly called the keyboard layout) for the calling thread.
            ascii = MapVirtualKeyEx((uint)virtualKey, MAPVK_VK_TO_CHAR, dwhkl);
            if (ascii > 255)
            {
                ascii = 0;
            }
            else
            {
                ascii = (uint)char.ToLowerInvariant((char)ascii);
            }
            return ascii;
        }

        /// <summary>
        /// Tries the extended mapping first and falls back to the plain one when it returns 0. When
        /// the result has no prefix byte, the listed navigation and right-hand keys get 0xE000
        /// added, so a plain code s becomes 0xE000 | s.
        /// </summary>
        protected uint GetKeyScanCode(Key key)
        {
            uint scancode;

            int virtualKey = KeyInterop.VirtualKeyFromKey(key);

            // http://msdn.microsoft.com/en-us/library/ms646306(VS.85).aspx
            IntPtr dwhkl = GetKeyboardLayout(0); // Retrieves the active input locale identifier (formerly called the keyboard layout) for the calling thread.

            scancode = MapVirtualKeyEx((uint)virtualKey, MAPVK_VK_TO_VSC_EX, dwhkl);

            if (scancode == 0)
                scancode = MapVirtualKeyEx((uint)virtualKey, MAPVK_VK_TO_VSC, dwhkl);


            // msdn: The SScan member can also contain an extended-key flag.(Bit 24 of LPARAM for the keyboard message.
            // http://msdn.microsoft.com/en-us/library/ms646268(VS.85).aspx
            if ((scancode & 0xFF00) == 0)
            {
                /* pressed keys are
                 * BACK, TAB, CLEAR, RETURN (unlikely), PAUSE, CAPITAL, ESCAPE, CONVERT, NONCONVERT, ACCEPT, MODECHANGE
                 */
                if (key == Key.Left ||
                    key == Key.Up ||
                    key == Key.Right ||
                    key == Key.Down)
                {
                    scancode = scancode | 0xe000;
                }
                else if (key == Key.Prior ||
                    key == Key.Next ||
                    key == Key.End ||
                    key == Key.Home ||
                    key == Key.Delete ||
                    key == Key.Insert ||
                    key == Key.Snapshot)
                {
                    scancode = scancode | 0xe000;
                }

                else if (key == Key.LWin ||
                    key == Key.RWin ||
                    key == Key.Apps ||
                    key == Key.Divide ||
                    key == Key.RightCtrl ||
                    key == Key.RightAlt)
                {
                    scancode = scancode | 0xe000;
                }
                else if (key == Key.Select ||
                    key == Key.Print ||
                    key == Key.Execute)
                {
                    // nothing
                }
                else if (key == Key.Cancel ||
                    key == Key.Pause)
                {
                    // Pause and Cancel: a zero code gets a fixed value, 0x1d or 0x9d gets the
                    // 0xE100 prefix, and anything else gets 0xE000.
                    if (scancode == 0)
                    {
                        scancode = 0xe11d;
                    }
                    else if (scancode == 0x1d || scancode == 0x9d)
                    {
                        scancode = scancode | 0xe100;
                    }
                    else
                    {
                        scancode = scancode | 0xe000;
                    }
                }
                else if (key == Key.LeftAlt)
                {
                    /* msdn: Bit 24 of lParam for WM_SYSKEYDOWN and WM_SYSKEYUP
                     * http://msdn.microsoft.com/en-us/library/ms646286(VS.85).aspx
                     * That bit is 1 for the right-hand ALT key and the right-hand CTRL key.
                     * 
                     * If the extended bit were set for the left-hand ALT key, you could argue that there were two keys,
                     * one with the extended bit set and the other without.
                     * But since the extended bit is not set for either, there is only one key.
                     */
                }
            }

            return scancode;
        }
#endregion

        /// <summary>
        /// Each captured press builds a new combination, replacing the previous one.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // without, for example SHIFT+1 --> 702 instate of 30.
            if(e.Key == Key.DeadCharProcessed)
            {
                return;
            }

            Key key = e.Key;
            uint scancode = 0;
            uint ascii = 0;
            if (e.Key == Key.System)
            {
                // F10, ALT or left-hand alt and ALT+GR.
                key = e.SystemKey;
            }

            // Escape and Return are not captured and are left unhandled.
            if (e.Key != Key.Escape && e.Key != Key.Return && e.Key != Key.Return)
            {
                // Marking the event handled keeps the key from being typed into the box.
                e.Handled = true;

                _keyCommand.Clear();
                _keyCommandText = "";

                scancode = GetKeyScanCode(key);
                // A zero scan code exits after the clear, so the list and KeyCommandText are empty
                // while Text still shows the previous combination.
                if (scancode == 0) return;
                ascii = GetKeyASCII(key);

                HidEvent hidUsage = null;

                // Modifiers are read from the live keyboard state in a fixed order (left Ctrl,
                // right Ctrl, left Shift, right Shift, left Alt, right Alt), whatever order they
                // were pressed in. Ctrl+Shift+A therefore gives the events 224, 225, then A's
                // code.
                if (Keyboard.IsKeyDown(Key.LeftCtrl))
                {
                    hidUsage = CreateButtonHidEvent(224, 0);
                    _keyCommand.Add(hidUsage);
                    _keyCommandText += " " + hidUsage.ToString();
                }
                if (Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    hidUsage = CreateButtonHidEvent(228, 0);
                    _keyCommand.Add(hidUsage);
                    _keyCommandText += " " + hidUsage.ToString();
                }

                if (Keyboard.IsKeyDown(Key.LeftShift))
                {
                    hidUsage = CreateButtonHidEvent(225, 0);
                    _keyCommand.Add(hidUsage);
                    _keyCommandText += " " + hidUsage.ToString();
                }
                if (Keyboard.IsKeyDown(Key.RightShift))
                {
                    hidUsage = CreateButtonHidEvent(229, 0);
                    _keyCommand.Add(hidUsage);
                    _keyCommandText += " " + hidUsage.ToString();
                }

                if (Keyboard.IsKeyDown(Key.LeftAlt))
                {
                    hidUsage = CreateButtonHidEvent(226, 0);
                    _keyCommand.Add(hidUsage);
                    _keyCommandText += " " + hidUsage.ToString();
                }
                if (Keyboard.IsKeyDown(Key.RightAlt))
                {
                    hidUsage = CreateButtonHidEvent(230, 0);
                    _keyCommand.Add(hidUsage);
                    _keyCommandText += " " + hidUsage.ToString();
                }

                HidEvent hidEvent = null;

                uint keyCode = HIDKeyMapping.GetKeyUSBFromScancode(scancode);
                // A code of 0 means the scan code has no USB mapping, so only the modifiers
                // remain.
                if (keyCode != 0)
                {
                    hidEvent = CreateButtonHidEvent(keyCode, ascii);

                    // A pressed modifier has already been named by the checks above, so its name
                    // is not repeated, and ContainsEvent keeps its event from being added twice.
                    if (key != Key.LeftAlt && key != Key.RightAlt &&
                        key != Key.LeftCtrl && key != Key.RightCtrl &&
                        key != Key.LeftShift && key != Key.RightShift)
                    {
                        _keyCommandText += " " + hidEvent.ToString();
                    }

                    if (_keyCommand.ContainsEvent(hidEvent) == false)
                        _keyCommand.Add(hidEvent);
                }

                // Removes the leading space left by the first " " + name.
                _keyCommandText = _keyCommandText.TrimStart(new char[] { ' ' });
                KeyCommandText = _keyCommandText;

                this.Text = _keyCommandText;
            }
            // Reached for both captured and passed-through keys; captured keys are already marked
            // handled.
            base.OnPreviewKeyDown(e);
        }
    }
}
