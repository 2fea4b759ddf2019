// Stand-in for AvalonEdit's TextArea and Caret: the editing surface of a TextEditor. It keeps the
// TextView (a TextBox) and the TextDocument in step both ways, raises the text input events and
// holds the services (the DocumentHighlighter) and the open completion window.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// Derives from Decorator here and holds a DockPanel with the margin and the box; AvalonEdit's
    /// TextArea is a Control.
    /// </summary>
    public class TextArea : Decorator
    {
        private TextDocument document;
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private readonly LineNumberMargin lineNumbers;
        private readonly HighlightLayer highlightLayer;
        private bool updatingView;
        private bool updatingDocument;
        internal bool inTextInput;
        internal CompletionWindow completionWindow;

        public TextArea()
        {
            Options = new TextEditorOptions();
            TextView = new TextView(this);
            Caret = new Caret(this);
            lineNumbers = new LineNumberMargin(this) { Visibility = Visibility.Collapsed };
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(lineNumbers, Dock.Left);
            panel.Children.Add(lineNumbers);
            highlightLayer = new HighlightLayer(this);
            panel.Children.Add(new Grid { Children = { TextView, highlightLayer } });
            Child = panel;
            TextView.TextChanged += OnViewTextChanged;
            // The caret's PositionChanged is raised here for every SelectionChanged of the box;
            // AvalonEdit raises it only when the caret moves and reports selection changes through
            // TextArea.SelectionChanged.
            TextView.SelectionChanged += delegate { Caret.OnPositionChanged(); };
            Document = new TextDocument();
        }

        /// <summary>Raised before typed text goes into the document.</summary>
        public event TextCompositionEventHandler TextEntering;

        /// <summary>
        /// Raised after the user changed the text in the box: typing (with the typed text), and also
        /// deleting, cut, paste and drop (with the inserted text). Changes made through the
        /// document (load, Replace, undo, redo) don't raise it.
        /// </summary>
        public event TextCompositionEventHandler TextModified;

        public TextView TextView { get; private set; }
        public Caret Caret { get; private set; }
        public TextEditorOptions Options { get; private set; }

        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document != null)
                    document.Changed -= OnDocumentChanged;
                document = value;
                // A null document throws NullReferenceException here; AvalonEdit's TextArea
                // accepts a null Document and then shows no text.
                document.Changed += OnDocumentChanged;
                updatingView = true;
                TextView.Text = document.Text;
                updatingView = false;
                lineNumbers.InvalidateMeasure();
            }
        }

        internal bool ShowLineNumbers
        {
            get { return lineNumbers.Visibility == Visibility.Visible; }
            set { lineNumbers.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public object GetService(Type serviceType)
        {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }

        internal void SetService(Type serviceType, object service)
        {
            if (service == null)
                services.Remove(serviceType);
            else
                services[serviceType] = service;
            highlightLayer.InvalidateVisual();
        }

        internal void RaiseTextEntering(TextCompositionEventArgs e)
        {
            if (TextEntering != null)
                TextEntering(this, e);
        }

        internal void RaiseTextModified(TextCompositionEventArgs e)
        {
            if (TextModified != null)
                TextModified(this, e);
        }

        // The user changed the box: the same change goes into the document.
        private void OnViewTextChanged(object sender, TextChangedEventArgs e)
        {
            if (updatingView)
                return;
            string oldText = document.Text, newText = TextView.Text;
            int start = 0, oldEnd = oldText.Length, newEnd = newText.Length;
            TextChange change = e.Changes.Count == 1 ? e.Changes.First() : null;
            if (change != null && oldText.Length - change.RemovedLength + change.AddedLength == newText.Length
                && change.Offset + change.RemovedLength <= oldText.Length
                && string.CompareOrdinal(oldText, 0, newText, 0, change.Offset) == 0
                && string.CompareOrdinal(oldText, change.Offset + change.RemovedLength, newText, change.Offset + change.AddedLength, int.MaxValue) == 0)
            {
                // the box tells where it changed (checked: the text around it is the same)
                start = change.Offset;
                oldEnd = start + change.RemovedLength;
                newEnd = start + change.AddedLength;
            }
            else
            {
                while (start < oldEnd && start < newEnd && oldText[start] == newText[start])
                    start++;
                while (oldEnd > start && newEnd > start && oldText[oldEnd - 1] == newText[newEnd - 1])
                {
                    oldEnd--;
                    newEnd--;
                }
            }
            updatingDocument = true;
            try
            {
                document.Replace(start, oldEnd - start, newText.Substring(start, newEnd - start));
            }
            finally
            {
                updatingDocument = false;
            }
            if (inTextInput == false)
            {
                TextComposition composition = new TextComposition(InputManager.Current, TextView, newText.Substring(start, newEnd - start));
                RaiseTextModified(new TextCompositionEventArgs(Keyboard.PrimaryDevice, composition));
            }
        }

        // The document changed (from code, undo or redo): the box shows the same text.
        private void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            if (updatingDocument == false)
            {
                updatingView = true;
                try
                {
                    if (e.Offset == 0 && e.RemovedText.Length == TextView.Text.Length)
                    {
                        TextView.Text = document.Text;
                    }
                    else
                    {
                        TextView.Select(e.Offset, e.RemovedText.Length);
                        TextView.SelectedText = e.InsertedText;
                        // Any document change made from code, undo or redo drops the selection and
                        // puts the caret after the inserted text, wherever it was; AvalonEdit's
                        // caret keeps its place in the text and only shifts when the change lies
                        // before it.
                        TextView.Select(e.Offset + e.InsertedText.Length, 0);
                    }
                }
                finally
                {
                    updatingView = false;
                }
            }
            lineNumbers.InvalidateMeasure();
            lineNumbers.InvalidateVisual();
        }
    }

    public sealed class Caret
    {
        private readonly TextArea textArea;

        internal Caret(TextArea textArea)
        {
            this.textArea = textArea;
        }

        /// <summary>Raised when the caret or the selection moves.</summary>
        public event EventHandler PositionChanged;

        public int Offset
        {
            get { return textArea.TextView.CaretIndex; }
            set { textArea.TextView.CaretIndex = value; }
        }

        internal void OnPositionChanged()
        {
            if (PositionChanged != null)
                PositionChanged(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The line numbers left of the text, drawn for the document lines in view.
    /// </summary>
    internal class LineNumberMargin : FrameworkElement
    {
        private readonly TextArea textArea;

        public LineNumberMargin(TextArea textArea)
        {
            this.textArea = textArea;
            textArea.TextView.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(delegate { InvalidateVisual(); }));
            textArea.TextView.SizeChanged += delegate { InvalidateVisual(); };
        }

        private FormattedText Format(string text)
        {
            TextView view = textArea.TextView;
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(view.FontFamily, view.FontStyle, view.FontWeight, view.FontStretch),
                view.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            int digits = Math.Max(2, textArea.Document.LineCount.ToString(CultureInfo.InvariantCulture).Length);
            return new Size(Format(new string('9', digits)).Width + 8, 0);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            TextView view = textArea.TextView;
            foreach (DocumentLine line in view.GetVisibleLines())
            {
                FormattedText text = Format(line.LineNumber.ToString(CultureInfo.InvariantCulture));
                drawingContext.DrawText(text, new Point(ActualWidth - text.Width - 4, view.GetRectFromCharacterIndex(line.Offset).Top));
            }
        }
    }
}
