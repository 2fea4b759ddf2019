/*
 * A WPF control that lists stored game associations, each pairing a name with a game executable
 * path and a configuration path, and lets the user add, edit, delete, print and launch them. Each
 * list item keeps its AssociationData in DataContext, and every handler reads the selected item
 * back to that object. Adding and deleting also update the shared Parameters.GameAssociations
 * store, and the code keeps LabelAddNew and AssociationsList so that one is hidden whenever the
 * other is shown. Launching goes through FlyNow, which stops any script, checks that both files
 * exist and then picks a runner from the configuration file's extension.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FastWizard
{
    public partial class FlyNowControl : UserControl
    {
        /// <summary>
        /// Builds one item per stored association in store order, then sets the empty-or-filled
        /// view: with at least one item the add-new label is hidden, otherwise the list itself is
        /// hidden.
        /// </summary>
        public FlyNowControl()
        {
            InitializeComponent();

            // Paint the asociations
            foreach (var asoc in Parameters.GameAssociations.AssociationsList)
            {
                var item = CreateAssociationItem(asoc);
                
				this.AssociationsList.Items.Add(item);
            }

            // Nothing is selected yet, so the action buttons start disabled;
            // OnAssociationListSelectionChanged enables them once an item is picked.
            GridFlyNow.IsEnabled = false;            
            this.BtnPrint.IsEnabled = false;
            this.BtnDelete.IsEnabled = false;
            if (this.AssociationsList.Items.Count > 0)
            {
                this.LabelAddNew.Visibility = Visibility.Hidden;
            }
            else
            {
                this.AssociationsList.Visibility = Visibility.Hidden;
            }

        }

        #region Associations Code

        /// <summary>
        /// Only builds the item and does not add it to the list, so callers choose where it goes.
        /// The AssociationData stored in DataContext is what the edit, delete, print and launch
        /// paths cast back. If the style resource is missing, the "as" cast yields null and the
        /// item keeps its default look.
        /// </summary>
        protected ListBoxItem CreateAssociationItem(AssociationData asoc)
        {
			// Create the item
			FastBasic.ListBoxItemArrow item = new FastBasic.ListBoxItemArrow();
        	
			// Associate the game association object (of type AssocationData) to the item
        	item.DataContext = asoc;

			// Set content
        	item.Content = asoc.AssociationName;
        	item.Style = Application.Current.Resources["ListBoxItemStyleFlyNOW"] as Style;
			
        	// Associate events
            item.MouseDoubleClick+=item_MouseDoubleClick;
			// Right-clicking opens the edit dialog for this item. Being a tunnelling preview
			// event, it runs before the list's own right-button handling.
			item.PreviewMouseRightButtonDown += item_PreviewMouseRightButtonDown;
			
			// Set tool tip
			string tooltip = FastBasic.Properties.Resources.ids_fw_fnc_tooltipStrN_Text + " " + asoc.AssociationName
				+ "\n" + FastBasic.Properties.Resources.ids_fw_fnc_tooltipStrG_Text + " " + asoc.GamePath
				+ "\n" + FastBasic.Properties.Resources.ids_fw_fnc_tooltipStrC_Text + " " + asoc.ConfigurationPath;
        		
			item.ToolTip = tooltip;
			item.ToolTipArrow = FastBasic.Properties.Resources.ids_fw_fnc_Arrow_ToolTip;
			
			return item;
        }
        
        /// <summary>
        /// Does nothing if the item carries no AssociationData, or if the dialog reports that
        /// loading failed.
        /// </summary>
        protected void EditAssociationItem(ListBoxItem item)
        {
        	// Obtain game association object
			AssociationData asocData = item.DataContext as AssociationData;
        	
        	if (asocData == null)
				return;
        	
        	// Create and load association in the add window dialog
   			WindowFlyNowAddAssociation windowAdd = new WindowFlyNowAddAssociation();
				// Owning the dialog by the main window keeps the modal dialog above it.
				windowAdd.Owner = TargetLauncher.AppWindow;
					
				if (windowAdd.LoadAssociation(asocData) != true)
					return;
				
				// Show the modal dialog
				if (windowAdd.ShowDialog() == true)
				{
					// Update values of the item
					string tooltip = FastBasic.Properties.Resources.ids_fw_fnc_tooltipStrN_Text + " " + asocData.AssociationName
						+ "\n" + FastBasic.Properties.Resources.ids_fw_fnc_tooltipStrG_Text + " " + asocData.GamePath
						+ "\n" + FastBasic.Properties.Resources.ids_fw_fnc_tooltipStrC_Text + " " + asocData.ConfigurationPath;
        		
					// The refreshed text is read from the same asocData instance handed to
					// LoadAssociation, so it shows whatever the dialog wrote into that object.
					item.ToolTip = tooltip;
        			item.Content = asocData.AssociationName;
				}
        }

        #endregion

        #region Events Code

        // Event: Mouse right activate the association edition
		private void item_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Guards the cast below so that a null or non-item sender returns quietly.
			if (sender == null || !(sender is ListBoxItem))
				return;

			EditAssociationItem(sender as ListBoxItem);
		}

        // Event: MouseDoubleClick
        private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
			// FlyNow works on AssociationsList.SelectedItem, not on sender. Unlike the Fly Now
			// button, no try/catch surrounds this call.
			FlyNow();
        }

        // Event: MouseLeftButtonDown
        private void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 2 on the second press of a double click, so a single press does
            // nothing.
            if (e.ClickCount == 2)
            {				
				FlyNow();
            }
        }

		#endregion
        
		/// <summary>
		/// Takes the association from Parameters.GameAssociations.currentAssociation, so that must
		/// already hold the new entry. Inserting at index 0 puts the newest association at the top.
		/// After the insert the count is at least 1, so the view always switches from the label to
		/// the list.
		/// </summary>
		public void AddAssociationItemInList()
		{
            var item =CreateAssociationItem(Parameters.GameAssociations.currentAssociation);
            AssociationsList.Items.Insert(0, item);
			
			// Show labels and list
			if (this.AssociationsList.Items.Count > 0)
            {
                this.LabelAddNew.Visibility = Visibility.Hidden;
                this.AssociationsList.Visibility = Visibility.Visible;
            }
		}
		
        // Event On Click: flynow control window
        private void OnBnClickAddGame(object sender, RoutedEventArgs e)
        {
            WindowFlyNowAddAssociation windowAdd = new WindowFlyNowAddAssociation();
			windowAdd.Owner = TargetLauncher.AppWindow;
			
            // Only a dialog result of true adds an item; cancelling or closing the dialog leaves
            // the list unchanged.
            if (windowAdd.ShowDialog() == true)
            {				
				AddAssociationItemInList();
            }

        }
        
        // Event On Click: flynow control window
        private void OnBnClickDelete(object sender, RoutedEventArgs e)
        {
			// Only if has a selected item
            if (AssociationsList.SelectedItem == null)
                return;            

            // Removal happens only on Yes. It drops both the visible item and the stored
            // association, so the store and the list stay in step.
            if (FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow,
				FastBasic.Properties.Resources.ids_fw_fnc_QuestionMessage_Text,
				FastBasic.Properties.Resources.ids_fw_fnc_QuestionTitle_Text.ToUpper(),
				FastBasic.FastMessageBoxButton.YesNo,
				FastBasic.FastMessageBoxImage.Question) == FastBasic.FastMessageBoxResult.Yes)
			{
                ListBoxItem item = AssociationsList.SelectedItem as ListBoxItem;
				// Delete item
				AssociationsList.Items.Remove(item);
				
				// Delete asoc
				Parameters.GameAssociations.RemoveAsscociation(item.DataContext as AssociationData);
				
				// Check labels and list visibility
				if (AssociationsList.Items.Count == 0)
				{
		            // The last item was removed, so the view goes back to the same label-only
		            // state the constructor uses for an empty store.
		            this.LabelAddNew.Visibility = Visibility.Visible;
		            this.AssociationsList.Visibility = Visibility.Hidden;
				}
			}
        }
        
        // Event On Click: flynow control window
        private void OnBnClickPrint(object sender, RoutedEventArgs e)
        {
			// Only if has a selected item
            if (AssociationsList.SelectedItem == null)
                return;
            
			// The selection handler already disables printing for .tmc files, so this path
			// normally prints configuration files only.
			AssociationData data =  (AssociationsList.SelectedItem as ListBoxItem).DataContext as AssociationData;
			
			// Check if the configure file exist
			if (!System.IO.File.Exists(data.ConfigurationPath))
			{
				// The warning puts the missing path between two resource texts, for example
				// Warning1 + " C:\x.fcf" + Warning2.
				FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow,
			                              FastBasic.Properties.Resources.ids_fw_fnc_Warning1Message_Text + " " + data.ConfigurationPath +
			                              FastBasic.Properties.Resources.ids_fw_fnc_Warning2Message_Text,
			                              FastBasic.Properties.Resources.ids_fw_cfc_WarningTitle_Text.ToUpper(),
			                              FastBasic.FastMessageBoxButton.OK,
			                              FastBasic.FastMessageBoxImage.Warning);
				return;
			}
			
			Parameters.Commands.Print(data.ConfigurationPath, data.AssociationName);
        }
        
        // Event OnClick: Fly Now
        private void OnBnClickFlyNow(object sender, RoutedEventArgs e)
        {
			// Only if has a selected item
            if (AssociationsList.SelectedItem == null)
                return;            
            
       		// Any exception from FlyNow is caught. An information message is shown only when
       		// nothing is selected; otherwise the exception ends here with no message.
       		try
       		{
				this.FlyNow();
			}
			catch (Exception )
			{
				if(AssociationsList.SelectedIndex < 0)				
					FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow,
				                              FastBasic.Properties.Resources.ids_fw_fnc_Info1Message_Text,
				                              FastBasic.Properties.Resources.ids_fw_fnc_InfoTitle_Text.ToUpper(),
				                              FastBasic.FastMessageBoxButton.OK,
				                              FastBasic.FastMessageBoxImage.Information);
			}

        }
        
        // Fly Now helper function
        private void FlyNow()
        {
			// Stop any possible loaded script
			if(Parameters.Script.IsScriptRunning || Parameters.Script.IsScriptPending)
			{
				// The script is stopped before the file checks, so a running or pending script
				// stops even if the launch then aborts because a file is missing.
				FastControl.TmServiceControl.TmSCScriptStop();
			}
			
			AssociationData data =  (AssociationsList.SelectedItem as ListBoxItem).DataContext as AssociationData;
			
			// Check if the configure file exist
			if (!System.IO.File.Exists(data.ConfigurationPath))
			{
				// The configuration file is checked before the game executable, so when both are
				// missing only the configuration warning appears.
				FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow,
			                              FastBasic.Properties.Resources.ids_fw_fnc_Warning3Message_Text + " " + data.ConfigurationPath +
			                              FastBasic.Properties.Resources.ids_fw_fnc_Warning2Message_Text,
			                              FastBasic.Properties.Resources.ids_fw_cfc_WarningTitle_Text.ToUpper(),
			                              FastBasic.FastMessageBoxButton.OK,
			                              FastBasic.FastMessageBoxImage.Warning);
				return;
			}
			
			// Check if the executable game exist
			if (!System.IO.File.Exists(data.GamePath))
			{
				FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow,
			                              FastBasic.Properties.Resources.ids_fw_fnc_Warning4Message_Text + " " + data.GamePath +
			                              FastBasic.Properties.Resources.ids_fw_fnc_Warning2Message_Text,
			                              FastBasic.Properties.Resources.ids_fw_cfc_WarningTitle_Text.ToUpper(),
			                              FastBasic.FastMessageBoxButton.OK,
			                              FastBasic.FastMessageBoxImage.Warning);
				return;
			}
			
			// Check out the extension of the configuration file
			if (System.IO.Path.GetExtension(data.ConfigurationPath) == ".tmc")
				this.RunScriptFile(data);
			
			else if (System.IO.Path.GetExtension(data.ConfigurationPath) == ".fcf")
				this.RunConfigurationFile(data);
        }
        
        // Run script file
        private void RunScriptFile(AssociationData data)
        {
        	// The existence check is repeated here, and a failure shows the Error1 text instead of
        	// a warning.
        	if (System.IO.File.Exists(data.ConfigurationPath))
				Parameters.Commands.Run(data.ConfigurationPath, data);
        	else
        		FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow,
			                               FastBasic.Properties.Resources.ids_fw_fnc_Error1Message_Text,
			                               FastBasic.Properties.Resources.ids_fw_fnc_ErrorTitle_Text.ToUpper(),
			                               FastBasic.FastMessageBoxButton.OK,
			                               FastBasic.FastMessageBoxImage.Error);
			
			
        }
        
        // Run configuration file
		private void RunConfigurationFile(AssociationData data)
		{
        	// Same as RunScriptFile, but the file goes to RunProject and a failure uses the Error2
        	// text.
        	if (System.IO.File.Exists(data.ConfigurationPath))
				Parameters.Commands.RunProject(data.ConfigurationPath, data);
        	else
        		FastBasic.FastMessageBox.Show(TargetLauncher.AppWindow,
			                             FastBasic.Properties.Resources.ids_fw_fnc_Error2Message_Text,
			                             FastBasic.Properties.Resources.ids_fw_fnc_ErrorTitle_Text.ToUpper(),
			                             FastBasic.FastMessageBoxButton.OK,
			                             FastBasic.FastMessageBoxImage.Error);
		}

        // selection Changed
        private void OnAssociationListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no selection all three actions are disabled, matching the constructor's start
            // state.
            if (AssociationsList.SelectedItem == null)
            {
                this.GridFlyNow.IsEnabled = false;
                this.BtnPrint.IsEnabled = false;
                this.BtnDelete.IsEnabled = false;
                return;
            }
            
            this.GridFlyNow.IsEnabled = true;
            this.BtnDelete.IsEnabled = true;

            // Script files can not be printed
			AssociationData data =  (AssociationsList.SelectedItem as ListBoxItem).DataContext as AssociationData;

	        // A ".tmc" configuration disables printing and any other extension enables it. Any
	        // exception raised here, such as one from a path that GetExtension rejects, also
	        // leaves printing disabled.
	        try
	        {
           	    if (System.IO.Path.GetExtension(data.ConfigurationPath) == ".tmc")
                    this.BtnPrint.IsEnabled = false;
				else
					this.BtnPrint.IsEnabled = true;
  	        }
  	        catch(Exception )
  	        {
				this.BtnPrint.IsEnabled = false;
  	        }


        }
    }
}
