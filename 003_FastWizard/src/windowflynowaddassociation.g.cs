using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;

namespace FastWizard {
    /// <summary>
    /// WindowFlyNowAddAssociation
    /// </summary>
    public partial class WindowFlyNowAddAssociation : FastBasic.BasicWindow {

        public WindowFlyNowAddAssociation() {
            this.InitializeComponent();
            
            imgWarnTitle.Source = FastBasic.FastMessageBox.GetSystemImageBitmapSource(FastBasic.FastMessageBoxImage.Exclamation);
            imgWarnGame.Source = FastBasic.FastMessageBox.GetSystemImageBitmapSource(FastBasic.FastMessageBoxImage.Exclamation);
            imgWarnConfig.Source = FastBasic.FastMessageBox.GetSystemImageBitmapSource(FastBasic.FastMessageBoxImage.Exclamation);
            imgWarnWorking.Source = FastBasic.FastMessageBox.GetSystemImageBitmapSource(FastBasic.FastMessageBoxImage.Exclamation);

            imgWarnTitle.Visibility = System.Windows.Visibility.Hidden;
            imgWarnGame.Visibility = System.Windows.Visibility.Hidden;
            imgWarnConfig.Visibility = System.Windows.Visibility.Hidden;
            imgWarnWorking.Visibility = System.Windows.Visibility.Hidden;
        }
        
        protected bool IsConfigLoaded {
            get
            { return TargetAssociationIndex != -1; }
        }
        
        private void OnBnClickBrowseGamePath(object sender, RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Game files (*.lnk*, *.exe*) |*.lnk;*.exe";
            dlg.FilterIndex = 0;
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.InitialDirectory = Parameters.Settings.GameFileLocation;
            
            if (true == dlg.ShowDialog()) {
                if (System.IO.Path.GetExtension(dlg.FileName) == ".lnk") {
                    // File is a shortcut
                    IWshRuntimeLibrary.WshShell WshShell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                    IWshRuntimeLibrary.IWshShortcut lnk = (IWshRuntimeLibrary.IWshShortcut)(WshShell.CreateShortcut(dlg.FileName));
                    string strExe = lnk.TargetPath;
                    gameWorkingDir = lnk.WorkingDirectory;

                    if (strExe.Contains(" "))
                        strExe = "\"" + strExe + "\"";
                    string strParams = lnk.Arguments;
                    
                    TextGamePath.Text = strExe + " " + strParams;
                    TextWorkingPath.Text = gameWorkingDir;
                } else {
                     // File is a game executable
                    string strExe = "";
                    if (dlg.FileName.Contains(" "))
                        strExe = "\"" + dlg.FileName + "\"";
                    else
                        strExe = dlg.FileName;
                    TextGamePath.Text = strExe;
                    gameExe = strExe;
                    gameWorkingDir = System.IO.Path.GetDirectoryName(dlg.FileName);
                    TextWorkingPath.Text = gameWorkingDir;
                }

                Parameters.Settings.GameFileLocation = System.IO.Path.GetDirectoryName(dlg.FileName);
            }
        }
        
        private void OnBnClickBrowseConfigPath(object sender, RoutedEventArgs e) {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "TARGET files (*.fcf*, *.tmc*)|*.fcf;*.tmc| TARGET configuration files (*.fcf*)| *.fcf| TARGET script files (*.tmc*)|*.tmc";
            dlg.FilterIndex = 0;
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;
            dlg.InitialDirectory = Parameters.Settings.ConfigFileLocation;
            
            if (true == dlg.ShowDialog()) {
                TextConfigurationPath.Text = dlg.FileName;
            }
        }

        private string gameParams = "";
        private string gameExe = "";
        private string gameWorkingDir = "";
        
        private void OnBnClickBrowseWorkingPath(object sender, RoutedEventArgs e) {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (!string.IsNullOrEmpty(gameWorkingDir)) {
                dialog.SelectedPath = gameWorkingDir;
            }

            dialog.Description = FastBasic.Properties.Resources.ids_fw_wfnaa_SelectTheFolder_Text;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                gameWorkingDir = dialog.SelectedPath;
                TextWorkingPath.Text = dialog.SelectedPath;
            }
        }
        
