/*
 * Declares eight bubbling WPF routed events that a host can handle to react to clicks on
 * quick-link actions. Each event has a public static RoutedEvent field, registered once through
 * EventManager with ControllerQuickLinks as the owner type, and a CLR event wrapper that adds and
 * removes handlers on this instance. Nothing in this class raises them; a handler runs only when
 * an element calls RaiseEvent with the matching field.
 */
using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{
    /// <summary>
    /// Represents the events triggered by this control.
    /// </summary>
    public class ControllerQuickLinksEvents : UserControl
    {
        /// <summary>
        /// Sets no content, so the derived control or its markup must supply the visual tree.
        /// </summary>
        public ControllerQuickLinksEvents()
        {
        }

        /// <summary>
        /// Registration runs when the type is initialized. Bubble routing sends the event from the
        /// raising element up through its ancestors, so any parent can handle it.
        /// </summary>
        public static RoutedEvent ClickTestControllerEvent = 
            EventManager.RegisterRoutedEvent(
                "ClickTestController",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ControllerQuickLinks));

        /// <summary>
        /// The wrapper lets code use += and -= and lets XAML attach a handler by the registered
        /// event name.
        /// </summary>
        public event RoutedEventHandler ClickTestController
        {
            // Handlers are stored per instance, so attaching here covers only this element, not
            // other instances.
            add { AddHandler(ClickTestControllerEvent, value); }
            // Detaching takes the same delegate instance that was attached.
            remove { RemoveHandler(ClickTestControllerEvent, value); }
        }

        /// <summary>
        /// Follows the same pattern as the test event: one static registration plus an instance
        /// wrapper.
        /// </summary>
        public static RoutedEvent ClickCalibrateControllerEvent =
            EventManager.RegisterRoutedEvent(
                "ClickCalibrateController",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ControllerQuickLinks));

        public event RoutedEventHandler ClickCalibrateController
        {
            add { AddHandler(ClickCalibrateControllerEvent, value); }
            remove { RemoveHandler(ClickCalibrateControllerEvent, value); }
        }

        public static RoutedEvent ClickConfigureAxesEvent =
            EventManager.RegisterRoutedEvent(
                "ClickConfigureAxes",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ControllerQuickLinks));

        public event RoutedEventHandler ClickConfigureAxes
        {
            add { AddHandler(ClickConfigureAxesEvent, value); }
            remove { RemoveHandler(ClickConfigureAxesEvent, value); }
        }

        public static RoutedEvent ClickBasicConfigurationEvent =
            EventManager.RegisterRoutedEvent(
                "ClickBasicConfiguration",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ControllerQuickLinks));

        public event RoutedEventHandler ClickBasicConfiguration
        {
            add { AddHandler(ClickBasicConfigurationEvent, value); }
            remove { RemoveHandler(ClickBasicConfigurationEvent, value); }
        }

        public static RoutedEvent ClickAdvancedConfigurationEvent =
            EventManager.RegisterRoutedEvent(
                "ClickAdvancedConfiguration",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ControllerQuickLinks));

        public event RoutedEventHandler ClickAdvancedConfiguration
        {
            add { AddHandler(ClickAdvancedConfigurationEvent, value); }
            remove { RemoveHandler(ClickAdvancedConfigurationEvent, value); }
        }

        public static RoutedEvent ClickDownloadConfigurationEvent =
            EventManager.RegisterRoutedEvent(
                "ClickDownloadConfiguration",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ControllerQuickLinks));

        public event RoutedEventHandler ClickDownloadConfiguration
        {
            add { AddHandler(ClickDownloadConfigurationEvent, value); }
            remove { RemoveHandler(ClickDownloadConfigurationEvent, value); }
        }

        public static RoutedEvent ClickPrintMapEvent =
            EventManager.RegisterRoutedEvent(
                "ClickPrintMap",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ControllerQuickLinks));

        public event RoutedEventHandler ClickPrintMap
        {
            add { AddHandler(ClickPrintMapEvent, value); }
            remove { RemoveHandler(ClickPrintMapEvent, value); }
        }

        /// <summary>
        /// A handler that sets RoutedEventArgs.Handled to true stops ordinary handlers on further
        /// ancestors from running for this event.
        /// </summary>
        public static RoutedEvent ClickShowControllerSpecificationsEvent =
            EventManager.RegisterRoutedEvent(
                "ClickShowControllerSpecifications",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ControllerQuickLinks));

        /// <summary>
        /// To add an event, repeat this pattern with a new registered name, so no two events in
        /// this class share a name.
        /// </summary>
        public event RoutedEventHandler ClickShowControllerSpecifications
        {
            add { AddHandler(ClickShowControllerSpecificationsEvent, value); }
            remove { RemoveHandler(ClickShowControllerSpecificationsEvent, value); }
        }
    }
}
