/*
 * Collects a new project's file name, target folder and configuration type. The folder is
 * pre-filled from Parameters.Settings, and a folder chosen with Browse is saved back there. Each
 * text change re-checks whether OK can be enabled. OK builds the full path, asks before
 * overwriting an existing file, then stores ProjectFilePath and IsAdvancedConfig. The caller
 * should read these only after DialogResult is true.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using FastBasic;
using System.Windows.Forms;

namespace FastWizard
{
    public partial class WindowNewConfiguration : BasicWindow
    {
        #region Constructor
        public WindowNewConfiguration()
        {
            InitializeComponent();
            this.FileLocation.Text = Parameters.Settings.ConfigFileLocation;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Stays empty unless OK succeeds, so read it only when the dialog returned true.
        /// </summary>
        private string projectFilePath = "";
        public string ProjectFilePath
        {
            get { return projectFilePath; }
        }

        /// <summary>
        /// Set in OnClickBtnOk: true for any combo selection other than index 0.
        /// </summary>
        private bool isAdvancedConfig;
        public bool IsAdvancedConfig
        {
            get { return isAdvancedConfig; }
        }
        #endregion

        #region Overide methods
        void OnClickBtnBrowse(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = true;
            // Starts the browser in the saved folder only when that folder is set and still
            // exists. Otherwise the browser keeps its own default.
            if (System.IO.Directory.Exists(Parameters.Settings.ConfigFileLocation) && Parameters.Settings.ConfigFileLocation != "")
                folderBrowserDialog.SelectedPath = Parameters.Settings.ConfigFileLocation;

            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.FileLocation.Text = folderBrowserDialog.SelectedPath;
                // Saves the chosen folder to settings, so later dialogs and browses start there.
                Parameters.Settings.ConfigFileLocation = folderBrowserDialog.SelectedPath;
            }
        }

        void OnClickBtnOk(object sender, RoutedEventArgs e)
        {
            if (this.FileName.Text != "" && this.FileLocation.Text != "")
            {
                // For example, location "C:\cfg" and name "pad" give "C:\cfg\pad" followed by the
                // project extension.
                String filePath = Path.Combine(this.FileLocation.Text, this.FileName.Text + Parameters.FileExtProject);

                if (File.Exists(filePath))
                {
                    FastBasic.FastMessageBoxResult fastMessageBoxResult = FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow, FastBasic.Properties.Resources.ids_fw_wnc_QuestionMessage_Text,
                        FastBasic.Properties.Resources.ids_fw_wnc_QuestionTitle_Text.ToUpper(), FastBasic.FastMessageBoxButton.YesNo, FastBasic.FastMessageBoxImage.Question);

                    // Any answer but Yes leaves the dialog open with nothing stored, so the user
                    // can enter another name.
                    if (fastMessageBoxResult != FastBasic.FastMessageBoxResult.Yes)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                this.projectFilePath = filePath;
                this.isAdvancedConfig = (ComboConfigurationType.SelectedIndex != 0);
            }
            else
            {
                // Shows a notice if either field is empty and closes without setting DialogResult,
                // so ProjectFilePath keeps its previous value.
                FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow, FastBasic.Properties.Resources.ids_fw_wnc_InformationMessage_Text,
                    FastBasic.Properties.Resources.ids_fw_swd_Title_Text, FastBasic.FastMessageBoxButton.OK, FastBasic.FastMessageBoxImage.Information);
                this.Close();
                return;
            }
            this.DialogResult = true;
            e.Handled = true;
            this.Close();
        }

        /// <summary>
        /// Closes without setting DialogResult, so the caller does not get true.
        /// </summary>
        void OnClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void OnTextChangedFileName(object sender, TextChangedEventArgs e)
        {
            CheckElements();
        }

        void OnTextChangedFileLocation(object sender, TextChangedEventArgs e)
        {
           CheckElements(); 
        }
        #endregion

        #region Methods
        /// <summary>
        /// Enables OK only when both fields are non-empty. A name or folder of only spaces still
        /// counts as filled.
        /// </summary>
        void CheckElements()
        {
            bool isValid = true;
            isValid &= this.FileName.Text != "";
            isValid &= this.FileLocation.Text != "";

            if (isValid)
            {
                this.BtnOk.IsEnabled = true;
                return;
            }
            this.BtnOk.IsEnabled = false;
        }
        #endregion
    }
}
