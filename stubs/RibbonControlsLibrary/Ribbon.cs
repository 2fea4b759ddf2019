// Stand-in for the out-of-band WPF ribbon library (assembly RibbonControlsLibrary, namespace
// Microsoft.Windows.Controls.Ribbon) that the device tester's EventTester window is written against.
// Only the members the device tester uses. The controls hand on to the ribbon of .NET Framework 4.5+
// (System.Windows.Controls.Ribbon). A RibbonCommand carries the label, tool tip and Executed handlers
// of its buttons and menu items, which run it when they are clicked. RibbonHighlightingList, for which
// that ribbon has no list of its own, is a list box whose picked entry raises MostRecentFileSelected
// and closes the application menu.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Swc = System.Windows.Controls.Ribbon;

namespace Microsoft.Windows.Controls.Ribbon
{
    public class RibbonWindow : Swc.RibbonWindow
    {
    }

    public class Ribbon : Swc.Ribbon
    {
    }

    public class RibbonQuickAccessToolBar : Swc.RibbonQuickAccessToolBar
    {
    }

    public class RibbonSeparator : Swc.RibbonSeparator
    {
    }

    /// <summary>
    /// A command declared once (as a resource) and shared by buttons and menu items: they take its
    /// label and tool tip, and a click runs its Executed handlers.
    /// </summary>
    public class RibbonCommand : RoutedUICommand
    {
        public string LabelTitle { get; set; }

        public string ToolTipTitle { get; set; }

        public event ExecutedRoutedEventHandler Executed;

        /// <summary>
        /// A button or menu item with no CommandTarget is the target of its own command, so the
        /// routed CanExecute and Executed events start at it and are answered here.
        /// </summary>
        internal static void Attach(UIElement source)
        {
            CommandManager.AddCanExecuteHandler(source, OnCanExecute);
            CommandManager.AddExecutedHandler(source, OnExecuted);
        }

        private static void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (e.Command is RibbonCommand)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private static void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            RibbonCommand command = e.Command as RibbonCommand;
            if (command == null)
            {
                return;
            }
            e.Handled = true;
            if (command.Executed != null)
            {
                command.Executed(sender, e);
            }
        }
    }

    public class RibbonButton : Swc.RibbonButton
    {
        public RibbonButton()
        {
            RibbonCommand.Attach(this);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            RibbonCommand command = e.NewValue as RibbonCommand;
            if (e.Property == CommandProperty && command != null)
            {
                Label = command.LabelTitle;
                ToolTipTitle = command.ToolTipTitle;
            }
        }
    }

    public class RibbonApplicationMenuItem : Swc.RibbonApplicationMenuItem
    {
        public RibbonApplicationMenuItem()
        {
            RibbonCommand.Attach(this);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            RibbonCommand command = e.NewValue as RibbonCommand;
            if (e.Property == CommandProperty && command != null)
            {
                Header = command.LabelTitle;
                ToolTipTitle = command.ToolTipTitle;
            }
        }
    }

    /// <summary>
    /// RecentItemList is shown in the menu's auxiliary pane and Footer in its footer pane.
    /// </summary>
    public class RibbonApplicationMenu : Swc.RibbonApplicationMenu
    {
        public object RecentItemList
        {
            get { return AuxiliaryPaneContent; }
            set { AuxiliaryPaneContent = value; }
        }

        public object Footer
        {
            get { return FooterPaneContent; }
            set { FooterPaneContent = value; }
        }
    }

    public class MostRecentFileSelectedEventArgs : EventArgs
    {
        public MostRecentFileSelectedEventArgs(object selectedItem)
        {
            SelectedItem = selectedItem;
        }

        public object SelectedItem { get; private set; }
    }

    public delegate void MostRecentFileSelectedEventHandler(object sender, MostRecentFileSelectedEventArgs e);

    public class RibbonHighlightingList : ListBox
    {
        public event MostRecentFileSelectedEventHandler MostRecentFileSelected;

        /// <summary>
        /// A picked entry is reported, then unselected so that it can be picked again, and the
        /// menu that holds the list closes.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            object item = SelectedItem;
            if (item == null)
            {
                return;
            }
            if (MostRecentFileSelected != null)
            {
                MostRecentFileSelected(this, new MostRecentFileSelectedEventArgs(item));
            }
            SelectedItem = null;
            RaiseEvent(new Swc.RibbonDismissPopupEventArgs { RoutedEvent = Swc.RibbonControlService.DismissPopupEvent });
        }
    }
}
