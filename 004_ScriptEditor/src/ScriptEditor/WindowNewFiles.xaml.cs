using System;
using System.Windows;
using FastBasic;

namespace ScriptEditor
{
    /// <summary>
    /// Asks for the kind and the name of a new file. After OK, FileName carries the extension of
    /// the kind chosen.
    /// </summary>
    public partial class WindowNewFiles : BasicWindow
    {
        public WindowNewFiles()
        {
            InitializeComponent();
        }

        public bool IsCodeFile
        {
            get
            {
                return RadioCodeFile.IsChecked == true;
            }
        }

        public string FileName { get; private set; }

        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            string name = TextFileName.Text.Trim();
            if (name == "")
                return;

            // "main" and "main.tmc" both give "main.tmc" for a code file.
            string ext = IsCodeFile ? ".tmc" : ".tmh";
            if (name.EndsWith(ext, StringComparison.OrdinalIgnoreCase) == false)
                name += ext;
            FileName = name;
            DialogResult = true;
        }
    }
}
