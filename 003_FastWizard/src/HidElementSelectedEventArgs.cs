using System.Windows;

namespace FastWizard
{
    /// <summary>
    /// Carries the HidEvent and the HidCommand (either may be null) of a selected, clicked or
    /// deleted element along a routed event.
    /// </summary>
    public class HidElementSelectedEventArgs : RoutedEventArgs
    {
        private HidEvent _keyEvent;
        private HidCommand _keyCommand;

        public HidElementSelectedEventArgs(HidEvent keyEvent, HidCommand keyCommand, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            _keyEvent = keyEvent;
            _keyCommand = keyCommand;
        }

        public HidEvent KeyEvent
        {
            get { return _keyEvent; }
        }

        public HidCommand KeyCommand
        {
            get { return _keyCommand; }
        }
    }
}
