/*
 * Base user control for a parameters panel whose template may supply Close, Cancel and Apply
 * buttons. OnApplyTemplate finds those named parts and forwards each button's Click as a bubbling
 * routed event of this control. An enclosing window can then handle CickBtnClose, CickBtnCancel
 * and CickBtnApply without knowing anything about the template.
 */
using System.Windows;
using System.Windows.Controls;

namespace FastBasic
{
    public class BasicParameters : UserControl
    {
        public BasicParameters()
        { 
        }
        #region routedEvent
        // t l'event de fermeture de al fenetre
        public static RoutedEvent CickBtnCloseEvent = EventManager.RegisterRoutedEvent("CickBtnClose", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicParameters));
        /// <summary>
        /// CLR wrapper over the registered routed event, so handlers can be attached with += or in
        /// XAML. Because the event bubbles, an ancestor element can also listen with
        /// AddHandler(BasicParameters.CickBtnCloseEvent, ...).
        /// </summary>
        public event RoutedEventHandler CickBtnClose
        {
            add { this.AddHandler(CickBtnCloseEvent, value); }
            remove { this.RemoveHandler(CickBtnCloseEvent, value); }
        }

        public static RoutedEvent CickBtnCancelEvent = EventManager.RegisterRoutedEvent("CickBtnCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicParameters));
        public event RoutedEventHandler CickBtnCancel
        {
            add { this.AddHandler(CickBtnCancelEvent, value); }
            remove { this.RemoveHandler(CickBtnCancelEvent, value); }
        }

        public static RoutedEvent CickBtnApplyEvent = EventManager.RegisterRoutedEvent("CickBtnApply", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicParameters));
        public event RoutedEventHandler CickBtnApply
        {
            add { this.AddHandler(CickBtnApplyEvent, value); }
            remove { this.RemoveHandler(CickBtnApplyEvent, value); }
        }
        #endregion
        #region override

        /// <summary>
        /// Runs each time a template is applied. A part that is missing, or that is not a Button,
        /// is skipped, so a template can offer any subset of the three buttons.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            DependencyObject defaultButton = GetTemplateChild("PART_Close");
            if (defaultButton != null && defaultButton is Button)
            {
                (defaultButton as Button).Click += new RoutedEventHandler(OnClose);
            }

            DependencyObject cancelbutton = GetTemplateChild("PART_Cancel");
            if (cancelbutton != null && cancelbutton is Button)
            {
                (cancelbutton as Button).Click += new RoutedEventHandler(OnCancel);
            }

            DependencyObject applyButton = GetTemplateChild("PART_Apply");
            if (applyButton != null && applyButton is Button)
            {
                (applyButton as Button).Click += new RoutedEventHandler(OnApply);
            }

        }
        #endregion 
        #region handlers

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // The new args have no Source set, so RaiseEvent makes this control the source instead
            // of the inner button, and bubbling starts from this control upward.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BasicParameters.CickBtnCloseEvent);
            RaiseEvent(newEventArgs);
        }
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BasicParameters.CickBtnCancelEvent);
            RaiseEvent(newEventArgs);
        }
        private void OnApply(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BasicParameters.CickBtnApplyEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion
    }
}
