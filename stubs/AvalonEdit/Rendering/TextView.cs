// Stand-in for AvalonEdit's text view: the box that shows and takes the text. A WPF TextBox, with
// the document kept in step by the TextArea; on-screen colouring stays plain.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class TextView : TextBox
    {
        private readonly TextArea textArea;

        internal TextView(TextArea textArea)
        {
            this.textArea = textArea;
            AcceptsReturn = true;
            AcceptsTab = true;
            // undo and redo belong to the document's UndoStack
            IsUndoEnabled = false;
            // a selection made from another window (find) stays visible
            IsInactiveSelectionHighlightEnabled = true;
            TextWrapping = TextWrapping.NoWrap;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            BorderThickness = new Thickness(0);
            Background = Brushes.Transparent;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled)
                return;
            if (textArea.completionWindow != null)
            {
                textArea.completionWindow.HandleKey(e);
                if (e.Handled)
                    return;
            }
            ModifierKeys modifiers = Keyboard.Modifiers;
            if (modifiers == ModifierKeys.Control && (e.Key == Key.Z || e.Key == Key.Y))
            {
                if (IsReadOnly == false)
                {
                    if (e.Key == Key.Z)
                        textArea.Document.UndoStack.Undo();
                    else
                        textArea.Document.UndoStack.Redo();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Tab && modifiers == ModifierKeys.None && IsReadOnly == false && textArea.Options.ConvertTabsToSpaces)
            {
                int size = Math.Max(1, textArea.Options.IndentationSize);
                int column = textArea.Document.GetLocation(SelectionStart).Column;
                string spaces = new string(' ', size - (column - 1) % size);
                int start = SelectionStart;
                SelectedText = spaces;
                Select(start + spaces.Length, 0);
                e.Handled = true;
            }
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            if (e.Handled == false)
                textArea.RaiseTextEntering(e);
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            string before = textArea.Document.Text;
            textArea.inTextInput = true;
            try
            {
                base.OnTextInput(e);
            }
            finally
            {
                textArea.inTextInput = false;
            }
            if (ReferenceEquals(before, textArea.Document.Text) == false)
                textArea.RaiseTextModified(e);
        }

        // Files dragged onto the text go on to the window's own drop handling.
        private static bool IsFileDrop(DragEventArgs e)
        {
            return e.Data.GetDataPresent(DataFormats.FileDrop);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            if (IsFileDrop(e) == false)
                base.OnDragEnter(e);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            if (IsFileDrop(e) == false)
                base.OnDragOver(e);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            if (IsFileDrop(e) == false)
                base.OnDrop(e);
        }
    }
}
