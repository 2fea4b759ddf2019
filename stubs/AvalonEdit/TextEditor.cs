// Stand-in for AvalonEdit's TextEditor: a control that hosts one TextArea and gives the document,
// caret, selection, clipboard, undo, load and save, and the syntax highlighting to its users.
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        private readonly TextArea textArea;
        private IHighlightingDefinition syntaxHighlighting;

        public TextEditor()
        {
            textArea = new TextArea();
            AddVisualChild(textArea);
            // the box takes the editor's font, and its caret the editor's colour, which the
            // highlight layer also draws the plain text in
            TextView view = textArea.TextView;
            view.SetBinding(TextBoxBase.CaretBrushProperty, new Binding("Foreground") { Source = this });
            view.SetBinding(FontFamilyProperty, new Binding("FontFamily") { Source = this });
            view.SetBinding(FontSizeProperty, new Binding("FontSize") { Source = this });
        }

        public TextArea TextArea
        {
            get { return textArea; }
        }

        public TextDocument Document
        {
            get { return textArea.Document; }
            set
            {
                textArea.Document = value;
                UpdateHighlighter();
            }
        }

        public TextEditorOptions Options
        {
            get { return textArea.Options; }
        }

        public string Text
        {
            get { return Document.Text; }
        }

        public int CaretOffset
        {
            get { return textArea.Caret.Offset; }
            set { textArea.Caret.Offset = value; }
        }

        public int SelectionStart
        {
            get { return textArea.TextView.SelectionStart; }
        }

        public int SelectionLength
        {
            get { return textArea.TextView.SelectionLength; }
        }

        /// <summary>The selected text; setting it replaces the selection.</summary>
        public string SelectedText
        {
            get { return textArea.TextView.SelectedText; }
            set { textArea.TextView.SelectedText = value; }
        }

        public void Select(int start, int length)
        {
            textArea.TextView.Select(start, length);
        }

        public bool IsReadOnly
        {
            get { return textArea.TextView.IsReadOnly; }
            set { textArea.TextView.IsReadOnly = value; }
        }

        public bool ShowLineNumbers
        {
            get { return textArea.ShowLineNumbers; }
            set { textArea.ShowLineNumbers = value; }
        }

        public bool WordWrap
        {
            get { return textArea.TextView.TextWrapping == TextWrapping.Wrap; }
            set
            {
                textArea.TextView.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap;
                textArea.TextView.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            }
        }

        /// <summary>
        /// The encoding Save writes; Load reads with it (UTF-8 when null), unless the file starts
        /// with a byte order mark, and sets it to the encoding it read.
        /// </summary>
        public Encoding Encoding { get; set; }

        /// <summary>
        /// The definition that the DocumentHighlighter of the text area (GetService) applies; null
        /// removes the highlighter.
        /// </summary>
        public IHighlightingDefinition SyntaxHighlighting
        {
            get { return syntaxHighlighting; }
            set
            {
                syntaxHighlighting = value;
                UpdateHighlighter();
            }
        }

        private void UpdateHighlighter()
        {
            textArea.SetService(typeof(DocumentHighlighter),
                syntaxHighlighting == null ? null : new DocumentHighlighter(Document, syntaxHighlighting));
        }

        public bool CanUndo
        {
            get { return Document.UndoStack.CanUndo; }
        }

        public bool CanRedo
        {
            get { return Document.UndoStack.CanRedo; }
        }

        public void Copy()
        {
            textArea.TextView.Copy();
        }

        public void Cut()
        {
            textArea.TextView.Cut();
        }

        public void Paste()
        {
            textArea.TextView.Paste();
        }

        /// <summary>Scrolls the document line (counted from 1) into view.</summary>
        public void ScrollToLine(int line)
        {
            line = Math.Max(1, Math.Min(line, Document.LineCount));
            int index = textArea.TextView.GetLineIndexFromCharacterIndex(Document.GetLineByNumber(line).Offset);
            if (index >= 0)
                textArea.TextView.ScrollToLine(index);
        }

        /// <summary>Replaces the text with the stream's; the undo history starts anew.</summary>
        public void Load(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding ?? Encoding.UTF8, true, 4096, true))
            {
                string text = reader.ReadToEnd();
                Encoding = reader.CurrentEncoding;
                Document.Text = text;
            }
            Document.UndoStack.ClearAll();
            CaretOffset = 0;
        }

        public void Load(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Load(stream);
            }
        }

        /// <summary>Writes the text in Encoding (UTF-8 without a byte order mark when null); the stream stays open.</summary>
        public void Save(Stream stream)
        {
            using (StreamWriter writer = new StreamWriter(stream, Encoding ?? new UTF8Encoding(false), 4096, true))
            {
                writer.Write(Document.Text);
            }
        }

        // The text area is the only child: it fills the control, over the Background.
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");
            return textArea;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            textArea.Measure(constraint);
            return textArea.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            textArea.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Background != null)
                drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == BackgroundProperty)
                InvalidateVisual();
        }

        // Focus given to the editor goes on to the box.
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
            {
                textArea.TextView.Focus();
                e.Handled = true;
            }
        }
    }
}
