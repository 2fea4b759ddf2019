using System;
using System.Windows;
using FastBasic;

namespace ScriptEditor
{
    /// <summary>
    /// Find and replace in one editor. The search goes forward from the caret and wraps to the
    /// start of the text.
    /// </summary>
    public partial class FindWindow : BasicWindow
    {
        private EditorBox editor;

        public FindWindow(EditorBox editor)
        {
            InitializeComponent();
            this.editor = editor;
            // A selection on one line is the first thing searched for.
            if (editor.SelectedText != "" && editor.SelectedText.Contains("\n") == false)
                TextFind.Text = editor.SelectedText;
            TextFind.Focus();
        }

        private StringComparison Comparison
        {
            get
            {
                return (CheckMatchCase.IsChecked == true) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            }
        }

        /// <summary>
        /// Selects the next match after the caret and returns false when there is none.
        /// </summary>
        private bool FindNext()
        {
            string find = TextFind.Text;
            if (find == "")
                return false;

            string text = editor.Text;
            int start = Math.Min(editor.SelectionStart + editor.SelectionLength, text.Length);
            int index = text.IndexOf(find, start, Comparison);
            if (index < 0)
                index = text.IndexOf(find, 0, Comparison);
            if (index < 0)
            {
                LabelResult.Content = "\"" + find + "\" " + FastBasic.Properties.Resources.ids_se_fw_Info1Message_Text;
                return false;
            }

            LabelResult.Content = "";
            editor.Select(index, find.Length);
            editor.ScrollToLine(editor.Document.GetLocation(index).Line);
            return true;
        }

        private void OnClickFindNext(object sender, RoutedEventArgs e)
        {
            FindNext();
        }

        private void OnClickReplace(object sender, RoutedEventArgs e)
        {
            if (editor.IsReadOnly)
                return;

            // The selected match is replaced first, then the next one is selected.
            if (TextFind.Text != "" && string.Equals(editor.SelectedText, TextFind.Text, Comparison))
            {
                editor.SelectedText = TextReplace.Text;
                editor.IsSaved = false;
            }
            FindNext();
        }

        private void OnClickReplaceAll(object sender, RoutedEventArgs e)
        {
            string find = TextFind.Text;
            if (editor.IsReadOnly || find == "")
                return;

            int count = 0;
            int index = editor.Text.IndexOf(find, 0, Comparison);
            while (index >= 0)
            {
                editor.Document.Replace(index, find.Length, TextReplace.Text);
                count++;
                index = editor.Text.IndexOf(find, index + TextReplace.Text.Length, Comparison);
            }
            if (count > 0)
                editor.IsSaved = false;
            LabelResult.Content = count.ToString() + " " + FastBasic.Properties.Resources.ids_se_fw_Info2Message_Text;
        }

        private void OnClickClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