        private void GetGameEntry(out string strExe, out string strParams) {
            strExe = "";
            strParams = "";

            string entry = TextGamePath.Text;
            int firstSeparatorIndex = -1;
            if (entry.StartsWith("\"")) {
                firstSeparatorIndex = entry.Substring(1).IndexOf("\"");
            }
            if (firstSeparatorIndex != -1) {
                strExe = entry.Substring(0, firstSeparatorIndex + 1);
                try {
                    strParams = entry.Substring(firstSeparatorIndex + 2);
                } catch (Exception) { }
            } else if ((firstSeparatorIndex = entry.IndexOf(" ")) != -1) {
                strExe = entry.Substring(0, firstSeparatorIndex);
                try {
                    strParams = entry.Substring(firstSeparatorIndex + 1);
                } catch (Exception) { }
            } else {
                strExe = TextGamePath.Text;
                strParams = "";
            }

            strExe = strExe.TrimStart('"');
            strExe = strExe.TrimEnd('"');
            strParams = strParams.TrimStart(' ');
            strParams = strParams.TrimEnd(' ');
        }

        private int SearchExistingAssociation(string strExe = null, string strParams = null) {
            for (int i = 0; i < Parameters.GameAssociations.AssociationsList.Count; i++) {
                //If name is same but some other parameter is different
                if (TextAssociationName.Text == Parameters.GameAssociations.AssociationsList[i].AssociationName) {
                    if (strExe == null)//If we dont want to compare to a game configuration
                        return i;
                    //If some other parameter of the association is inequal
                    if (strExe != Parameters.GameAssociations.AssociationsList[i].GamePath ||
                        strParams != Parameters.GameAssociations.AssociationsList[i].GameParameters ||
                        TextWorkingPath.Text != Parameters.GameAssociations.AssociationsList[i].GameWorkingDir ||
                        TextConfigurationPath.Text != Parameters.GameAssociations.AssociationsList[i].ConfigurationPath) {
                        return i;
                    }
                }
            }
            return -1;
        }
        
        private void OnBnClickAddAssociation(object sender, RoutedEventArgs e) {
            if (CheckElements()) {
                GetGameEntry(out gameExe, out gameParams);
                gameWorkingDir = TextWorkingPath.Text;
                
                if (string.IsNullOrEmpty(gameWorkingDir))
                    gameWorkingDir = System.IO.Path.GetDirectoryName(gameExe);
                
                int assocIndex = TargetAssociationIndex;
                if (assocIndex == -1)
                    assocIndex = SearchExistingAssociation(gameExe, gameParams);

                if (assocIndex == -1)
                    Parameters.GameAssociations.AddAssociation(gameExe, gameParams, gameWorkingDir, TextConfigurationPath.Text, TextAssociationName.Text);
                else
                    SaveAssociation(assocIndex);
                DialogResult = true;
                e.Handled = true;
                Close();
            } else {
                FastBasic.FastMessageBox.Show(this, FastBasic.Properties.Resources.ids_fw_wfnaa_WarningMessage_Text, FastBasic.Properties.Resources.ids_fw_cfc_WarningTitle_Text.ToUpper(), FastBasic.FastMessageBoxButton.OK, FastBasic.FastMessageBoxImage.Exclamation);
            }
        }
        
        private void SaveAssociation(int index) {
            Parameters.GameAssociations.AssociationsList[index].AssociationName = TextAssociationName.Text;
            Parameters.GameAssociations.AssociationsList[index].GamePath = gameExe;
            Parameters.GameAssociations.AssociationsList[index].GameWorkingDir = gameWorkingDir;
            Parameters.GameAssociations.AssociationsList[index].GameParameters = gameParams;
            Parameters.GameAssociations.AssociationsList[index].ConfigurationPath = TextConfigurationPath.Text;
        }

        private void OnClose(object sender, RoutedEventArgs e) {
        }

        private void OnTextChangedAssociationTitle(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            CheckElements();
        }

        private void OnTextChangedGamePath(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            CheckElements();
        }

        private void OnTextChangedConfigurationPath(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            CheckElements();
        }

        private void OnTextChangedWorkingPath(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            CheckElements();
        }
        
