// Stand-in for AvalonEdit's CompletionList: the list of entries in a completion window, a ListBox
// that shows each entry's image and content.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public class CompletionList : ListBox
    {
        private readonly ObservableCollection<ICompletionData> completionData = new ObservableCollection<ICompletionData>();

        public CompletionList()
        {
            ItemsSource = completionData;
            // the keyboard stays in the text; the list follows the keys that the window passes on
            Focusable = false;
            Style itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(FocusableProperty, false));
            ItemContainerStyle = itemStyle;
            MinWidth = 150;
            MaxHeight = 200;
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding("Image"));
            image.SetValue(WidthProperty, 16.0);
            image.SetValue(HeightProperty, 16.0);
            image.SetValue(MarginProperty, new Thickness(0, 0, 4, 0));
            panel.AppendChild(image);
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new Binding("Content"));
            panel.AppendChild(content);
            ItemTemplate = new DataTemplate { VisualTree = panel };
        }

        /// <summary>Raised by RequestInsertion when an entry is selected; the window completes it.</summary>
        public event EventHandler InsertionRequested;

        public IList<ICompletionData> CompletionData
        {
            get { return completionData; }
        }

        public ICompletionData SelectedCompletionData
        {
            get { return SelectedItem as ICompletionData; }
        }

        /// <summary>
        /// Selects the first entry that begins with start, in the same case if there is one, else
        /// ignoring case; nothing is selected when no entry begins with it.
        /// </summary>
        public void SelectItemWithStart(string start)
        {
            ICompletionData found = null;
            foreach (ICompletionData data in completionData)
            {
                if (data.Text.StartsWith(start, StringComparison.CurrentCulture))
                {
                    found = data;
                    break;
                }
                if (found == null && data.Text.StartsWith(start, StringComparison.CurrentCultureIgnoreCase))
                    found = data;
            }
            SelectedItem = found;
            if (found != null)
                ScrollIntoView(found);
        }

        public void RequestInsertion(EventArgs e)
        {
            if (SelectedItem != null && InsertionRequested != null)
                InsertionRequested(this, e);
        }

        /// <summary>Moves the selection for Up, Down, Page Up and Page Down; true when it did.</summary>
        internal bool MoveSelection(Key key)
        {
            int count = completionData.Count;
            if (count == 0)
                return false;
            int index = SelectedIndex;
            switch (key)
            {
                case Key.Up: index--; break;
                case Key.Down: index++; break;
                case Key.PageUp: index -= 8; break;
                case Key.PageDown: index += 8; break;
                default: return false;
            }
            SelectedIndex = Math.Max(0, Math.Min(count - 1, index));
            ScrollIntoView(SelectedItem);
            return true;
        }

        // An item that takes no focus doesn't select itself on a click: the list selects the one
        // under the mouse, before a double-click inserts it.
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            ListBoxItem item = ContainerFromElement((DependencyObject)e.OriginalSource) as ListBoxItem;
            if (item != null)
                SelectedItem = ItemContainerGenerator.ItemFromContainer(item);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            RequestInsertion(e);
        }
    }
}
