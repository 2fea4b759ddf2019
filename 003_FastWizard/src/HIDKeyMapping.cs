/*
 * Translates between keyboard scan codes, USB HID usage codes, per-layout key names and script
 * identifiers, using two static lookup tables. A static initializer fills a table keyed by scan
 * code whose entries carry the USB code, then inverts it into a table keyed by USB code before any
 * public member is used. Scan-code queries and the name search read the first table, while
 * USB-code queries and script-identifier generation read the second. A layout value cast to int
 * picks an element of each per-key array, and element 0 is used when the array is shorter.
 * GetKeyboardEventScriptId turns an event's text into a script literal, or falls back to the
 * event's own button identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FastWizard
{
    /// <summary>
    /// Holds only static state that is built once, so every method here reads the same two tables
    /// and nothing mutates them after initialization.
    /// </summary>
    public static class HIDKeyMapping
    {
		/*
		 * USB categories
		 * 
0xE0 LeftControl
0xE1 LeftShift
0xE2 LeftAlt
0xE3 LeftGUI
0xE4 RightControl
0xE5 RightShift
0xE6 RightAlt
0xE7 RightGUI
*/
	public const uint KeyUSBLeftShift = 0xE1;
	public const uint KeyUSBRightShift = 0xE5;
	public const uint KeyUSBLeftCtrl = 0xE0;
	public const uint KeyUSBRightCtrl = 0xE4;
	public const uint KeyUSBLeftAlt = 0xE2;
	public const uint KeyUSBRightAlt = 0xE6;
	/// <summary>
	/// 0x65 lies outside the 0xE0–0xE7 range listed above, yet IsModifierKey counts it as a
	/// modifier along with them.
	/// </summary>
	public const uint KeyUSBApps = 0x65;
	public const uint KeyUSBLWin = 0xE3;
	public const uint KeyUSBRWin = 0xE7;

		/// <summary>
		/// Keyed by scan code, including two-byte codes such as 0xE05F; each value's code field is
		/// the USB usage. Add throws on a repeated key, so each scan code may appear only once in
		/// the initializer.
		/// </summary>
		private static Dictionary<uint, KeyInfo> KeysDictionary = new Dictionary<uint, KeyInfo>();
		/// <summary>
		/// Keyed by USB code; each value's code field holds a scan code instead, the reverse of
		/// KeysDictionary.
		/// </summary>
		private static Dictionary<uint, KeyInfo> KeysUSBDictionary = new Dictionary<uint, KeyInfo>();

		/// <summary>
		/// Static field initializers run in textual order, so the two dictionaries above already
		/// exist when this runs; moving this line above them would make the initializer hit null
		/// fields. The stored bool exists only to trigger the call.
		/// </summary>
		static private bool bkeysDictionaryInitialized = InitializeKeysDictionary();
		static private bool InitializeKeysDictionary()
		{
			// The name array is empty here, so GetKeyNameFromScanCode(0) returns null and
			// GetKeyUSBCodeFromName never matches this entry.
			KeysDictionary.Add(0x000, new KeyInfo(0x00, true, new String[] { }, new String[] { "" }));
			KeysDictionary.Add(0xE05F, new KeyInfo(0x82, false, new String[] { "Sys_Sleep" }, new String[] { "" }));
			KeysDictionary.Add(0xE063, new KeyInfo(0x83, false, new String[] { "Sys_Wake"}, new String[] { "" }));
			KeysDictionary.Add(0x0FF, new KeyInfo(0x01, false, new String[] { "OverrunError" }, new String[] { "" }));
			KeysDictionary.Add(0x0FC, new KeyInfo(0x02, false, new String[] { "POST_Fail"}, new String[] { "" }));
			
			//Modified keys (mappings that depend on keyboards
			KeysDictionary.Add(0x01E, new KeyInfo(0X04, true, new String[] { "a", "q", "a" }, new String[] { "'a'", "'q'", "'a'" }));
			// Arrays with one element give the same name and script id for every layout through
			// the index-0 fallback. Only keys that differ between layouts, like the line above,
			// list more elements.
			KeysDictionary.Add(0x030, new KeyInfo(0X05, true, new String[] { "b" }, new String[] { "'b'" }));
			KeysDictionary.Add(0x02E, new KeyInfo(0X06, true, new String[] { "c" }, new String[] { "'c'" }));
			KeysDictionary.Add(0x020, new KeyInfo(0X07, true, new String[] { "d" }, new String[] { "'d'" }));
			KeysDictionary.Add(0x012, new KeyInfo(0X08, true, new String[] { "e" }, new String[] { "'e'" }));
			KeysDictionary.Add(0x021, new KeyInfo(0X09, true, new String[] { "f" }, new String[] { "'f'" }));
			KeysDictionary.Add(0x022, new KeyInfo(0X0A, true, new String[] { "g" }, new String[] { "'g'" }));
			KeysDictionary.Add(0x023, new KeyInfo(0X0B, true, new String[] { "h" }, new String[] { "'h'" }));
			KeysDictionary.Add(0x017, new KeyInfo(0X0C, true, new String[] { "i" }, new String[] { "'i'" }));
			KeysDictionary.Add(0x024, new KeyInfo(0X0D, true, new String[] { "j" }, new String[] { "'j'" }));
			KeysDictionary.Add(0x025, new KeyInfo(0X0E, true, new String[] { "k" }, new String[] { "'k'" }));
			KeysDictionary.Add(0x026, new KeyInfo(0X0F, true, new String[] { "l" }, new String[] { "'l'" }));
			// Only two elements, so a layout index of 2 or more falls back to element 0 and yields
			// "m".
			KeysDictionary.Add(0x032, new KeyInfo(0X10, true, new String[] { "m", "," }, new String[] { "'m'", "','" }));
			KeysDictionary.Add(0x031, new KeyInfo(0X11, true, new String[] { "n" }, new String[] { "'n'" }));
			KeysDictionary.Add(0x018, new KeyInfo(0X12, true, new String[] { "o" }, new String[] { "'o'" }));
			KeysDictionary.Add(0x019, new KeyInfo(0X13, true, new String[] { "p" }, new String[] { "'p'" }));
			KeysDictionary.Add(0x010, new KeyInfo(0X14, true, new String[] { "q", "a", "q" }, new String[] { "'q'", "'a'", "'q'" }));
			KeysDictionary.Add(0x013, new KeyInfo(0X15, true, new String[] { "r" }, new String[] { "'r'" }));
			KeysDictionary.Add(0x01F, new KeyInfo(0X16, true, new String[] { "s" }, new String[] { "'s'" }));
			KeysDictionary.Add(0x014, new KeyInfo(0X17, true, new String[] { "t" }, new String[] { "'t'" }));
			KeysDictionary.Add(0x016, new KeyInfo(0X18, true, new String[] { "u" }, new String[] { "'u'" }));
			KeysDictionary.Add(0x02F, new KeyInfo(0X19, true, new String[] { "v" }, new String[] { "'v'" }));
			KeysDictionary.Add(0x011, new KeyInfo(0X1A, true, new String[] { "w", "z", "w" }, new String[] { "'w'", "'z'", "'w'" }));
			KeysDictionary.Add(0x02D, new KeyInfo(0X1B, true, new String[] { "x" }, new String[] { "'x'" }));
			KeysDictionary.Add(0x015, new KeyInfo(0X1C, true, new String[] { "y", "y", "z" }, new String[] { "'y'", "'y'", "'z'" }));
			KeysDictionary.Add(0x02C, new KeyInfo(0X1D, true, new String[] { "z", "w", "y" }, new String[] { "'z'", "'w'", "'y'" }));
			KeysDictionary.Add(0x002, new KeyInfo(0X1E, true, new String[] { "1", "&" }, new String[] { "'1'", "'&'" }));
			KeysDictionary.Add(0x003, new KeyInfo(0X1F, true, new String[] { "2", "é" }, new String[] { "'2'", "'é'" }));
			KeysDictionary.Add(0x004, new KeyInfo(0X20, true, new String[] { "3", "\"" }, new String[] { "'3'", "'\\\"'" }));
			KeysDictionary.Add(0x005, new KeyInfo(0X21, true, new String[] { "4", "'" }, new String[] { "'4'", "'\\''" }));
			KeysDictionary.Add(0x006, new KeyInfo(0X22, true, new String[] { "5", "(" }, new String[] { "'5'", "'('" }));
			KeysDictionary.Add(0x007, new KeyInfo(0X23, true, new String[] { "6", "-" }, new String[] { "'6'", "'-'" }));
			KeysDictionary.Add(0x008, new KeyInfo(0X24, true, new String[] { "7", "è" }, new String[] { "'7'", "'è'" }));
			KeysDictionary.Add(0x009, new KeyInfo(0X25, true, new String[] { "8", "_" }, new String[] { "'8'", "'_'" }));
			KeysDictionary.Add(0x00A, new KeyInfo(0X26, true, new String[] { "9", "ç" }, new String[] { "'9'", "'ç'" }));
			KeysDictionary.Add(0x00B, new KeyInfo(0X27, true, new String[] { "0", "à" }, new String[] { "'0'", "'à'" }));
			// Keys with useAscii false carry a bare token such as "ENT" as their script id rather
			// than a quoted character.
			KeysDictionary.Add(0x01C, new KeyInfo(0X28, false, new String[] { "ENT" }, new String[] { "ENT" }));
			KeysDictionary.Add(0x001, new KeyInfo(0X29, false, new String[] { "ESC" }, new String[] { "ESC"}));
			KeysDictionary.Add(0x00E, new KeyInfo(0X2A, false, new String[] { "BSP" }, new String[] { "BSP" }));
			KeysDictionary.Add(0x00F, new KeyInfo(0X2B, false, new String[] { "TAB" }, new String[] { "TAB" }));
			KeysDictionary.Add(0x039, new KeyInfo(0X2C, false, new String[] { "SPC" }, new String[] { "SPC" }));
			KeysDictionary.Add(0x00C, new KeyInfo(0X2D, true, new string[] { "-", ")", "ß" }, new string[] { "'-'", "')'", "'ß'" }));
			KeysDictionary.Add(0x00D, new KeyInfo(0X2E, true, new string[] { "=", "=", "´" }, new string[] { "'='", "'='", "'´'" }));
			KeysDictionary.Add(0x01A, new KeyInfo(0X2F, true, new string[] { "[", "^", "ü" }, new string[] { "'['", "'^'", "'ü'" }));
			KeysDictionary.Add(0x01B, new KeyInfo(0X30, true, new string[] { "]", "$", "+" }, new string[] { "']'", "'$'", "'+'" }));
			KeysDictionary.Add(0x02B, new KeyInfo(0X31, true, new string[] { "\\", "*", "#" }, new string[] { "'\\\\'", "'*'", "'#'" }));
			KeysDictionary.Add(0x027, new KeyInfo(0x33, true, new string[] { ";", "m", "ö" }, new string[] { "';'", "'m'", "'ö'" }));
			KeysDictionary.Add(0x028, new KeyInfo(0X34, true, new string[] { "'", "ù", "ä" }, new string[] { "'\\''", "'ù'", "'ä'" }));
			KeysDictionary.Add(0x029, new KeyInfo(0X35, true, new string[] { "`", "²", "^" }, new string[] { "'`'", "'²'", "'^'" }));
			KeysDictionary.Add(0x033, new KeyInfo(0X36, true, new string[] { ",", ";", "," }, new string[] { "','", "';'", "','" }));
			KeysDictionary.Add(0x034, new KeyInfo(0X37, true, new string[] { ".", ":", "." }, new string[] { "'.'", "':'", "'.'" }));
			KeysDictionary.Add(0x035, new KeyInfo(0X38, true, new string[] { "/", "!", "-" }, new string[] { "'/'", "'!'", "'-'" }));
			KeysDictionary.Add(0x03A, new KeyInfo(0X39, false, new String[] { "CAPS" }, new string[] { "CAPS" }));
			KeysDictionary.Add(0x03B, new KeyInfo(0X3A, false, new string[] { "F1" }, new String[] { "F1"}));
			KeysDictionary.Add(0x03C, new KeyInfo(0X3B, false, new string[] { "F2" }, new string[] { "F2"}));
			KeysDictionary.Add(0x03D, new KeyInfo(0X3C, false, new string[] { "F3" }, new string[] { "F3"}));
			KeysDictionary.Add(0x03E, new KeyInfo(0X3D, false, new string[] { "F4" }, new string[] { "F4"}));
			KeysDictionary.Add(0x03F, new KeyInfo(0X3E, false, new string[] { "F5" }, new string[] { "F5"}));
			KeysDictionary.Add(0x040, new KeyInfo(0X3F, false, new string[] { "F6" }, new string[] { "F6"}));
			KeysDictionary.Add(0x041, new KeyInfo(0X40, false, new string[] { "F7" }, new string[] { "F7"}));
			KeysDictionary.Add(0x042, new KeyInfo(0X41, false, new string[] { "F8" }, new string[] { "F8"}));
			KeysDictionary.Add(0x043, new KeyInfo(0X42, false, new string[] { "F9" }, new string[] { "F9"}));
			KeysDictionary.Add(0x044, new KeyInfo(0X43, false, new string[] { "F10" }, new string[] { "F10"}));
			KeysDictionary.Add(0x057, new KeyInfo(0X44, false, new string[] { "F11" }, new string[] { "F11" }));
			KeysDictionary.Add(0x058, new KeyInfo(0X45, false, new string[] { "F12" }, new string[] { "F12" }));
			KeysDictionary.Add(0xE037, new KeyInfo(0X46, false, new string[] { "PRNTSCRN" }, new string[] { "PRNTSCRN" }));
			KeysDictionary.Add(0x046, new KeyInfo(0X47, false, new string[] { "SCRLCK" }, new string[] { "SCRLCK" }));
			// These four scan codes share USB code 0x48, and the inversion below keeps only one of
			// them as the scan code stored for 0x48.
			KeysDictionary.Add(0xE11D, new KeyInfo(0X48, false, new string[] { "BRK" }, new string[] { "BRK" }));
			KeysDictionary.Add(0xE19D, new KeyInfo(0X48, false, new string[] { "BRK" }, new string[] { "BRK" }));
			KeysDictionary.Add(0xE046, new KeyInfo(0X48, false, new string[] { "BRK" }, new string[] { "BRK" }));
			KeysDictionary.Add(0xE0C6, new KeyInfo(0X48, false, new string[] { "BRK" }, new string[] { "BRK" }));
			KeysDictionary.Add(0xE052, new KeyInfo(0X49, false, new string[] { "INS" }, new string[] { "INS" }));
			KeysDictionary.Add(0xE047, new KeyInfo(0X4A, false, new string[] { "HOME" }, new string[] { "HOME" }));
			KeysDictionary.Add(0xE049, new KeyInfo(0X4B, false, new string[] { "PGUP" }, new string[] { "PGUP" }));
			KeysDictionary.Add(0xE053, new KeyInfo(0X4C, false, new string[] { "DEL" }, new string[] { "DEL" }));
			KeysDictionary.Add(0xE04F, new KeyInfo(0X4D, false, new string[] { "END" }, new string[] { "END" }));
			KeysDictionary.Add(0xE051, new KeyInfo(0X4E, false, new string[] { "PGDN" }, new string[] { "PGDN" }));
			KeysDictionary.Add(0xE04D, new KeyInfo(0X4F, false, new string[] { "RARROW" }, new string[] { "RARROW" }));
			KeysDictionary.Add(0xE04B, new KeyInfo(0X50, false, new string[] { "LARROW" }, new string[] { "LARROW" }));
			KeysDictionary.Add(0xE050, new KeyInfo(0X51, false, new string[] { "DARROW" }, new string[] { "DARROW" }));
			KeysDictionary.Add(0xE048, new KeyInfo(0X52, false, new string[] { "UARROW" }, new string[] { "UARROW" }));
			KeysDictionary.Add(0x045, new KeyInfo(0X53, false, new string[] { "NUML" }, new string[] { "NUML" }));
			// An empty script id sends GetKeyScriptId to its fallback, so USB code 0x54 produces
			// "USB[84]" (decimal).
			KeysDictionary.Add(0xE035, new KeyInfo(0X54, false, new string[] { "KP/" }, new string[] { "" }));
			KeysDictionary.Add(0x037, new KeyInfo(0X55, false, new string[] { "KP*" }, new string[] { "" }));
			KeysDictionary.Add(0x04A, new KeyInfo(0X56, false, new string[] { "KP-" }, new string[] { "" }));
			KeysDictionary.Add(0x04E, new KeyInfo(0X57, false, new string[] { "KP+" }, new string[] { "" }));
			KeysDictionary.Add(0xE01C, new KeyInfo(0X58, false, new string[] { "KP_ENT" }, new string[] { "KPENT" }));
			KeysDictionary.Add(0x04F, new KeyInfo(0X59, false, new string[] { "KP1" }, new string[] { "KP1" }));
			KeysDictionary.Add(0x050, new KeyInfo(0X5A, false, new string[] { "KP2" }, new string[] { "KP2" }));
			KeysDictionary.Add(0x051, new KeyInfo(0X5B, false, new string[] { "KP3" }, new string[] { "KP3" }));
			KeysDictionary.Add(0x04B, new KeyInfo(0X5C, false, new string[] { "KP4" }, new string[] { "KP4" }));
			KeysDictionary.Add(0x04C, new KeyInfo(0X5D, false, new string[] { "KP5" }, new string[] { "KP5" }));
			KeysDictionary.Add(0x04D, new KeyInfo(0X5E, false, new string[] { "KP6" }, new string[] { "KP6" }));
			KeysDictionary.Add(0x047, new KeyInfo(0X5F, false, new string[] { "KP7" }, new string[] { "KP7" }));
			KeysDictionary.Add(0x048, new KeyInfo(0X60, false, new string[] { "KP8" }, new string[] { "KP8" }));
			KeysDictionary.Add(0x049, new KeyInfo(0X61, false, new string[] { "KP9" }, new string[] { "KP9" }));
			KeysDictionary.Add(0x052, new KeyInfo(0X62, false, new string[] { "KP0" }, new string[] { "KP0" }));
			KeysDictionary.Add(0x053, new KeyInfo(0X63, false, new string[] { "KP." }, new string[] { "" }));
			// Three layout names but a script id of just "", so GetKeyScriptId(0x64) returns
			// "USB[100]" for every layout even though useAscii is true.
			KeysDictionary.Add(0x056, new KeyInfo(0x64, true, new string[] { "\\", "<", "<" }, new String[] { "" }));
			KeysDictionary.Add(0xE05D, new KeyInfo(0X65, false, new string[] { "APPS" }, new string[] { "APPS" }));
			KeysDictionary.Add(0xE05E, new KeyInfo(0X66, false, new string[] { "KB_Power" }, new string[] { "" }));
			KeysDictionary.Add(0x059, new KeyInfo(0X67, false, new string[] { "KP_=" }, new string[] { "" }));
			KeysDictionary.Add(0x064, new KeyInfo(0X68, false, new string[] { "F13" }, new string[] { "F13" }));
			KeysDictionary.Add(0x065, new KeyInfo(0X69, false, new string[] { "F14" }, new string[] { "F14" }));
			KeysDictionary.Add(0x066, new KeyInfo(0X6A, false, new string[] { "F15" }, new string[] { "F15" }));
			KeysDictionary.Add(0x067, new KeyInfo(0X6B, false, new string[] { "F16" }, new string[] { "F16" }));
			KeysDictionary.Add(0x068, new KeyInfo(0X6C, false, new string[] { "F17" }, new string[] { "F17" }));
			KeysDictionary.Add(0x069, new KeyInfo(0X6D, false, new string[] { "F18" }, new string[] { "F18" }));
			KeysDictionary.Add(0x06A, new KeyInfo(0X6E, false, new string[] { "F19" }, new string[] { "F19" }));
			KeysDictionary.Add(0x06B, new KeyInfo(0X6F, false, new string[] { "F20" }, new string[] { "F20" }));
			KeysDictionary.Add(0x06C, new KeyInfo(0X70, false, new string[] { "F21" }, new string[] { "F21" }));
			KeysDictionary.Add(0x06D, new KeyInfo(0X71, false, new string[] { "F22" }, new string[] { "F22" }));
			KeysDictionary.Add(0x06E, new KeyInfo(0X72, false, new string[] { "F23" }, new string[] { "F23" }));
			KeysDictionary.Add(0x076, new KeyInfo(0X73, false, new string[] { "F24" }, new string[] { "F24" }));
			KeysDictionary.Add(0x07E, new KeyInfo(0X85, false, new string[] { "KP_," }, new string[] { "" }));
			KeysDictionary.Add(0x073, new KeyInfo(0X87, false, new string[] { "ろ(Ro)" }, new string[] { "" }));
			KeysDictionary.Add(0x070, new KeyInfo(0X88, false, new string[] { "たかな ひらがな ローマ字 (Katakana/Hiragana)" }, new string[] { "" }));
			KeysDictionary.Add(0x07D, new KeyInfo(0X89, false, new string[] { "¥ (Yen)" }, new string[] { "" }));
			KeysDictionary.Add(0x079, new KeyInfo(0X8A, false, new string[] { "前候補 変換 (次候補) 全候補 (Henkan)" }, new string[] { "" }));
			KeysDictionary.Add(0x07B, new KeyInfo(0X8B, false, new string[] { "無変換 (Muhenkan)" }, new string[] { "" }));
			KeysDictionary.Add(0x05C, new KeyInfo(0X8C, false, new string[] { "KP_,(PC9800)" }, new string[] { "" }));
			KeysDictionary.Add(0x0F2, new KeyInfo(0X90, false, new string[] { "한/옝 (Hanguel/English)" }, new string[] { "" }));
			KeysDictionary.Add(0x0F1, new KeyInfo(0X91, false, new string[] { "한자 (Hanja)" }, new string[] { "" }));
			KeysDictionary.Add(0x078, new KeyInfo(0X92, false, new string[] { "たかな (Katakana)" }, new string[] { "" }));
			KeysDictionary.Add(0x077, new KeyInfo(0X93, false, new string[] { "らがな (Hiragana)" }, new string[] { "" }));
			// The eight modifier entries produce USB codes 0xE0–0xE7, the same values as the
			// constants at the top of the class.
			KeysDictionary.Add(0x01D, new KeyInfo(0xE0, false, new string[] { "L_CTL" }, new string[] { "L_CTL" }));
			KeysDictionary.Add(0x02A, new KeyInfo(0xE1, false, new string[] { "L_SHIFT" }, new string[] { "L_SHIFT" }));
			KeysDictionary.Add(0x038, new KeyInfo(0xE2, false, new string[] { "L_ALT" }, new string[] { "L_ALT" }));
			KeysDictionary.Add(0xE05B, new KeyInfo(0xE3, false, new string[] { "L_WIN" }, new string[] { "L_WIN" }));
			KeysDictionary.Add(0xE01D, new KeyInfo(0xE4, false, new string[] { "R_CTL" }, new string[] { "R_CTL" }));
			KeysDictionary.Add(0x036, new KeyInfo(0xE5, false, new string[] { "R_SHIFT" }, new string[] { "R_SHIFT" }));
			KeysDictionary.Add(0xE038, new KeyInfo(0xE6, false, new string[] { "R_ALT" }, new string[] { "R_ALT" }));
			KeysDictionary.Add(0xE05C, new KeyInfo(0xE7, false, new string[] { "R_WIN" }, new string[] { "R_WIN" }));
			KeysDictionary.Add(0xE019, new KeyInfo(0xB5, false, new string[] { "NextTrack" }, new string[] { "" }));
			KeysDictionary.Add(0xE010, new KeyInfo(0xB6, false, new string[] { "PreviousTrack" }, new string[] { "" }));
			KeysDictionary.Add(0xE024, new KeyInfo(0xB7, false, new string[] { "Stop" }, new string[] { "" }));
			KeysDictionary.Add(0xE022, new KeyInfo(0xCD, false, new string[] { "Play/Pause" }, new string[] { "" }));
			// Mute shares USB code 0xE2 with L_ALT, so only one of the two survives in
			// KeysUSBDictionary, and IsModifierKey(0xE2) returns true either way.
			KeysDictionary.Add(0xE020, new KeyInfo(0xE2, false, new string[] { "Mute" }, new string[] { "" }));
			KeysDictionary.Add(0xE030, new KeyInfo(0xE9, false, new string[] { "VolumeUp" }, new string[] { "" }));
			KeysDictionary.Add(0xE02E, new KeyInfo(0xEA, false, new string[] { "VolumeDown" }, new string[] { "" }));
			// Builds the reverse table. Each new KeyInfo stores the scan code in code and reuses
			// the same name and scriptId array objects, not copies.
			foreach (uint s in KeysDictionary.Keys)
			{
				KeyInfo keyInfo = new KeyInfo(s, KeysDictionary[s].useAscii, KeysDictionary[s].name, KeysDictionary[s].scriptId);
				// When several scan codes give one USB code, only the first one enumerated is
				// kept. Calling Add here without this check would throw on the second BRK entry.
				if (!KeysUSBDictionary.ContainsKey(KeysDictionary[s].code))
				{
					KeysUSBDictionary.Add(KeysDictionary[s].code, keyInfo);
				}
			}
			//Added
			KeysUSBDictionary.Add(0x32, new KeyInfo(0x2B, false, new string[] { "Europe1" }, null));
			// These entries exist only in the USB table, so scan-code lookups and
			// GetKeyUSBCodeFromName never reach them. Their null scriptId makes GetKeyScriptId
			// return the "USB[n]" form, e.g. "USB[148]" for 0x94. If any table entry above ever
			// produces USB code 0x32, 0x94 or 0x81, this Add throws and type initialization fails.
			KeysUSBDictionary.Add(0x94, new KeyInfo(0x76, false, new string[] { "半角/全角 (Zenkaku/Hankaku)" }, null));
			KeysUSBDictionary.Add(0x81, new KeyInfo(0xE05E, false, new string[] { "Sys_Power" }, null));

    		// The value is only stored in bkeysDictionaryInitialized; no method reads it.
    		return true;
		}
		/// <summary>
		/// Takes a USB code, not a scan code. It matches the nine constants above: the eight
		/// 0xE0–0xE7 codes plus 0x65.
		/// </summary>
		public static bool IsModifierKey(uint key)
		{
			if (
				key == KeyUSBLeftShift ||
				key == KeyUSBRightShift ||
				key == KeyUSBLeftCtrl ||
				key == KeyUSBRightCtrl ||
				key == KeyUSBLeftAlt ||
				key == KeyUSBRightAlt ||
				key == KeyUSBApps ||
				key == KeyUSBLWin ||
				key == KeyUSBRWin)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Returns 0 for an unknown scan code, which is also the USB code of the 0x000 entry.
		/// </summary>
		public static uint GetKeyUSBFromScancode(uint keyScanCode)
		{
			if (!KeysDictionary.ContainsKey(keyScanCode))
				return 0;
			return KeysDictionary[keyScanCode].code;
		}

		/// <summary>
		/// Returns the name for the layout index. If the array is too short it returns element 0,
		/// and it returns null for an unknown code or an empty array. Example: scan code 0x010 with
		/// layout index 1 yields "a"; with index 5 it yields "q".
		/// </summary>
		public static string GetKeyNameFromScanCode(uint keyScanCode, Parameters.KeyboardLayout langId = Parameters.KeyboardLayout.QWERTY)
		{
			if (!KeysDictionary.ContainsKey(keyScanCode))
				return null;
			string[] langIds = KeysDictionary[keyScanCode].name;
			// The cast relies on the enum's underlying values being array positions.
			if (langIds.Length > ((int)(langId)))
				return langIds[(int)(langId)];
			else if (langIds.Length > 0)
				return langIds[0];
			else return null;
		}
		/// <summary>
		/// Same lookup as GetKeyNameFromScanCode but on the USB table, and an empty string at the
		/// chosen layout index becomes null. The index-0 fallback returns element 0 as it is.
		/// </summary>
		public static string GetKeyNameFromUSBCode(uint keyUSBCode, Parameters.KeyboardLayout langId = Parameters.KeyboardLayout.QWERTY)
		{
			string s = null;
			if (!KeysUSBDictionary.ContainsKey(keyUSBCode))
				return s;
			string[] langIds = KeysUSBDictionary[keyUSBCode].name;
			if (langIds.Length > ((int)(langId)))
			{
				// Only the layout-specific element is checked for emptiness, not the fallback
				// element.
				if (String.IsNullOrEmpty(langIds[(int)(langId)]))
					return s;
				return langIds[(int)(langId)];
			}
			else if (langIds.Length > 0)
				return langIds[0];
			else
				return s;
		}
		/// <summary>
		/// True for every USB code produced by the scan-code table plus the three codes added after
		/// the inversion.
		/// </summary>
		public static bool IsKeyUSBCodeValid(uint keyUSBCode)
		{
			return KeysUSBDictionary.ContainsKey(keyUSBCode);
		}

		/// <summary>
		/// An unknown USB code is reported as using ASCII, the same answer as a known key whose
		/// useAscii is true.
		/// </summary>
		public static bool KeyUsesAscii(uint keyUSBCode)
		{
			if (!KeysUSBDictionary.ContainsKey(keyUSBCode))
				return true;

			return KeysUSBDictionary[keyUSBCode].useAscii;
		}

		/// <summary>
		/// Returns the per-layout script id, or "USB[n]" with n in decimal when the code is
		/// unknown, has no usable script id, or has an empty entry for the layout. Example: 0x10
		/// has script ids {"'m'", "','"}; layout index 1 gives "','", index 2 falls back to "'m'",
		/// and 0x82 gives "USB[130]".
		/// </summary>
		public static string GetKeyScriptId(uint keyUSBCode, Parameters.KeyboardLayout langId = Parameters.KeyboardLayout.QWERTY)
		{
			// uint.ToString writes decimal, so 0x32 becomes "USB[50]".
			string s = "USB[" + keyUSBCode.ToString() + "]";
			if (!KeysUSBDictionary.ContainsKey(keyUSBCode))
				return s;
			string[] langIds = KeysUSBDictionary[keyUSBCode].scriptId;
			// An empty first element disables the script id for every layout, even if later
			// elements are filled in.
			if (langIds == null || langIds.Length == 0 || String.IsNullOrEmpty(langIds[0]))
				return s;
			// A layout index past the array end skips this block and returns element 0, which the
			// check above has already shown is non-empty.
			if (langIds.Length > ((int)(langId)))
			{
				if (String.IsNullOrEmpty(langIds[(int)(langId)]))
					return s;
				return langIds[(int)(langId)];
			}

			return langIds[0];
		}
		/// <summary>
		/// Linear search over the scan-code table that returns the USB code of the first entry
		/// whose name matches, compared case-sensitively by ordinal string equality. Example: ","
		/// with layout index 1 matches 0x032's second name and returns 0x10, while with index 0 it
		/// matches 0x033 and returns 0x36.
		/// </summary>
		public static uint GetKeyUSBCodeFromName(string keyName, Parameters.KeyboardLayout langId = Parameters.KeyboardLayout.QWERTY)
		{
			foreach (KeyInfo k in KeysDictionary.Values)
			{
				// Entries whose array is shorter than the layout index are compared on element 0,
				// the same fallback the name getters use.
				if (k.name.Length > ((int)(langId)))
				{
					if (k.name[(int)(langId)] == keyName)
						return k.code;
				}
				else if (k.name.Length > 0)
				{
					if (k.name[0] == keyName)
						return k.code;
				}
			}
			// No match returns 0, which is also the USB code of the 0x000 entry.
			return 0;
		}
		/// <summary>
		/// KeyNames and ScriptNames are parallel: the character at an index in KeyNames is written
		/// as the escaped literal at the same index in ScriptNames, so both arrays must stay in the
		/// same order.
		/// </summary>
		private static string[] KeyNames = new string[] { "\\", "'", "\"" };
		private static string[] ScriptNames = new string[] { "'\\\\'", "'\\''", "'\\\"'" };
		/// <summary>
		/// Chooses a script id for an event in order: the event's own text when it uses a USB name,
		/// an escaped literal for backslash and both quote marks, a quoted single character, and
		/// otherwise the event's button script id or its typeIndex.
		/// </summary>
		public static string GetKeyboardEventScriptId(HidEvent ev, Parameters.KeyboardLayout langId)
		{
			if (ev.UsesUSBName)
				return ev.ToString();
			string s = ev.ToString();
			// This check must come before the single-character branch, which would otherwise wrap
			// "\" as ''\'' without escaping it.
			if (KeyNames.Contains<string>(s))
			{
				List<string> l = new List<string>(KeyNames);
				int idx = l.IndexOf(s);
				return ScriptNames[idx];
			}
			else if (s.Length == 1)
			{
				string shift = "";
				// Characters at or above 128 get "+256" appended. For example, "é" (233) becomes
				// "'é'+256", while "a" becomes "'a'".
				if (s[0] >= 128)
					shift = "+256";

				// Lowercasing happens only when typeIndex is positive, using invariant culture
				// rules.
				if (ev.typeIndex > 0)
					s = s.ToLowerInvariant();

				return "'" + s + "'" + shift;
			}
			else
			{
				// Multi-character text gets the event's own script id for the layout, and an empty
				// result falls back to typeIndex as a decimal string.
				string buttonId = ev.GetButtonScriptId(langId);
				if (String.IsNullOrEmpty(buttonId))
					buttonId = ev.typeIndex.ToString();
				return buttonId;
			}
		}

		private class KeyInfo
		{
			/// <summary>
			/// Holds a USB code in KeysDictionary entries and a scan code in KeysUSBDictionary
			/// entries.
			/// </summary>
			public uint code;
			public bool useAscii;
			public string[] name;//[4] it depends on the keyboard layout chosen (2014.03.21 : fr_FR,en_UK,en_US and jp_JP). On some keys, the layout doesn't influence the model ID.
			public string[] scriptId; //Identifies the ASCII character that should be used to generate this button USB code (for instance PoSL_LDin("A")), when possible. if useAscii is false, then this real USB code should be used (for instance PoSL_LDin(0XA3FD);
			/// <summary>
			/// scriptId defaults to null, and the three entries added only to the USB table pass
			/// null explicitly, so readers must check for it as GetKeyScriptId does.
			/// </summary>
			public KeyInfo(uint code, bool useAscii, string[] name, string[] scriptId = null)
			{
				this.code = code;
				this.name = name;
				this.scriptId = scriptId;
				this.useAscii = useAscii;
			}
		}
	}
}
