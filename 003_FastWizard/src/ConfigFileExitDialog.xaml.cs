/*
 * Shows the current project before the wizard exits: which kind of configuration it is, the file
 * name without its extension, and the names of the selected controllers. The caller learns the
 * user's choice from DialogResult: true from the exit button, false from the close handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;

using FastBasic;

namespace FastWizard
{
    public partial class ConfigFileExitDialog : BasicWindow
    {
        #region Constructor
        public ConfigFileExitDialog()
        {
            InitializeComponent();

            this.TextFileConfigType.Text = Parameters.Project.IsAdvancedConfig == false ? FastBasic.Properties.Resources.ids_fw_cfed_TextFileConfigType_Text : FastBasic.Properties.Resources.ids_fw_cfed_TextFileConfigType2_Text;
            this.TextFileName.Text = Path.GetFileNameWithoutExtension(Parameters.Project.filePath);
            String nameController = "";
            String newLine = "";
            // With more than one device, every name gets a trailing "\n", so two devices "A" and
            // "B" build "A\nB\n". With one device, that name replaces the string. With none, it
            // stays empty.
            if (Parameters.Project.SelectedDevices.Count > 1)
                newLine = "\n";
            foreach (HIDController hidController in Parameters.Project.SelectedDevices)
            {
                if (newLine != "")
                    nameController += hidController.NameOEM + newLine;
                else
                    nameController = hidController.NameOEM;
            }
            // Trims the extra "\n" so "A\nB\n" becomes "A\nB". For one device the char array is
            // empty, so TrimEnd removes trailing white space instead.
            nameController = nameController.TrimEnd(newLine.ToCharArray());
            this.TextControllerName.Text = nameController;
        }
        #endregion

        #region Overide methods
        void OnClickBtnExit(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        void OnClose(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
            e.Handled = true; 
        }   
        #endregion
    }
}
