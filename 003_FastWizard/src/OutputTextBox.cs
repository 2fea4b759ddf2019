/*
 * Acts as an output console: messages are buffered in a pending string and a timer flushes them
 * into the TextBox about three times a second. MessageCallback labels error messages and queues
 * them through AppendOutputText. OnTextChanged undoes any change it did not make itself by
 * rewriting the stored text. The bAllowOutputTextChange flag is what tells the control's own
 * writes apart from the user's.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Threading;
using FastControl;

namespace FastWizard
{
    public class OutputTextBox : TextBox
    {
        string outText = "";
        string outTextAppend = "";
        /// <summary>
        /// Static, so it is shared by all instances, and each constructor assigns a new timer to
        /// it.
        /// </summary>
        private static DispatcherTimer outputTextTimer;
        /// <summary>
        /// Set to true only while the control writes Text itself, so OnTextChanged lets those
        /// changes through.
        /// </summary>
        private bool bAllowOutputTextChange;

        public OutputTextBox()
        {
            outputTextTimer = new DispatcherTimer();
            outputTextTimer.Interval = new TimeSpan(0, 0, 0, 0, 333);
            outputTextTimer.IsEnabled = true;
            outputTextTimer.Tick += new EventHandler(outputTextTimer_Tick);

            this.Background = new SolidColorBrush(Colors.Transparent);
            BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF808080"));
            BorderThickness = new Thickness(0, 1, 0, 1);
            Foreground = new SolidColorBrush(Colors.White);
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            CaretBrush = new SolidColorBrush(Colors.White);
            IsTabStop = false;
            Focusable = true;
        }

        private string OutputText
        {
            get
            {
                return outText + outTextAppend;
            }
            set
            {
                // Pending text is dropped here, so assigning replaces everything that was
                // buffered.
                outTextAppend = "";
                outText = value;
                bAllowOutputTextChange = true;
                this.Text = outText;
                bAllowOutputTextChange = false;

                this.ScrollToEnd();
                this.CaretIndex = this.Text.Length;
            }
        }

        private string OutputTextLine
        {
            get
            {
                string val = outText + outTextAppend;
                if (val.EndsWith("\n"))
                    return val;
                return val + "\n";
            }
            set
            {
                // Makes sure the text ends with a newline, so "abc" is stored as "abc\n".
                if (value.EndsWith("\n"))
                    OutputText = value;
                else
                    OutputText = value + "\n";
            }
        }
        protected void AppendOutputText(string text)
        {
            // Only buffers the text; it appears on the next timer tick.
            outTextAppend += text;
        }

        private void outputTextTimer_Tick(System.Object sender,
            System.EventArgs e)
        {
            bool ScrollEnd = false;
            if (outTextAppend == "")
                return;
            // A caret at the end means the user is following the output, so the view keeps
            // scrolling with new text.
            if (CaretIndex == this.Text.Length)
            {
                ScrollEnd = true;
            }

            bAllowOutputTextChange = true;
            AppendText(outTextAppend);
            bAllowOutputTextChange = false;
            // Commits the flushed text so later resets of the text still include it.
            outText += outTextAppend;
            outTextAppend = "";

            if (ScrollEnd)
            {
                this.ScrollToEnd();
                this.CaretIndex = this.Text.Length;
            }

        }

        /// <summary>
        /// Gets called by Target's service mode, or script
        /// </summary>
        /// <param name="message"></param>
        public void MessageCallback(string message, enTmOutputType_t type)
        {
            Console.WriteLine("ServiceMessageCallback: " + message);
            switch (type)
            {
                case enTmOutputType_t.msgError:
                    // The Contains check stops a second prefix, so "bad" becomes "Error: bad"
                    // while "Error: bad" stays as it is.
                    if (!message.Contains("Error"))
                        message = "Error: " + message;
                    break;
                case enTmOutputType_t.msgErrorCompile:
                    if (!message.Contains("Error"))
                        message = "Compile Error: " + message;
                    break;
                default:
                    // Script status updates are dropped and never shown.
                    if (type == enTmOutputType_t.msgNotifScriptStatusUpdate)
                        return;
                    break;
            }

            AppendOutputText(message);


        }


        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (bAllowOutputTextChange)
                return;

            var oldIndex = CaretIndex;
            int moveCaretBy = 0;

            //adjust back for added text
            foreach (var change in e.Changes)
            {
                // Net length change of the edit, so typing three characters gives 3.
                moveCaretBy += change.AddedLength - change.RemovedLength;
            }



            // Assigning the property to itself restores the stored text plus any pending text,
            // which also flushes the buffer.
            OutputText = OutputText;
            // Moves the caret back by the net edit and keeps it at 0 or above, so a caret at 10
            // after typing 3 ends at 7.
            CaretIndex = Math.Max(oldIndex - moveCaretBy, 0);
        }
    }



}
