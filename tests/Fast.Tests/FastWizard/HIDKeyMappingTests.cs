/*
 * Checks HIDKeyMapping's conversions: scan codes to USB key codes and names, USB codes to
 * layout-dependent names and script ids and back, key classes, and how a recorded keyboard event
 * is written into a script. Each expected value is fixed for the layout passed, since names differ
 * between AZERTY, QWERTY and QWERTZ.
 */
using FastWizard;
using Xunit;

namespace Fast.Tests.FastWizard
{
    public class HIDKeyMappingTests
    {
        /// <summary>
        /// Makes a keyboard button event for a USB code. Leaving the name null makes the script id
        /// fall back to the USB form.
        /// </summary>
        private static HidEvent Key(uint usb, string name = null)
        {
            HidEvent ev = new HidEvent(HidEvent.enHidType.Keyboard, HidEvent.enControlType.Button, usb);
            ev.Name = name;
            return ev;
        }

        [Fact]
        public void ScanCodesGiveUsbCodesAndLayoutNames()
        {
            Assert.Equal(0x14u, HIDKeyMapping.GetKeyUSBFromScancode(0x010));
            // An unknown scan code gives 0 rather than throwing.
            Assert.Equal(0u, HIDKeyMapping.GetKeyUSBFromScancode(0x1234));
            Assert.Equal("a", HIDKeyMapping.GetKeyNameFromScanCode(0x010, Parameters.KeyboardLayout.AZERTY));
            // A key with one name has it in every layout.
            Assert.Equal("b", HIDKeyMapping.GetKeyNameFromScanCode(0x030, Parameters.KeyboardLayout.QWERTZ));
            // Scan code 0 has no name, so the result is null.
            Assert.Null(HIDKeyMapping.GetKeyNameFromScanCode(0x000));
        }

        [Fact]
        public void UsbCodesGiveNamesScriptIdsAndBack()
        {
            Assert.Equal("z", HIDKeyMapping.GetKeyNameFromUSBCode(0x1D));
            // The same USB code names a different letter under QWERTZ, and the script id quotes
            // that layout's letter.
            Assert.Equal("y", HIDKeyMapping.GetKeyNameFromUSBCode(0x1D, Parameters.KeyboardLayout.QWERTZ));
            Assert.Equal("'y'", HIDKeyMapping.GetKeyScriptId(0x1D, Parameters.KeyboardLayout.QWERTZ));
            // A quote character is escaped with a backslash inside the quotes.
            Assert.Equal("'\\''", HIDKeyMapping.GetKeyScriptId(0x21, Parameters.KeyboardLayout.AZERTY));
            Assert.Equal("F1", HIDKeyMapping.GetKeyScriptId(0x3A));
            // Keys without a script id, and unknown keys, are written by USB code.
            Assert.Equal("USB[100]", HIDKeyMapping.GetKeyScriptId(0x64, Parameters.KeyboardLayout.AZERTY));
            Assert.Equal("USB[148]", HIDKeyMapping.GetKeyScriptId(0x94));
            // Name-to-code lookup depends on the layout too: z under AZERTY gives 0x1A, while the
            // lookup above names 0x1D z.
            Assert.Equal(0x1Au, HIDKeyMapping.GetKeyUSBCodeFromName("z", Parameters.KeyboardLayout.AZERTY));
            Assert.Equal(0u, HIDKeyMapping.GetKeyUSBCodeFromName("nokey"));

            Assert.True(HIDKeyMapping.IsKeyUSBCodeValid(0x81));
            Assert.False(HIDKeyMapping.KeyUsesAscii(0x3A));
            Assert.True(HIDKeyMapping.IsModifierKey(HIDKeyMapping.KeyUSBApps));
            // 0xE8 is not a modifier, although the Apps key counts as one.
            Assert.False(HIDKeyMapping.IsModifierKey(0xE8));
        }

        [Fact]
        public void KeyboardEventsAreQuotedForTheScript()
        {
            Assert.Equal("'\\''", HIDKeyMapping.GetKeyboardEventScriptId(Key(0x34, "'"), Parameters.KeyboardLayout.QWERTY));
            // An upper-case event name is written in lower case.
            Assert.Equal("'a'", HIDKeyMapping.GetKeyboardEventScriptId(Key(0x04, "A"), Parameters.KeyboardLayout.QWERTY));
            // The accented é is written quoted, with +256 after it.
            Assert.Equal("'é'+256", HIDKeyMapping.GetKeyboardEventScriptId(Key(0x1F, "é"), Parameters.KeyboardLayout.AZERTY));
            Assert.Equal("USB[4]", HIDKeyMapping.GetKeyboardEventScriptId(Key(4), Parameters.KeyboardLayout.QWERTY));
            // A key that has a script word, such as Escape, is written as that word (ESC) rather
            // than quoted.
            Assert.Equal("ESC", HIDKeyMapping.GetKeyboardEventScriptId(Key(0x29, "Escape"), Parameters.KeyboardLayout.QWERTY));
            // KP_, has no script form, so the event is written as USB[133], the decimal of 0x85.
            Assert.Equal("USB[133]", HIDKeyMapping.GetKeyboardEventScriptId(Key(0x85, "KP_,"), Parameters.KeyboardLayout.QWERTY));
        }
    }
}
