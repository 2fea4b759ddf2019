/*
 * Lays out a printable table of a controller's button, hat and axis mappings and splits it across
 * pages. BuildPrintData starts with the page defined in XAML, works out how tall its row stack may
 * grow, then creates one row per control. Before each row is added, CheckPageControl measures it
 * against the space left. If the row does not fit, CreateNewPage adds a separator and a copy of
 * the page layout to LayoutRoot and makes the copy's stack the new target. currentPageStackPanel
 * and its height limit are the state these steps share.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FastWizard
{
	public partial class PrintControlTable : PrintControlBase
	{
		#region Fields
		private StackPanel currentPageStackPanel;
		private double currentPageStackPanelMaxHeight;
		/// <summary>
		/// Number of pages so far. The XAML page is page 1, and each new page increments the count
		/// before using it in its title.
		/// </summary>
		private int pageCount = 1;
		#endregion

		#region Ctor
		public PrintControlTable()
		{
			InitializeComponent();
		}
		#endregion

    /// <summary>
    /// Construct a tree of WPF objects to represent our printing control map, from
    /// a string that has been read in from a TARGET application's ASCII buffer.
    /// </summary>
    public override void BuildPrintData()
    {
        // The height limit must be computed for the XAML stack before any row is placed, because
        // CheckPageControl compares against it.
        currentPageStackPanel = TableStackContents;
        UpdatePageStackPanelMaxHeight();

        TextControllerName.Text = _associatedController.Name;
				if (_printInformation != null)
				{
					TextFlyNowName.Text = _printInformation;
				}
				else
				{
					TextFlyNowName.Text = ""; // Placeholder
				}

				BuildControlsText(_associatedController.HidCapabilitiesButtons);
				BuildControlsText(_associatedController.HidCapabilitiesHat);
				BuildControlsText(_associatedController.HidCapabilitiesAxes);
		

				// If no row has text, the whole table is collapsed.
				if (HasMappingData == false)
				{
					LayoutRoot.Visibility = Visibility.Collapsed;
				}
		}

        private void BuildControlsText(HidEventList events)
        {
					HidEventList fakeEvents;
					HidEvent eventDown;
				 PrintControlDataTable newPrintControl;

				foreach (HidEvent current in events)
            {
				// Each control gets a Down event and then an Up event, both cloned from the
				// capability, so its row covers both press and release. eventDown is cloned again
				// at each Add because the same object is changed between the two.
				fakeEvents = new HidEventList();

                eventDown = current.Clone();
								eventDown.typeEvent = HidEvent.enEventType.Down;
                fakeEvents.Add(eventDown.Clone());

								eventDown.typeEvent = HidEvent.enEventType.Up;
                fakeEvents.Add(eventDown.Clone());

                newPrintControl = new PrintControlDataTable();
                newPrintControl.BuildPrintControlContent(fakeEvents, _associatedProject);

				// The check comes before the Add, so a row that would overflow starts the new page
				// instead of spilling past the current one.
				CheckPageControl(newPrintControl);

				HasMappingData |= newPrintControl.HasText;

				currentPageStackPanel.Children.Add(newPrintControl);
            }
        }

    protected void UpdatePageStackPanelMaxHeight()
    {
        // The limit is the page grid's height minus the heights of its other children. For
        // example, an 1100-high page with a 60-high header leaves 1040 for rows. The 600 fallback
        // covers a stack that is not inside a Grid, and the 1100 fallback covers a page without an
        // explicit height.
        Grid parentPage = currentPageStackPanel.Parent as Grid;
        if (null == parentPage)
        {
            currentPageStackPanelMaxHeight = 600.0f; // Shouldn't get here
            return;
        }

        double pageHeight = parentPage.Height;
        if ((0.0f == pageHeight) || Double.IsNaN(pageHeight)) pageHeight = 1100.0f; // Shouldn't get here

        double heightRemaining = 0.0f;
        foreach(FrameworkElement child in parentPage.Children)
        {
            if (child != currentPageStackPanel)
            {
                // Children that have not been laid out are measured with unlimited space so that
                // DesiredSize holds a usable value.
                if (!child.IsMeasureValid || 0.0f == child.DesiredSize.Height)
                {
                    child.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));
                }
                heightRemaining += child.DesiredSize.Height;
            }
        }

        currentPageStackPanelMaxHeight = pageHeight - heightRemaining;
    }

    protected void CheckPageControl(PrintControlDataTable ctrl)
    {
        Size DesiredSize = new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity);

        double occupiedHeight = 0.0f;

        foreach (FrameworkElement existingChild in currentPageStackPanel.Children)
        {
            if (existingChild.IsMeasureValid == false)
            {
                existingChild.Measure(DesiredSize);
            }
            occupiedHeight += existingChild.DesiredSize.Height;
        }

        double currentPageSpace = currentPageStackPanelMaxHeight - occupiedHeight;

        if (ctrl.IsMeasureValid == false)
        {
            ctrl.Measure(DesiredSize);
        }

        // A row moves to a new page when it does not fit with 10 units to spare. With a 1040 limit
        // and 980 used, the space left is 60, so a row 55 high (more than 50) goes to a new page.
        if (ctrl.DesiredSize.Height > (currentPageSpace - 10.0))
        {
            CreateNewPage();
        }
    }

    protected void CreateNewPage()
    {
        // Create a new page is essentially cloning the main page, using the same title, header and Separator, 
        // and when new grid controls are added, they are added to the first StackPanel encountered

        Grid newPage = new Grid();

        RowDefinition headerRow = new RowDefinition();
        RowDefinition tableRow = new RowDefinition();

        headerRow.Height = new System.Windows.GridLength(1, GridUnitType.Auto);
        tableRow.Height = new System.Windows.GridLength(1, GridUnitType.Star);

        newPage.RowDefinitions.Add(headerRow);
        newPage.RowDefinitions.Add(tableRow);

        // Gets the same size as the XAML page so that UpdatePageStackPanelMaxHeight has a real
        // Height to work from.
        newPage.Width = TableGrid.Width;
        newPage.Height = TableGrid.Height;


        #region Like TableGrid control
        Label newTableNameLabel = new Label();
            StackPanel newPageStackPanel = new StackPanel();

            newTableNameLabel.Style = (Style)this.Resources["TableHeaderStyle"];

            // pageCount += 1 is evaluated first, so the second page is titled "Name (2)".
            newTableNameLabel.Content = TableNameLabel.Content + " (" + (pageCount += 1) + ")";

            newPageStackPanel.VerticalAlignment = VerticalAlignment.Stretch;        
            #endregion

            Grid.SetRow(newTableNameLabel, 0);
            Grid.SetRow(newPageStackPanel, 1);

            newPage.Children.Add(newTableNameLabel);
            newPage.Children.Add(newPageStackPanel);

            Separator separator = new Separator();
            separator.Margin = new Thickness(0);
            RowDefinition r1 = new RowDefinition();
            RowDefinition r2 = new RowDefinition();

            r1.Height = new GridLength(1, GridUnitType.Auto);
            r2.Height = new GridLength(1, GridUnitType.Auto);

            // Two auto-height rows are added at the end of LayoutRoot: the separator, then the new
            // page below it.
            int firstNewRow = LayoutRoot.RowDefinitions.Count;

            LayoutRoot.RowDefinitions.Add(r1);
            LayoutRoot.RowDefinitions.Add(r2);
            
            Grid.SetRow(separator, firstNewRow);
            Grid.SetRow(newPage, firstNewRow + 1);

            LayoutRoot.Children.Add(separator);
            LayoutRoot.Children.Add(newPage);

            // From here on, rows go into the new page's stack, and its height limit is recomputed
            // from the new Grid.
            currentPageStackPanel = newPageStackPanel;

            UpdatePageStackPanelMaxHeight();
    }
  }
}
