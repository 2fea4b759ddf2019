// Stand-in for AvalonEdit's CompletionWindow: a popup with a CompletionList under the word being
// typed. A text area has one completion window at a time: making a new one closes the previous.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    /// <summary>
    /// Unlike AvalonEdit, whose completion window derives from the WPF Window class, this stub is a
    /// plain class that shows its list in a Popup placed over the text view.
    /// </summary>
    public class CompletionWindow
    {
        private readonly TextArea textArea;
        private readonly Popup popup;

        public CompletionWindow(TextArea textArea)
        {
            this.textArea = textArea;
            if (textArea.completionWindow != null)
                textArea.completionWindow.Close();
            textArea.completionWindow = this;
            StartOffset = textArea.Caret.Offset;
            CompletionList = new CompletionList();
            CompletionList.InsertionRequested += OnInsertionRequested;
            popup = new Popup
            {
                Child = new Border { Child = CompletionList, Background = SystemColors.WindowBrush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) },
                PlacementTarget = textArea.TextView,
                Placement = PlacementMode.Relative,
                StaysOpen = true
            };
        }

        public CompletionList CompletionList { get; private set; }

        /// <summary>Start of the text that the chosen entry replaces; it ends at the caret.</summary>
        public int StartOffset { get; set; }

        /// <summary>
        /// AvalonEdit's EndOffset can be set and follows edits, but in this stub it is read-only
        /// and worked out from the caret, never below StartOffset: with StartOffset 10 and the
        /// caret at 7 it gives 10, an empty segment.
        /// </summary>
        public int EndOffset
        {
            get { return Math.Max(StartOffset, textArea.Caret.Offset); }
        }

        public bool IsVisible
        {
            get { return popup.IsOpen; }
        }

        public void Show()
        {
            if (textArea.completionWindow != this)
                return;
            Rect rect = textArea.TextView.GetRectFromCharacterIndex(StartOffset);
            if (rect.IsEmpty == false)
            {
                popup.HorizontalOffset = rect.Left;
                popup.VerticalOffset = rect.Bottom;
            }
            if (popup.IsOpen == false)
            {
                textArea.TextView.LostKeyboardFocus += OnTextLostFocus;
                textArea.Caret.PositionChanged += OnCaretMoved;
            }
            popup.IsOpen = true;
            if (CompletionList.SelectedItem != null)
                CompletionList.ScrollIntoView(CompletionList.SelectedItem);
        }

        public void Close()
        {
            if (popup.IsOpen)
            {
                textArea.TextView.LostKeyboardFocus -= OnTextLostFocus;
                textArea.Caret.PositionChanged -= OnCaretMoved;
                popup.IsOpen = false;
            }
            if (textArea.completionWindow == this)
                textArea.completionWindow = null;
        }

        /// <summary>Keys while the list is open: move in it, Enter or Tab insert, Escape closes.</summary>
        internal void HandleKey(KeyEventArgs e)
        {
            if (popup.IsOpen == false)
                return;
            if (e.Key == Key.Escape)
            {
                Close();
                e.Handled = true;
            }
            else if (e.Key == Key.Enter || e.Key == Key.Tab)
            {
                if (CompletionList.SelectedItem != null)
                {
                    CompletionList.RequestInsertion(e);
                    e.Handled = true;
                }
                else
                {
                    Close();
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.None && CompletionList.MoveSelection(e.Key))
            {
                e.Handled = true;
            }
        }

        private void OnInsertionRequested(object sender, EventArgs e)
        {
            ICompletionData data = CompletionList.SelectedCompletionData;
            TextSegment segment = new TextSegment { StartOffset = StartOffset, EndOffset = EndOffset };
            Close();
            data.Complete(textArea, segment, e);
            textArea.TextView.Focus();
        }

        private void OnCaretMoved(object sender, EventArgs e)
        {
            if (textArea.Caret.Offset < StartOffset)
                Close();
        }

        private void OnTextLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Close();
        }
    }
}
