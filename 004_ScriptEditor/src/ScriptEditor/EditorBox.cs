/*
 * Extends the AvalonEdit text editor with styling from the shared settings, tracking of unsaved
 * changes, and a keyword completion popup. Key presses, text changes and undo/redo shortcuts clear
 * the saved flag, and an undo or redo also arms a one-shot scroll that the next caret event
 * carries out. After every text change the popup is rebuilt from the four SyntaxProvider lists.
 * The word before the caret is found by scanning back to a delimiter, and the popup is shown only
 * when some list entry starts with that word. MyCompletionData supplies the sorted, iconed list
 * entries and writes the chosen text back into the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows;
using ICSharpCode.AvalonEdit.CodeCompletion;

namespace ScriptEditor
{
    public class EditorBox : ICSharpCode.AvalonEdit.TextEditor
    {
        /// <summary>
        /// Slots of Parameters.Settings.colors.
        /// </summary>
        public enum ColorSettings
        {
            /// <summary>
            /// Used as an index into Parameters.Settings.colors to pick the text foreground colour
            /// in the constructor.
            /// </summary>
            defaultText = 7
        }

        public bool IsSaved
        {
            get
            {
                return bSaved;
            }
            set
            {
                bSaved = value;
            }
        }

        private bool bFileNew = false;
        /// <summary>
        /// Marking a file as new also marks it unsaved; setting it back to false leaves the saved
        /// flag as it is.
        /// </summary>
        public bool IsFileNew
        {
            get
            {
                return bFileNew;
            }
            set
            {
                bFileNew = value;
                if (bFileNew) bSaved = false;
            }
        }

        private bool bSaved = true;

        private bool bWriting = true;
        /// <summary>
        /// Write-only here; the key and text handlers set it back to true whenever an edit is seen.
        /// </summary>
        public bool IsWriting
        {
            set
            {
                bWriting = value;
            }
        }

        /// <summary>
        /// Converts the caret's character offset to a 1-based document line through
        /// Document.GetLocation; ColumnNumber does the same for the column.
        /// </summary>
        public int LineNumber
        {
            get
            {
                int line = this.CaretOffset;

                return this.Document.GetLocation(line).Line;
            }
        }
        public int ColumnNumber
        {
            get
            {
                int column = this.CaretOffset;

                return this.Document.GetLocation(column).Column;
            }
        }

        private CompletionWindow completionWindow;

        private ImageSource functionImage;
        private ImageSource variableImage;
        private ImageSource typeImage;
        private ImageSource defineImage;

        private IHighlightingDefinition _customHighlighting;
        /// <summary>
        /// Setting this also replaces the editor's active SyntaxHighlighting, overriding the one
        /// chosen in the constructor.
        /// </summary>
        public IHighlightingDefinition CustomHighlighting
        {
            get
            {
                return _customHighlighting;
            }
            set
            {
                _customHighlighting = value;
                SyntaxHighlighting = value;
            }
        }

        /// <summary>
        /// Prepares the highlighting in the shared settings before reading ColorHighlighting from
        /// them, then hooks the handlers and loads the four completion icons. The background colour
        /// has alpha 0, so it is fully transparent.
        /// </summary>
        public EditorBox()
        {
            Parameters.Settings.SetEditorHighlighting();
            SyntaxHighlighting = Parameters.Settings.ColorHighlighting;
            AllowDrop = true;
            FontFamily family = new FontFamily("Courier New");
            FontFamily = family;
            FontSize = 12.0;
            Foreground = new SolidColorBrush(Parameters.Settings.colors[(int)ColorSettings.defaultText]);
            Background = new SolidColorBrush(System.Windows.Media.Color.FromScRgb(0.0f, 255.0f, 255.0f, 255.0f));

            // PreviewKeyDown fires before the key's own command runs, so TextArea_KeyDown sees the
            // undo stack as it was before an undo or redo.
            PreviewKeyDown += new KeyEventHandler(TextArea_KeyDown);
            TextArea.TextModified += new TextCompositionEventHandler(TextArea_TextModified);
            TextArea.TextEntering += new TextCompositionEventHandler(TextArea_TextEntering);
            TextArea.Caret.PositionChanged += new EventHandler(Caret_PositionChanged);

            ImageSourceConverter converter = new ImageSourceConverter();
            functionImage = (ImageSource)converter.ConvertFromString(Parameters.GetResourceUri("/Images/Function.ico"));
            variableImage = (ImageSource)converter.ConvertFromString(Parameters.GetResourceUri("/Images/Variable.ico"));
            defineImage = (ImageSource)converter.ConvertFromString(Parameters.GetResourceUri("/Images/Define.ico"));
            typeImage = (ImageSource)converter.ConvertFromString(Parameters.GetResourceUri("/Images/Keyword.ico"));
        }
        
        // този тригер се активира от няколко типа промени (selection, caret position etc.)
        void Caret_PositionChanged(object sender, EventArgs e)
        {
            // bScroll is set only by an undo or redo in TextArea_KeyDown and is cleared after
            // every caret event, so only the first caret move after that shortcut scrolls the
            // caret's line into view.
            if (bScroll)
                this.ScrollToLine(this.Document.GetLocation(this.CaretOffset).Line);

            bScroll = false;
        }

        bool bScroll;

        void TextArea_KeyDown(object sender, KeyEventArgs e)
        {
            // Backspace, Delete and Enter change the text, so they mark the document unsaved.
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Return)
            {
                bSaved = false;
                if (bWriting == false) bWriting = true;
            }

            if (e.Key == Key.Z || e.Key == Key.Y)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // If either an undo or a redo is possible, the document counts as changed. If
                    // neither is, the stacks are empty and the document is treated as saved. Other
                    // keys pass through without touching either flag.
                    if (this.TextArea.Document.UndoStack.CanUndo || this.TextArea.Document.UndoStack.CanRedo)
                    {
                        bSaved = false;
                        bScroll = true;
                    }
                    else
                    {
                        bSaved = true;
                    }
                    if (bWriting == false) bWriting = true;
                }
            }
        }

        /// <summary>
        /// Returns true when any keyword, function, variable or define starts with word, ignoring
        /// case under the current culture; for example "PR" matches an entry such as "print". An
        /// empty word would match any entry, but the only caller passes a non-empty one.
        /// </summary>
        private bool CheckKeyword(string word)
        {
            List<string> wordList = new List<string>();
            wordList.AddRange(SyntaxProvider.GetKeyWords);
            List<string> funcList = new List<string>();
            funcList.AddRange(SyntaxProvider.Functions);
            List<string> varList = new List<string>();
            varList.AddRange(SyntaxProvider.Variables);
            List<string> defList = new List<string>();
            defList.AddRange(SyntaxProvider.Defines);

            for (int i = 0; i < wordList.Count; i++)
            {
                if (wordList[i].StartsWith(word, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            for (int i = 0; i < funcList.Count; i++)
            {
                if (funcList[i].StartsWith(word, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            for (int i = 0; i < varList.Count; i++)
            {
                if (varList[i].StartsWith(word, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }
            for (int i = 0; i < defList.Count; i++)
            {
                if (defList[i].StartsWith(word, StringComparison.CurrentCultureIgnoreCase))
                    return true;
            }

            return false;
        }

        // функцията се вика точно след въвеждане на един символ
        // тя има логиката за комплишана (да рисува прозорчето и да го върти след всеки символ)
        void TextArea_TextModified(object sender, TextCompositionEventArgs e)
        {
            // Any text change marks the document unsaved, even when completion is disabled.
            bSaved = false;
            if (bWriting == false) bWriting = true;

            // only continue if auto-completion is enabled
            if (Parameters.Settings.ShowAutoComplete == false) return;

            // A popup left open from the previous keystroke is closed, and a fresh window with the
            // full list is built on every change.
            if (completionWindow != null && completionWindow.IsVisible)
            {
                completionWindow.Close();
            }
            completionWindow = new CompletionWindow(TextArea);
            IList<ICompletionData> data = completionWindow.CompletionList.CompletionData;

            List<MyCompletionData> cl = new List<MyCompletionData>();
            foreach (string keyWord in SyntaxProvider.GetKeyWords)
            {
                cl.Add(new MyCompletionData(keyWord, typeImage));
            }
            foreach (string keyWord in SyntaxProvider.Functions)
            {
                cl.Add(new MyCompletionData(keyWord, functionImage));
            }
            foreach (string keyWord in SyntaxProvider.Variables)
            {
                cl.Add(new MyCompletionData(keyWord, variableImage));
            }
            foreach (string keyWord in SyntaxProvider.Defines)
            {
                cl.Add(new MyCompletionData(keyWord, defineImage));
            }

            // Sorts by MyCompletionData.CompareTo, so entries from all four lists are merged
            // alphabetically rather than grouped by kind.
            cl.Sort();

            foreach (MyCompletionData c in cl)
            {
                data.Add(c);
            }

            // отправната точка
            int i = CaretOffset - 1;
            // Walks back from the character before the caret until a delimiter is found, then
            // steps one past it, so i marks the start of the current word. Example: in "a=print"
            // with the caret at 7, i goes 6, 5, … 1, finds '=' and becomes 2, giving len 5 and
            // word "print". The loop stops at 0 without testing that character, so a word at the
            // document's start begins at 0.
            while (i > 0)
            {
                char c = Document.GetText(i, 1)[0];
                if (" {}()[]\t\n\r/\\;:,=".Contains(c))
                {
                    i++;
                    break;
                }

                i--;
            }
            // With the caret at offset 0, i starts at -1 and is clamped here, leaving len 0 and no
            // word.
            if (i < 0) i = 0;
            // добавяща отправната точка има смисъл само, ако отправната точка сочи към сиволна дума

            string word = "";

            int len = CaretOffset - i;
            if (len > 0) word = Document.GetText(i, len);

            // ако е синоним, да се покаже
            if (len > 0 && CheckKeyword(word))
            {
                // StartOffset is set to the word's start so the chosen entry replaces the typed
                // prefix, and the list preselects the first entry beginning with it.
                completionWindow.StartOffset = i;
                completionWindow.CompletionList.SelectItemWithStart(word);

                completionWindow.Show();
            }
            else
            {
                // в противен случай да се скрие
                if (completionWindow != null && completionWindow.IsVisible)
                {
                    // Reached when the caret follows a delimiter or no list entry starts with the
                    // word, so the popup is hidden.
                    completionWindow.Close();
                }    
            }
        }

        // хваща кога чрез символ се потвърждава стойност от дапълнено поле
        void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            // When a newline is typed while the popup is open, the list is asked to insert its
            // selected entry for that input.
            if (e.Text.Length > 0 && completionWindow != null && completionWindow.IsVisible && e.Text[0] == '\n')
            {
                completionWindow.CompletionList.RequestInsertion(e);
            }
        }
    }

    // класа за визолизация в autocomplete списъка
    public class MyCompletionData : ICompletionData, IComparable
    {
        /// <summary>
        /// Leaves Image null, so the entry shows only its text in the list.
        /// </summary>
        public MyCompletionData(string text)
        {
            this.Text = text;
        }

        public MyCompletionData(string text, ImageSource img)
        {
            this.Text = text;
            this.Image = img;
        }

        public System.Windows.Media.ImageSource Image { get; private set; }

        public string Text { get; private set; }

        // Use this property if you want to show a fancy UIElement in the list.
        public object Content
        {
            get { return this.Text; }
        }

        public object Description
        {
            get { return null; }
        }

        public void Complete(ICSharpCode.AvalonEdit.Editing.TextArea textArea, ICSharpCode.AvalonEdit.Document.ISegment completionSegment,
            EventArgs insertionRequestEventArgs)
        {
            // за случаите, когато при писане на имена на променливи и функциите не се разбира прозорчето
            string currentString = textArea.Document.GetText(completionSegment);
            // Replaces the typed segment only when it differs from the entry, so accepting an
            // exactly typed word makes no document change.
            if (currentString != this.Text)
            {
                textArea.Document.Replace(completionSegment, this.Text);
            }
        }

        /// <summary>
        /// Orders entries by Text with the culture-aware String.CompareTo, which cl.Sort in the
        /// editor relies on; comparing with any other type throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is MyCompletionData == false)
                throw new Exception("incorrect type!");

            return Text.CompareTo((obj as MyCompletionData).Text);
        }
    }
}
