// Stand-in for AvalonEdit's TextDocument: the text of the editor, its lines, offset/location
// conversion, Replace and the change events that the editor and the undo stack follow.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The text of one editor. Every change goes through Replace, which records it on the undo
    /// stack and raises Changed.
    /// </summary>
    public class TextDocument
    {
        private string text = "";
        private List<DocumentLine> lines;

        public TextDocument()
        {
            UndoStack = new UndoStack(this);
        }

        public event EventHandler<DocumentChangeEventArgs> Changed;

        public UndoStack UndoStack { get; private set; }

        public string Text
        {
            get { return text; }
            set { Replace(0, text.Length, value); }
        }

        public string GetText(int offset, int length)
        {
            return text.Substring(offset, length);
        }

        public string GetText(ISegment segment)
        {
            return GetText(segment.Offset, segment.Length);
        }

        public void Replace(ISegment segment, string newText)
        {
            Replace(segment.Offset, segment.Length, newText);
        }

        public void Replace(int offset, int length, string newText)
        {
            // A null newText counts as empty text in this stub, where AvalonEdit throws
            // ArgumentNullException.
            newText = newText ?? "";
            string removed = text.Substring(offset, length);
            if (removed.Length == 0 && newText.Length == 0)
                return;
            text = text.Substring(0, offset) + newText + text.Substring(offset + length);
            // Every change drops the whole line list, so DocumentLine objects fetched before it
            // keep their old offsets; AvalonEdit keeps its DocumentLine objects and updates them
            // as the text changes.
            lines = null;
            DocumentChangeEventArgs change = new DocumentChangeEventArgs(offset, removed, newText);
            UndoStack.Push(change);
            if (Changed != null)
                Changed(this, change);
        }

        /// <summary>
        /// The lines, split at "\r\n", "\n" or "\r"; rebuilt after a change when first asked for.
        /// </summary>
        public IList<DocumentLine> Lines
        {
            get
            {
                if (lines == null)
                {
                    lines = new List<DocumentLine>();
                    int start = 0;
                    for (int i = 0; i < text.Length; i++)
                    {
                        if (text[i] == '\r' || text[i] == '\n')
                        {
                            int delimiter = (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                            lines.Add(new DocumentLine(lines.Count + 1, start, i - start));
                            i += delimiter - 1;
                            start = i + 1;
                        }
                    }
                    lines.Add(new DocumentLine(lines.Count + 1, start, text.Length - start));
                }
                return lines.AsReadOnly();
            }
        }

        public int LineCount
        {
            get { return Lines.Count; }
        }

        public DocumentLine GetLineByNumber(int number)
        {
            return Lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            IList<DocumentLine> all = Lines;
            // An offset below 0 gives the first line here, and one beyond the text's length gives
            // the last line; AvalonEdit throws ArgumentOutOfRangeException for both.
            int low = 0, high = all.Count - 1;
            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                if (all[mid].Offset <= offset)
                    low = mid;
                else
                    high = mid - 1;
            }
            return all[low];
        }

        public TextLocation GetLocation(int offset)
        {
            DocumentLine line = GetLineByOffset(offset);
            return new TextLocation(line.LineNumber, offset - line.Offset + 1);
        }
    }

    /// <summary>
    /// One change: at Offset, RemovedText was replaced by InsertedText.
    /// </summary>
    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, string removedText, string insertedText)
        {
            Offset = offset;
            RemovedText = removedText;
            InsertedText = insertedText;
        }

        public int Offset { get; private set; }
        public string RemovedText { get; private set; }
        public string InsertedText { get; private set; }
    }
}
