/*
 * Watches keys pressed while both Ctrl and Alt are held, adding each new non-modifier key name to
 * a static buffer. When the buffer spells DEBUG in any letter case, debug logging is switched on
 * through the service control's logging call, the buffer is emptied and true is returned.
 * Releasing Ctrl or Alt clears the buffer.
 */
using System;
using System.Windows.Input;

namespace ScriptEditor
{
	class TmDebug
	{
		static bool _DebugEnabled = false;

		public static bool DebugEnabled
		{
			get
			{
				return _DebugEnabled;
			}
			set
			{
				_DebugEnabled = value;
				FastControl.TmServiceControl.TmSCDebugSetLogging((_DebugEnabled ? (byte)1:(byte)0), "ScriptEditor.log");
			}
		}

		static string keySequence = "";

		public static bool ProcessKey(KeyEventArgs key)
		{
			bool ctrlDwn = Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl) || Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl);
			bool altDwn = Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt) || Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt);
			
			if (ctrlDwn && altDwn)
			{
				// The EndsWith test drops auto-repeats of the key just added, so a key pressed
				// twice in a row counts only once.
				if (key.Key != System.Windows.Input.Key.LeftAlt && key.Key != System.Windows.Input.Key.LeftCtrl
					&& key.Key != System.Windows.Input.Key.RightAlt && key.Key != System.Windows.Input.Key.RightCtrl
					&& !keySequence.EndsWith(key.Key.ToString()))
				{
					keySequence += key.Key.ToString();
					if (CheckEasterEgg(keySequence))
					{
						keySequence = "";
						return true;
					}
				}
			}
			else
			{
				if (keySequence.Length > 0)
				{
					keySequence = "";
				}
			}
			return false;
		}

		protected static bool CheckEasterEgg(string str)
		{
			str = str.ToUpper();
			// Exact equality means any stray key before the sequence blocks a match until Ctrl or
			// Alt is released.
			if (str == "DEBUG")
			{
				DebugEnabled = true;
				return true;
			}
			return false;
		}
	}
}
