using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace FastWizard
{
    public class ButtonKeyboard : ToggleButton
    {
        private uint _keyCode = 0;
        public uint KeyCode { get { return _keyCode; } set { _keyCode = value; } }
        // Pour les touche [CAPSLOCK] et [PRINTSRN] on ne veut pas que le click relece le togglebouton
        private bool _bToggle = false;
        public bool ToggleOn { get { return _bToggle; } set { _bToggle = value; } }

        public ButtonKeyboard() { }

        /// <summary>
        /// Unless ToggleOn is set, a check is undone at once and the Checked event is not raised,
        /// so the button acts as a momentary key.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            if (ToggleOn == false &&  IsChecked == true)
            {
                IsChecked = false;
                return;
            }
            base.OnChecked(e);
        }
    }
}
