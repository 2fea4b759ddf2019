using System.Windows;

namespace FastWizard
{
    /// <summary>
    /// Carries an ActionRequestEnum and its parameter along a routed event.
    /// </summary>
    public class RoutedActionRequestEventArgs : RoutedEventArgs
    {
        private ActionRequestEnum _action;
        private object _parameter;

        public RoutedActionRequestEventArgs(ActionRequestEnum action, object parameter, RoutedEvent routedEvent)
            : base(routedEvent)
        {
            _action = action;
            _parameter = parameter;
        }

        public ActionRequestEnum Action
        {
            get { return _action; }
        }

        public object Parameter
        {
            get { return _parameter; }
        }
    }
}
