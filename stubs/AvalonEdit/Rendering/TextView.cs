// Stand-in for AvalonEdit's text view: the box that shows and takes the text. A WPF TextBox, with
// the document kept in step by the TextArea; its own text is transparent, and the HighlightLayer
// laid over it draws the text in colour.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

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
            Foreground = Brushes.Transparent;
        }

        /// <summary>The document lines in view, from the first one the box shows.</summary>
        internal IEnumerable<DocumentLine> GetVisibleLines()
        {
            int first = GetFirstVisibleLineIndex();
            if (first < 0)
                yield break;
            TextDocument document = textArea.Document;
            int lineNumber = document.GetLineByOffset(GetCharacterIndexFromLineIndex(first)).LineNumber;
            for (; lineNumber <= document.LineCount; lineNumber++)
            {
                DocumentLine line = document.GetLineByNumber(lineNumber);
                Rect rect = GetRectFromCharacterIndex(line.Offset);
                if (rect.IsEmpty || rect.Top > ActualHeight)
                    yield break;
                yield return line;
            }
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

    /// <summary>
    /// Laid over the text view; takes no mouse input. For the lines in view it draws the text in
    /// the colours of the DocumentHighlighter, the rest in the caret's colour (the editor's
    /// foreground), and a faint mark for each space, tab and line end that the options ask for.
    /// </summary>
    internal class HighlightLayer : FrameworkElement
    {
        private readonly TextArea textArea;

        public HighlightLayer(TextArea textArea)
        {
            this.textArea = textArea;
            IsHitTestVisible = false;
            textArea.TextView.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(delegate { InvalidateVisual(); }));
            textArea.TextView.TextChanged += delegate { InvalidateVisual(); };
        }

        private FormattedText Format(string text, Brush brush, FontWeight weight)
        {
            TextView view = textArea.TextView;
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(view.FontFamily, view.FontStyle, weight, view.FontStretch),
                view.FontSize, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        // Each word goes where the box puts its first character, so tabs and wrapped lines fall in
        // place; white space shows nothing.
        private void DrawWords(DrawingContext drawingContext, int offset, int length, HighlightingColor color)
        {
            TextView view = textArea.TextView;
            Brush brush = color != null && color.Foreground.HasValue ? new SolidColorBrush(color.Foreground.Value) : view.CaretBrush;
            FontWeight weight = color != null && color.FontWeight.HasValue ? color.FontWeight.Value : view.FontWeight;
            foreach (Match word in Regex.Matches(textArea.Document.GetText(offset, length), @"\S+"))
                drawingContext.DrawText(Format(word.Value, brush, weight), view.GetRectFromCharacterIndex(offset + word.Index).TopLeft);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            TextView view = textArea.TextView;
            TextDocument document = textArea.Document;
            TextEditorOptions options = textArea.Options;
            DocumentHighlighter highlighter = textArea.GetService(typeof(DocumentHighlighter)) as DocumentHighlighter;
            Brush faint = view.CaretBrush.Clone();
            faint.Opacity = 0.4;
            // nothing is drawn over the scroll bars
            drawingContext.PushClip(new RectangleGeometry(new Rect(0, 0, view.ViewportWidth, view.ViewportHeight)));
            foreach (DocumentLine line in view.GetVisibleLines())
            {
                int offset = line.Offset;
                if (highlighter != null)
                {
                    foreach (HighlightedSection section in highlighter.HighlightLine(line).Sections)
                    {
                        DrawWords(drawingContext, offset, section.Offset - offset, null);
                        DrawWords(drawingContext, section.Offset, section.Length, section.Color);
                        offset = section.Offset + section.Length;
                    }
                }
                DrawWords(drawingContext, offset, line.EndOffset - offset, null);
                // marks: a space, a tab, and the line end (the last line has none)
                bool[] show = { options.ShowSpaces, options.ShowTabs, options.ShowEndOfLine && line.LineNumber < document.LineCount };
                string text = document.GetText(line);
                for (int i = 0; i <= text.Length; i++)
                {
                    int kind = i == text.Length ? 2 : " \t".IndexOf(text[i]);
                    if (kind >= 0 && show[kind])
                        drawingContext.DrawText(Format("\u00B7\u00BB\u00B6".Substring(kind, 1), faint, view.FontWeight), view.GetRectFromCharacterIndex(line.Offset + i).TopLeft);
                }
            }
            drawingContext.Pop();
        }
    }
}