        private bool CheckElements() {
            bool bAllowAdd = true;
            bAllowAdd &= TextAssociationName.Text != "";
            bAllowAdd &= TextGamePath.Text != "";
            bAllowAdd &= TextConfigurationPath.Text != "";

            bool bWarnGamePath = true;
            bool bWarnConfigPath = true;
            bool bWarnWorkingPath = true;

            //First check if file exists
            string gameEntryExe = null;
            string gameEntryParams = null;
            if (bAllowAdd) {
                GetGameEntry(out gameEntryExe, out gameEntryParams);
                try {
                    bWarnGamePath = System.IO.File.Exists(gameEntryExe);
                } catch (Exception) { bWarnGamePath = false; }
                try {
                    bWarnConfigPath = System.IO.File.Exists(TextConfigurationPath.Text);
                } catch (Exception) { bWarnConfigPath = false; }
                try {
                    bWarnWorkingPath = System.IO.Directory.Exists(TextWorkingPath.Text);
                } catch (Exception) { bWarnWorkingPath = false; }

                //File extension
                if (bWarnConfigPath) {
                    try {
                        string strExtension = System.IO.Path.GetExtension(TextConfigurationPath.Text);
                        if (strExtension != ".tmc" && strExtension != ".fcf")
                            bWarnConfigPath = false;
                    } catch (Exception) { bWarnConfigPath = false; }
                }

                bAllowAdd &= bWarnGamePath;
                bAllowAdd &= bWarnConfigPath;
                bAllowAdd &= bWarnWorkingPath;
            }

            if (!bWarnGamePath && TextGamePath.Text != "") {
                imgWarnGame.Visibility = Visibility.Visible;
            } else {
                imgWarnGame.Visibility = Visibility.Hidden;
            }

            if (!bWarnConfigPath && TextConfigurationPath.Text != "") {
                imgWarnConfig.Visibility = Visibility.Visible;
            } else {
                imgWarnConfig.Visibility = Visibility.Hidden;
            }

            if (!bWarnWorkingPath && TextWorkingPath.Text != "") {
                imgWarnWorking.Visibility = Visibility.Visible;
            } else {
                imgWarnWorking.Visibility = Visibility.Hidden;
            }

            int repeatIndex = SearchExistingAssociation();
            if ((!IsConfigLoaded && repeatIndex != -1) || (IsConfigLoaded && repeatIndex != TargetAssociationIndex && repeatIndex != -1)) {
                bAllowAdd = false;
                imgWarnTitle.Visibility = Visibility.Visible;
            } else {
                imgWarnTitle.Visibility = Visibility.Hidden;
            }

            if (bAllowAdd) {
                BtnAddAssociation.IsEnabled = true;
            } else {
                BtnAddAssociation.IsEnabled = false;
            }

            return bAllowAdd;
        }

        private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                Close();
            }
        }
        
        private int TargetAssociationIndex = -1;
        public bool LoadAssociation(int index) {
            if (index < 0 || index >= Parameters.GameAssociations.AssociationsList.Count) {
                return false;
            }
            AssociationData data = Parameters.GameAssociations.AssociationsList[index];
            TextAssociationName.Text = data.AssociationName;
            TextWorkingPath.Text = data.GameWorkingDir;
            TextConfigurationPath.Text = data.ConfigurationPath;
            string gamePath;
            if (data.GamePath.Contains(" "))
                gamePath = ("\"" + data.GamePath + "\"");
            else
                gamePath = data.GamePath;
            if (!string.IsNullOrWhiteSpace(data.GameParameters))
                gamePath = gamePath + " " + data.GameParameters;
            TextGamePath.Text = gamePath;
            TargetAssociationIndex = index;
            BtnAddAssociation.Content = FastBasic.Properties.Resources.ids_fw_wfnaa_BtnSave_Text;
            CheckElements();

            return true;
        }
        
        public bool LoadAssociation(AssociationData asoc) {
            int index = -1;
            for (int i = 0; i < Parameters.GameAssociations.AssociationsList.Count; i++) {
                if (Parameters.GameAssociations.AssociationsList[i] == asoc) {
                    index = i;
                    break;
                }
            }
            if (index == -1) {
                return false;
            }
            return LoadAssociation(index);
        }
    }
}
