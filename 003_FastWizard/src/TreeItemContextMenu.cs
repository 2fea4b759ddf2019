/*
 * A WPF context menu for tree view items with Expand, Collapse, Copy and Paste entries, each of
 * whose clicks is turned into a bubbling routed event raised from the menu itself. A handler
 * attached to the menu, or to an element the event bubbles to, then decides what the action does.
 * Callers build one menu per TreeViewItem, which is kept in itemClicked, and then show, hide or
 * disable entries through the boolean properties. The four MenuItem fields are created by field
 * initialisers, so they already exist when the constructor and these properties run.
 */
using System.Windows;
using System.Windows.Controls;

namespace FastWizard
{
    public class TreeItemContextMenu : ContextMenu
    {
        /// <summary>
        /// The registered name "Expand" differs from the CLR wrapper ExpandTree; handlers can
        /// attach through the wrapper or through AddHandler with this field.
        /// </summary>
        public static RoutedEvent ExpandEvent = EventManager.RegisterRoutedEvent(
           "Expand", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeItemContextMenu));
        public event RoutedEventHandler ExpandTree
        {
            add { AddHandler(ExpandEvent, value); }
            remove { RemoveHandler(ExpandEvent, value); }
        }

        public static RoutedEvent CollapseEvent = EventManager.RegisterRoutedEvent(
            "Collapse", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeItemContextMenu));
        public event RoutedEventHandler CollapseTree
        {
            add { AddHandler(CollapseEvent, value); }
            remove { RemoveHandler(CollapseEvent, value); }
        }

        public static RoutedEvent CopyEvent = EventManager.RegisterRoutedEvent(
            "Copy", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeItemContextMenu));
        public event RoutedEventHandler CopyHidCommand
        {
            add { AddHandler(CopyEvent, value); }
            remove { RemoveHandler(CopyEvent, value); }
        }

        public static RoutedEvent PasteEvent = EventManager.RegisterRoutedEvent(
           "Paste", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TreeItemContextMenu));
        public event RoutedEventHandler PasteHidCommand
        {
            add { AddHandler(PasteEvent, value); }
            remove { RemoveHandler(PasteEvent, value); }
        }

        /// <summary>
        /// Setting this always leaves exactly one of Expand and Collapse visible, the one opposite
        /// the other. The getter reads only Expand, so it reports false when both are hidden.
        /// </summary>
        public bool IsExpand
        {
            set
            {
                _expandItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                _collapseItem.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
            get
            {
                return _expandItem.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// True makes both entries visible and false hides both, so to show just one, set this
        /// before IsExpand; setting it afterwards undoes IsExpand.
        /// </summary>
        public bool HasExpandCollapse
        {
            set
            {
                _collapseItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                _expandItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
            get
            {
                return _collapseItem.Visibility == Visibility.Visible ||
                       _expandItem.Visibility == Visibility.Visible;
            }
        }

        public bool HasPaste
        {
            set
            {
                _pasteItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
            get
            {
                return _pasteItem.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// This is independent of HasPaste, so a Paste entry can be visible but greyed out, or
        /// enabled but hidden.
        /// </summary>
        public bool IsPasteEnabled
        {
            set
            {
                _pasteItem.IsEnabled = value;
            }
            get
            {
                return _pasteItem.IsEnabled;
            }
        }

        public bool HasCopy
        {
            set
            {
                _copyItem.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
            get
            {
                return _copyItem.Visibility == Visibility.Visible;
            }
        }

        private MenuItem _expandItem = new MenuItem();
        private MenuItem _collapseItem = new MenuItem();
        private MenuItem _copyItem = new MenuItem();
        private MenuItem _pasteItem = new MenuItem();
        /// <summary>
        /// The menu never reads this itself; it keeps the item passed to the constructor for event
        /// handlers to look up.
        /// </summary>
        public TreeViewItem itemClicked;

        public TreeItemContextMenu(TreeViewItem itm)
        {
            _expandItem.Header = "Expand";
            _collapseItem.Header = "Collapse";
            _copyItem.Header = "Copy";
            _pasteItem.Header = "Paste";
            _expandItem.Click += _expandItem_Click;
            _collapseItem.Click += _collapseItem_Click;
            _copyItem.Click += _copyItem_Click;
            _pasteItem.Click += _pasteItem_Click;
            itemClicked = itm;
            // The order of these adds is the order in which the entries appear in the menu.
            Items.Add(_expandItem);
            Items.Add(_collapseItem);
            Items.Add(_copyItem);
            Items.Add(_pasteItem);
            // Application.Current must be set, and the resource under this key must be a Style, or
            // the cast throws.
            Style = (System.Windows.Style)System.Windows.Application.Current.Resources["ContextMenuStyleFAST"];
        }

        /// <summary>
        /// Each click handler raises a new event on the menu, so its Source is the menu rather than
        /// the MenuItem, and the original Click args are left untouched.
        /// </summary>
        void _pasteItem_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PasteEvent);
            this.RaiseEvent(newEventArgs);
        }

        void _copyItem_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CopyEvent);
            this.RaiseEvent(newEventArgs);
        }

        void _collapseItem_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CollapseEvent);
            this.RaiseEvent(newEventArgs);
        }

        void _expandItem_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ExpandEvent);
            this.RaiseEvent(newEventArgs);
        }
    }
}
