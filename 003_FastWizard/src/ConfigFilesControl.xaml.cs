/*
 * Shows two lists of configuration files, stock files taken from Parameters and custom files from
 * the user settings, and lets the user edit, run or print any of them by double-click, context
 * menu or buttons. InitFiles fills both lists, and UpdateCustomFiles refreshes only the custom
 * one. Each list item keeps its full path in DataContext and each menu item keeps it in Tag, so
 * every handler recovers the path and routes it to EditItem, RunItem or PrintItem. Stock files are
 * opened read-only by every edit path. Each button grid is enabled only while its list has a
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using FastBasic;
using System.IO;

namespace FastWizard
{
    public partial class ConfigFilesControl : UserControl
    {
        public ConfigFilesControl()
        {
            InitializeComponent();
            // Both button grids start disabled because nothing is selected yet; the two
            // selection-changed handlers turn them on and off afterwards.
            GridButtonsCustom.IsEnabled = false;
            GridButtonsStock.IsEnabled = false;
        }

        public void InitFiles()
        {
            // Fill UI values
            AddStockConfigFiles();
            AddCustomConfigFiles();
        }
        /// <summary>
        /// Only adds entries: paths already shown are skipped by the duplicate check, and items
        /// already in the list whose file has since vanished stay shown.
        /// </summary>
        public void UpdateCustomFiles()
        {
            // Fill UI values
            AddCustomConfigFiles();
        }
        protected void AddStockConfigFiles()
        {
            // Called before the loop, which reads Parameters.StockFilesList.
            Parameters.GetStockConfigFiles();
            
            foreach (string filePath in Parameters.StockFilesList)
            {
                ListBoxItemArrow item = new ListBoxItemArrow();
                // The full path is kept in DataContext for the handlers, while Content shows only
                // the bare name, so "cfg/demo.xml" is displayed as "demo".
                item.DataContext = filePath;
                item.Content = System.IO.Path.GetFileNameWithoutExtension(filePath);
                item.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(itemStock_MouseDoubleClick);
                // Passing true stores a read-only flag on the menu's Edit entry, so editing a
                // stock file from the menu opens it read-only.
                item.ContextMenu = CreateConfigFilesContextMenu(filePath, true);
                item.ToolTip = filePath;
                item.ToolTipArrow = FastBasic.Properties.Resources.ids_fw_cfc_Arrow_ToolTip;
                StockConfigFiles.Items.Add(item);
            }
        }
        protected void AddCustomConfigFiles()
        {
            // Indexes of missing files are collected here and removed only after the loop, so the
            // settings list is not changed while it is being enumerated.
            List<int> toRemove = new List<int>();

            foreach (string filePath in Parameters.Settings.ConfigFilesList)
            {
                // Check if the full path do exists
                if (!File.Exists(filePath))
                {
                    // Remove item
                    toRemove.Add(Parameters.Settings.ConfigFilesList.IndexOf(filePath));
                    continue;
                }

                ListBoxItemArrow item = new ListBoxItemArrow();
                item.DataContext = filePath;
                item.Content = System.IO.Path.GetFileNameWithoutExtension(filePath);
                item.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(itemConfig_MouseDoubleClick);
                item.ContextMenu = CreateConfigFilesContextMenu(filePath);
                item.ToolTip = filePath;
                item.ToolTipArrow = FastBasic.Properties.Resources.ids_fw_cfc_Arrow_ToolTip;

                // Check if the entry is already in the list
                bool bAlreadyRegistered = false;
                // Linear scan that compares paths with string ==, which is ordinal and
                // case-sensitive, so "A.xml" and "a.xml" would both be listed.
                foreach (ListBoxItem currItem in CustomConfigFiles.Items)
                {
                    string currItemFilePath = currItem.DataContext as string;
                    if (currItemFilePath == (item.DataContext as string))
                    {
                        bAlreadyRegistered = true;
                        break;
                    }
                }

                // Register the new file path if not already existing
                if (!bAlreadyRegistered)
                {
                    CustomConfigFiles.Items.Add(item);
                }
            }
            // Remove entries not existing
            Parameters.Settings.RemoveBadConfigFileEntries(toRemove);
        }
        /// <summary>
        /// The Edit entry carries the read-only flag in DataContext; Run and Print only need the
        /// path in Tag.
        /// </summary>
        private System.Windows.Controls.ContextMenu CreateConfigFilesContextMenu(string configFilePath, bool bIsReadOnly = false)
        {
            ContextMenu menu = new ContextMenu();

            MenuItem editItem = new MenuItem();
            // The Edit header reuses the arrow tooltip text.
            editItem.Header = FastBasic.Properties.Resources.ids_fw_cfc_Arrow_ToolTip;            
            editItem.Tag = configFilePath;
            editItem.DataContext = bIsReadOnly;
            editItem.Click += new RoutedEventHandler(itemEdit_Click);
            menu.Items.Add(editItem);

            MenuItem runItem = new MenuItem();
            runItem.Header = FastBasic.Properties.Resources.ids_fw_cfc_RunHeader_Text;
            runItem.Tag = configFilePath;
            runItem.Click += new RoutedEventHandler(itemRun_Click);
            menu.Items.Add(runItem);

            MenuItem printItem = new MenuItem();
            printItem.Header = FastBasic.Properties.Resources.ids_fw_cfc_Print_ToolTip;
            printItem.Tag = configFilePath;
            printItem.Click += new RoutedEventHandler(itemPrint_Click);
            menu.Items.Add(printItem);

            return menu;
        }
        private void itemStock_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The path comes from the DataContext set when the item was built; stock double-clicks
            // always edit read-only.
            string filePath = (sender as ListBoxItem).DataContext as string;
            EditItem(filePath, true);
        }
        private void itemConfig_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string filePath = (sender as ListBoxItem).DataContext as string;
            EditItem(filePath, false);
        }
        private void itemPrint_Click(object sender, RoutedEventArgs e)
        {
            // e.Source is checked rather than sender, and clicks whose source is not a MenuItem
            // are ignored.
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                string filePath = menuItem.Tag as string;
                PrintItem(filePath);
            }
        }
        private void itemRun_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                string filePath = menuItem.Tag as string;
                RunItem(filePath);
            }
        }
        private void itemEdit_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as MenuItem;
            if (menuItem != null)
            {
                string filePath = menuItem.Tag as string;
                // The unboxing cast works because CreateConfigFilesContextMenu sets a bool
                // DataContext on every Edit entry.
                bool bIsReadOnly = (bool)menuItem.DataContext;

                EditItem(filePath, bIsReadOnly);
            }
        }
        /// <summary>
        /// A missing file makes this return false with no message, unlike PrintItem. Only a
        /// successful load sends CommandGuiSwitchMapping, passing this control as the parameter.
        /// </summary>
        protected bool EditItem(string filePath, bool bIsReadOnly = false)
        {
            // Check if the full path do do exists
            if (!File.Exists(filePath))
            {
                return false;
            }
            bool bLoaded = Parameters.Commands.LoadProject(filePath, bIsReadOnly);
            if (bLoaded)
            {
                Parameters.Commands.SendActionRequest(ActionRequestEnum.CommandGuiSwitchMapping, this);
            }
            return bLoaded;
        }
        protected bool RunItem(string filePath)
        {
            // Check if the full path do do exists
            if (!File.Exists(filePath))
            {
                return false;
            }
            // The result is true as soon as the file exists and RunProject has been called; the
            // outcome of the run itself is not checked.
            Parameters.Commands.RunProject(filePath, null);
            return true;
        }
        protected bool PrintItem(string filePath)
        {
            // Check if the full path do do exists
            if (!File.Exists(filePath))
            {
                // The warning text is built as the first resource string, then the path, then the
                // second resource string, and the title is upper-cased before it is shown.
                FastMessageBox.Show(TargetLauncher.AppWindow, FastBasic.Properties.Resources.ids_fw_cfc_WarningMessage1_Text + filePath + FastBasic.Properties.Resources.ids_fw_cfc_WarningMessage2_Text, FastBasic.Properties.Resources.ids_fw_cfc_WarningTitle_Text.ToUpper(), FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                return false;
            }
            // The file name without its extension is passed to Print along with the full path.
            string configFile = System.IO.Path.GetFileNameWithoutExtension(filePath);
            Parameters.Commands.Print(filePath, configFile);
            return true;
        }
        private void OnBnClickCustomEdit(object sender, RoutedEventArgs e)
        {
            // retrieve current selection
            ListBoxItem item = CustomConfigFiles.SelectedItem as ListBoxItem;
            if (item == null)
            {
                // No item do edit
                return;
            }
            string filePath = item.DataContext as string;

            // Custom files are edited with the default read-only value of false.
            EditItem(filePath);
        }
        private void OnBnClickCustomRun(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = CustomConfigFiles.SelectedItem as ListBoxItem;
            if (item == null)
            {
                return;
            }

            string filePath = item.DataContext as string;
            RunItem(filePath);
        }
        private void OnBnClickCustomPrint(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = CustomConfigFiles.SelectedItem as ListBoxItem;
            if (item == null)
            {
                return;
            }

            string filePath = item.DataContext as string;
            PrintItem(filePath);
        }
        private void OnBnClickStockEdit(object sender, RoutedEventArgs e)
        {
            // retrieve current selection
            ListBoxItem item = StockConfigFiles.SelectedItem as ListBoxItem;
            if (item == null)
            {
                // No item do edit
                return;
            }

            string filePath = item.DataContext as string;
            // Stock files are always edited read-only, matching the double-click and the context
            // menu.
            EditItem(filePath, true);
        }
        private void OnBnClickStockRun(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = StockConfigFiles.SelectedItem as ListBoxItem;
            if (item == null)
            {
                return;
            }

            string filePath = item.DataContext as string;
            RunItem(filePath);
        }
        private void OnBnClickStockPrint(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = StockConfigFiles.SelectedItem as ListBoxItem;
            if (item == null)
            {
                return;
            }

            string filePath = item.DataContext as string;
            PrintItem(filePath);
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected, for example after the selected item is
        /// removed, and that disables the custom buttons.
        /// </summary>
        private void OnSelectionChangedCustom(object sender, SelectionChangedEventArgs e)
        {
            // Check if no item selectionned
            if (CustomConfigFiles.SelectedIndex == -1)
            {
                GridButtonsCustom.IsEnabled = false;
            }
            else
            {
                GridButtonsCustom.IsEnabled = true;
            }
        }
        /// <summary>
        /// Mirrors OnSelectionChangedCustom for the stock list and its button grid.
        /// </summary>
        private void OnSelectionChangedStock(object sender, SelectionChangedEventArgs e)
        {
            // Check if no item selectionned
            if (StockConfigFiles.SelectedIndex == -1)
            {
                GridButtonsStock.IsEnabled = false;
            }
            else
            {
                GridButtonsStock.IsEnabled = true;
            }
        }
    }
}
