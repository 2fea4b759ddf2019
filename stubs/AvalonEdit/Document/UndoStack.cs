// Stand-in for AvalonEdit's UndoStack: the document's undo and redo history.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// Records every change of its document. Characters typed one after another, and characters
    /// deleted one after another, join into one step; a line break ends a step.
    /// </summary>
    public sealed class UndoStack
    {
        private readonly TextDocument document;
        private readonly List<DocumentChangeEventArgs> undoList = new List<DocumentChangeEventArgs>();
        private readonly List<DocumentChangeEventArgs> redoList = new List<DocumentChangeEventArgs>();
        private bool applying;
        private bool canJoin;

        internal UndoStack(TextDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// CanUndo and CanRedo send no change notification in this stub; AvalonEdit's UndoStack
        /// implements INotifyPropertyChanged and raises PropertyChanged when they change.
        /// </summary>
        public bool CanUndo
        {
            get { return undoList.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoList.Count > 0; }
        }

        public bool Undo()
        {
            if (undoList.Count == 0)
                return false;
            DocumentChangeEventArgs change = undoList[undoList.Count - 1];
            undoList.RemoveAt(undoList.Count - 1);
            Apply(change.Offset, change.InsertedText.Length, change.RemovedText);
            redoList.Add(change);
            return true;
        }

        public bool Redo()
        {
            if (redoList.Count == 0)
                return false;
            DocumentChangeEventArgs change = redoList[redoList.Count - 1];
            redoList.RemoveAt(redoList.Count - 1);
            Apply(change.Offset, change.RemovedText.Length, change.InsertedText);
            undoList.Add(change);
            return true;
        }

        public void ClearAll()
        {
            undoList.Clear();
            redoList.Clear();
            canJoin = false;
        }

        private void Apply(int offset, int length, string text)
        {
            applying = true;
            try
            {
                document.Replace(offset, length, text);
            }
            finally
            {
                applying = false;
                canJoin = false;
            }
        }

        internal void Push(DocumentChangeEventArgs change)
        {
            if (applying)
                return;
            redoList.Clear();
            if (canJoin && undoList.Count > 0)
            {
                DocumentChangeEventArgs last = undoList[undoList.Count - 1];
                string inserted = change.InsertedText, removed = change.RemovedText;
                // typing: one character right after the previous typed text
                if (removed.Length == 0 && inserted.Length == 1 && last.RemovedText.Length == 0
                    && inserted != "\r" && inserted != "\n" && change.Offset == last.Offset + last.InsertedText.Length)
                {
                    undoList[undoList.Count - 1] = new DocumentChangeEventArgs(last.Offset, "", last.InsertedText + inserted);
                    return;
                }
                // Backspace or Delete: one character next to the previous deleted text
                if (inserted.Length == 0 && removed.Length == 1 && last.InsertedText.Length == 0
                    && removed != "\r" && removed != "\n")
                {
                    if (change.Offset + 1 == last.Offset)
                    {
                        undoList[undoList.Count - 1] = new DocumentChangeEventArgs(change.Offset, removed + last.RemovedText, "");
                        return;
                    }
                    if (change.Offset == last.Offset)
                    {
                        undoList[undoList.Count - 1] = new DocumentChangeEventArgs(last.Offset, last.RemovedText + removed, "");
                        return;
                    }
                }
            }
            undoList.Add(change);
            canJoin = true;
        }
    }
}
