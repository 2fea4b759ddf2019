/*
 * Shows the saved game associations in a list and acts on the selected one. Each list item carries
 * its AssociationData as DataContext, and every button handler reads it back from there. Fly Now,
 * by button or double-click, stops any running script and checks that the configuration and game
 * files exist. It then passes a .tmc script to Run or a .fcf project to RunProject through
 * Parameters.Commands, and closes the window. Print is enabled only for entries that are not .tmc
 * scripts and opens the print preview for the configuration file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml.Serialization;
using FastBasic;
using FastWizard;
using System.Windows.Markup;
using System.Collections.Generic;
using System.IO;

namespace FastWizard
{
    public partial class WindowFlyNowSelectSoftware : BasicWindow
    {
        /// <summary>
        /// Instantiate the window
        /// </summary>
        public WindowFlyNowSelectSoftware()
        {
            // Required to initialize variables
            InitializeComponent();

            // Builds one item per stored association, in list order, showing its name and keeping
            // the data object for later handlers.
            ListBoxItem item;
            foreach (AssociationData data in Parameters.GameAssociations.AssociationsList)
            {
                item = new ListBoxItem();
                item.DataContext = data;
                item.Content = data.AssociationName;
                item.Style = (Style)Application.Current.Resources["ListBoxItemStyleFlyNOW"];
                // item_MouseLeftButtonDown checks for ClickCount 2, which turns a double-click on
                // an item into Fly Now.
                item.PreviewMouseLeftButtonDown += item_MouseLeftButtonDown;
                AssociationsList.Items.Add(item);
            }
        }


        #region Widgets methods

        /// <summary>
        /// Handlers for add new association window
        /// </summary>
        private void OnBnClickAddGame(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns a nullable bool, and only true adds an item.
            Nullable<bool> result = new WindowFlyNowAddAssociation { Owner = TargetLauncher.AppWindow }.ShowDialog();

            if (result == true)
            {
                AddAssociationItemInList();
            }
        }

        public void AddAssociationItemInList()
        {
            // Reads Parameters.GameAssociations.currentAssociation once the add dialog has
            // returned true.
            ListBoxItem item = new ListBoxItem();
            item.DataContext = Parameters.GameAssociations.currentAssociation;
            item.Content = Parameters.GameAssociations.currentAssociation.AssociationName;
            item.Style = (Style)Application.Current.Resources["ListBoxItemStyleFlyNOW"];
            item.PreviewMouseLeftButtonDown += item_MouseLeftButtonDown;

            // Inserted at index 0, so the newest association appears at the top of the list.
            AssociationsList.Items.Insert(0, item);
        }

        void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                FlyNow();
            }
        }
        private void OnBnClickDelete(object sender, RoutedEventArgs e)
        {
            // With nothing selected, a tooltip opens at the mouse pointer. StaysOpen false makes
            // it close on the next click elsewhere.
            if (AssociationsList.SelectedItem == null)
            {
                ToolTip tooltip = new ToolTip();
                tooltip.Content = "Please select an association first";
                tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                tooltip.StaysOpen = false;
                tooltip.IsOpen = true;
            }
            else
            {
                ListBoxItem item = AssociationsList.SelectedItem as ListBoxItem;
                // The item is removed from the list and its data from the association store, so
                // the deletion is not only visual.
                AssociationsList.Items.Remove(item);
                Parameters.GameAssociations.RemoveAsscociation(item.DataContext as AssociationData);
            }
        }
        private void OnBnClickPrint(object sender, RoutedEventArgs e)
        {
            if (AssociationsList.SelectedIndex < 0)
            {
                ToolTip tooltip = new ToolTip();
                tooltip.Content = "Please select an association first";
                tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                tooltip.StaysOpen = false;
                tooltip.IsOpen = true;
            }
            else
            {
                AssociationData data = (AssociationsList.SelectedItem as ListBoxItem).DataContext as AssociationData;
                

                // A missing configuration file stops here with a warning, before Print tries to
                // load it.
                if(System.IO.File.Exists(data.ConfigurationPath) == false)
                {
                    FastMessageBox.Show(this, "Cannot print " + data.ConfigurationPath + ". Please check your settings.", "TARGET Warning", FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                    return;
                }
              
                // Print loads the project from this path itself, so the current project is left
                // unchanged.
                Parameters.Commands.Print(data.ConfigurationPath);
            }
        }
        private void OnBnClickFlyNow(object sender, RoutedEventArgs e)
        {
            if (AssociationsList.SelectedIndex < 0)
            {
                ToolTip tooltip = new ToolTip();
                tooltip.Content = "Please select an association first";
                tooltip.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                tooltip.StaysOpen = false;
                tooltip.IsOpen = true;
            }
            else
            {
                try
                {
                    // Any exception thrown by FlyNow is caught here, and a message is shown only
                    // when no item is selected.
                    FlyNow();
                }
                catch (Exception)
                {
                    if (AssociationsList.SelectedIndex < 0)
                    {
                        FastBasic.FastMessageBox.Show(this, "Please select an association first", "TARGET Info", FastMessageBoxButton.OK, FastMessageBoxImage.Information);
                    }
                }
            }
        }

        private void FlyNow()
        {
            // A running or pending script is stopped before the new configuration is checked or
            // run.
            if (Parameters.Script.IsScriptRunning || Parameters.Script.IsScriptPending)
            {
                FastControl.TmServiceControl.TmSCScriptStop();
            }

            // Reads the AssociationData back from the selected item's DataContext.
            AssociationData data = (AssociationsList.SelectedItem as ListBoxItem).DataContext as AssociationData;

            if (System.IO.File.Exists(data.ConfigurationPath) == false)
            {
                FastMessageBox.Show(this, "Cannot load " + data.ConfigurationPath + ". Please check your settings.", "TARGET Warning", FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                return;
            }

            // The game file must exist for either kind of association: both launch the game.
            if (System.IO.File.Exists(data.GamePath) == false)
            {
                FastMessageBox.Show(this, "Cannot launch " + data.GamePath + ". Please check your settings.", "TARGET Warning", FastMessageBoxButton.OK, FastMessageBoxImage.Warning);
                return;
            }

            // The extension comparison is case-sensitive. A file with any other extension runs
            // nothing, but the window still closes.
            if (System.IO.Path.GetExtension(data.ConfigurationPath) == ".tmc")
            {
                // Scripts run as they are, projects are first compiled to a script; both then
                // launch the game from the association.
                RunScriptFile(data);
            }
            else if (System.IO.Path.GetExtension(data.ConfigurationPath) == ".fcf")
            {
                RunConfigurationFile(data);
            }

            Close();
        }

        void RunScriptFile(AssociationData data)
        {
            // Existence is checked again here, so a file removed since FlyNow's check gets an
            // error box instead of a run.
            if (System.IO.File.Exists(data.ConfigurationPath))
            {
                Parameters.Commands.Run(data.ConfigurationPath, data);
            }
            else
            {
                FastMessageBox.Show(this, "The specified script file does not exist!", 
                    "TARGET Error", FastMessageBoxButton.OK, FastMessageBoxImage.Error);
            }
            return;
        }

        void RunConfigurationFile(AssociationData data)
        {
            if (System.IO.File.Exists(data.ConfigurationPath))
            {
                // RunProject generates a script from the project and runs it, passing the
                // association so that its game is launched.
                Parameters.Commands.RunProject(data.ConfigurationPath, data);
            }
            else
            {
                FastMessageBox.Show(this, "The specified configuration file does not exist!", 
                    "TARGET Error", FastMessageBoxButton.OK, FastMessageBoxImage.Error);
            }
            return;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            // Marks the event handled before closing, so it is not routed any further.
            e.Handled = true;
            Close();
        }
        #endregion

        private void OnAssociationListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AssociationsList.SelectedItem == null)
            {
                return;
            }

            AssociationData data = (AssociationsList.SelectedItem as ListBoxItem).DataContext as AssociationData;

            // Print is disabled for script associations and enabled for every other extension.
            if (System.IO.Path.GetExtension(data.ConfigurationPath) == ".tmc")
            {
                this.BtnPrint.IsEnabled = false;
            }
            else
            {
                this.BtnPrint.IsEnabled = true;
            }
        }
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without acting on the selection.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }
    }
}
