using System.Windows;
using System.Windows.Controls; // For UserControl
using System.Windows.Markup;

namespace FastWizard
{
    /// <summary>
    /// ActionRequestEvent is registered once for the type. It bubbles, so handlers on any parent in
    /// the visual tree receive requests raised by derived controls.
    /// </summary>
    public class CommandBase : UserControl
    {
        // Constructor
        public CommandBase()
        {            
        }

        // Add a static member to describe the new routed event 
        public static RoutedEvent ActionRequestEvent = EventManager.RegisterRoutedEvent(
            "ActionRequest", // The name of the event 
             RoutingStrategy.Bubble, // RoutingStrategy.Bubble = default, we wand to propagate visual tree
            typeof (RoutedEventHandler), // The type of the handler 
            typeof (CommandBase)); // The type of the class that will handle this event 
        
        // Provide CLR accessors for the event (to wire up a handler)  
        public event RoutedEventHandler ActionRequest  
        { 
            add { AddHandler(ActionRequestEvent, value); }  
            remove { RemoveHandler(ActionRequestEvent, value); }  
        }
        // Method to raise the event (hlaper)  
        void RaiseActionRequest(ActionRequestEnum action, object parameter)  
        {
            // The args carry the action and its parameter to the handlers.
            RoutedActionRequestEventArgs args = new RoutedActionRequestEventArgs(action, parameter, ActionRequestEvent);
            RaiseEvent(args);
        } 
    }
}
