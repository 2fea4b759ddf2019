namespace FastWizard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Represents the base class for controls performing the Print functionality.
    /// </summary>
    public abstract class PrintControlBase : UserControl
    {
        #region Constants

        /// <summary>
        /// Default border tag. Used to determine how many text blocks per Border are visible.
        /// </summary>
        protected const int defaultBorderTag = 6;

        #endregion

        #region Members

        /// <summary>
        /// Indicates whether there is any mapping data in this print control.
        /// </summary>
        protected bool _HasMappingData;

        /// <summary>
        /// Controller whose configuration is to be printed.
        /// </summary>
        protected HIDController _associatedController;

        /// <summary>
        /// Project we're currently configuring. Will be used to retrieve additional information to print.
        /// </summary>
        protected ProjectConfig _associatedProject;

        /// <summary>
        /// Contains additional information to show in the printout.
        /// </summary>
        protected String _printInformation;

        /// <summary>
        /// List of buttons / events already printed.
        /// </summary>
        private List<PrintControlDataGraphic> ButtonsList = new List<PrintControlDataGraphic>();

        /// <summary>
        /// List of hats / events already printed.
        /// </summary>
        private List<PrintControlDataGraphic> HatList = new List<PrintControlDataGraphic>();

        /// <summary>
        /// List of axes / events already printed.
        /// </summary>
        private List<PrintControlDataGraphic> AxesList = new List<PrintControlDataGraphic>();

        #endregion

        /// <summary>
        /// Initializes a new instance of the PrintControlBase class.
        /// </summary>
        public PrintControlBase()
        {            
        }

        /// <summary>
        /// Gets whether there are mappings to print.
        /// </summary>
        public bool HasMappingData
        {
            get { return _HasMappingData; }
            protected set { _HasMappingData = value; }
        }

        /// <summary>
        /// Gets a list of all the grid elements in this control's content.
        /// </summary>
        public List<Grid> GridElements
        {
            // Only direct Grid children are returned. Content must itself be a Grid, otherwise the
            // cast yields null and the loop throws.
            get
            {
                List<Grid> gridList = new List<Grid>();
                foreach (object obj in (this.Content as Grid).Children)
                {
                    if (obj is Grid)
                    {
                        Grid grd = (Grid)obj;
                        gridList.Add(grd);
                    }

                }
                return gridList;
            }
        }

        /// <summary>
        /// Build this control's content based on the currently bound controller.
        /// </summary>
        public virtual void BuildPrintData()
        {
            Grid parentGrid = this.Content as Grid;
            Grid GridSubHeader = null;
            Grid GridButtons = null;
            Grid GridHats = null;
            Grid GridAxes = null;

            // search and extract grid function main subgrid 
            foreach (object key in parentGrid.Children)
            {
                // Each Grid child of the content is one section. Its children 0 to 3 must be the
                // sub-header, buttons, hats and axes grids, in that order.
                if (key is Grid)
                {
                    Grid grd = key as Grid;
                    GridSubHeader = grd.Children[0] as Grid;
                    GridButtons = grd.Children[1] as Grid;
                    GridHats = grd.Children[2] as Grid;
                    GridAxes = grd.Children[3] as Grid;

                    // The three lists persist across sections. Graphics in a later section
                    // therefore continue the capability indexes of the earlier ones instead of
                    // restarting at zero.
                    BuildControlsText(GridButtons, ButtonsList, HidEvent.enControlType.Button);
                    BuildControlsText(GridHats, HatList, HidEvent.enControlType.Hat);
                    BuildControlsText(GridAxes, AxesList, HidEvent.enControlType.Axis);

                    // Hiding must follow the text build, because it reads HasText on each graphic.
                    HideEmptyBorderGroups(GridButtons);
                    HideEmptyBorderGroups(GridHats);
                    HideEmptyBorderGroups(GridAxes);

                    // Row trimming runs last and covers every Border, including ones just
                    // collapsed.
                    HideButtonGroupsEvents(GridButtons);
                    HideButtonGroupsEvents(GridHats);
                    HideButtonGroupsEvents(GridAxes);

                    // set header info
                    if (GridSubHeader.Children.Count > 0)
                    {
                        TextBlock tB = GridSubHeader.Children[0] as TextBlock;
                        if (tB != null)
                        {
                            tB.Text = _associatedController.Name;
                        }
                    }
                    if (GridSubHeader.Children.Count > 1)
                    {
                        TextBlock tB = GridSubHeader.Children[1] as TextBlock;
                        if (tB != null)
                        {
                            // A null info string clears the text rather than leaving earlier text
                            // in place.
                            if (_printInformation != null)
                            {
                                tB.Text = _printInformation;
                            }
                            else
                            {
                                tB.Text = "";
                            }
                        }
                    }
                }
            }
            // check for emptyness
            HasMappingData = !IsEmptyGrid(parentGrid);

            // Any Border still Visible inside a section counts as mapping data; collapsed groups
            // do not. A sheet with none is Hidden, which keeps its layout space.
            if (!HasMappingData)
                parentGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns true only when no Border directly inside any section's child grids is Visible.
        /// Every child of a section Grid is cast to Grid, so a non-Grid child there throws.
        /// </summary>
        private bool IsEmptyGrid(Grid gridBase)
        {
            bool retVal = true;
            foreach (var obj in gridBase.Children)
            {
                if (obj is Grid)
                {
                    Grid grd = obj as Grid;
                    if (grd != null)
                        foreach (Grid maingrid in grd.Children)
                        {
                            foreach (var obj2 in maingrid.Children)
                            {
                                if (obj2 is Border)
                                {
                                    Border brd = obj2 as Border;
                                    if (brd != null)
                                        if (brd.Visibility == Visibility.Visible) retVal = false;
                                }
                            }
                        }

                }
            }
            return retVal;
        }

        /// <summary>
        /// Associates a controller with this control.
        /// </summary>
        public void AssociateController(HIDController ctrl, ProjectConfig project, String printInfo = null)
        {
            _associatedController = ctrl;
            _associatedProject = project;
            _printInformation = printInfo;
            BuildPrintData();
        }

        /// <summary>
        /// Hides empty Border groups in the given main grid.
        /// </summary>
        private void HideEmptyBorderGroups(Grid mainGrid)
        {
            // A graphic without text is Hidden and keeps its space. A Border whose graphics all
            // lack text is Collapsed and gives up its space. Every child must be a Border, or the
            // foreach cast throws.
            foreach (Border b in mainGrid.Children)
            {
                if (b != null)
                {
                    StackPanel stp;
                    stp = b.Child as StackPanel;
                    if (stp != null)
                    {
                        bool hasVisibleGraphic = false;
                        foreach (PrintControlDataGraphic pcdg in stp.Children)
                        {
                            if (pcdg != null)
                            {
                                hasVisibleGraphic |= pcdg.HasText;
                                if (!pcdg.HasText)
                                {
                                    pcdg.Visibility = Visibility.Hidden;
                                }
                            }
                        }
                        if (!hasVisibleGraphic)
                        {
                            b.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fill an array of int representing visible rows.
        /// Numbers congregate to equalize the number of rows.
        /// THIS IS CALLED RECURSIVELY
        /// </summary>
        private void ReduceRows(int[] numRows, int maxTotal = defaultBorderTag)
        {
            // Each call removes one row from the largest count until the sum fits maxTotal, so
            // recursion depth equals the excess. Example with maxTotal 6: {3,2,4} becomes {3,2,3},
            // then {3,2,2}, then {2,2,2}.
            int sum = numRows.Sum();
            if (sum <= maxTotal)
                return;

            int maxVal = numRows[0];
            int maxPos = 0;

            // get maximum value. Update maxval and maxpos if value is greater or equal than actual max.
            for (int i = 1; i < numRows.Length; i++)
            {
                // Using >= sends ties to the last index, so in {3,2,3} the last entry loses a row
                // first.
                if (numRows[i] >= maxVal)
                {
                    maxVal = numRows[i];
                    maxPos = i;
                }
            }

            // reduce the max value by one, and start again if we're not done, else exit
            numRows[maxPos]--;
            ReduceRows(numRows, maxTotal);
        }

        /// <summary>
        /// Hides specific events in each control button group if the maximum visible rows number is overflow.
        /// </summary>
        private void HideButtonGroupsEvents(Grid mainGrid)
        {
            foreach (Border b in mainGrid.Children)
            {
                StackPanel stp;
                stp = b.Child as StackPanel;
                if (stp != null)
                {
                    // A lone graphic in a Border with no Tag is left untrimmed.
                    if (stp.Children.Count == 1 && b.Tag == null)
                    {
                        continue;
                    }

                    int totalRows = 0;
                    // initially get desired visible rows
                    int[] visibleRows = new int[stp.Children.Count];
                    int i = 0;
                    // Every StackPanel child must be a PrintControlDataGraphic, or the foreach
                    // cast throws.
                    foreach (PrintControlDataGraphic pcdg in stp.Children)
                    {
                        totalRows += pcdg.VisibleRowsCount;
                        visibleRows[i] = pcdg.VisibleRowsCount;
                        i++;
                    }
                    uint totalRowsReduced = 0;
                    try
                    {
                        // Tag is this Border's row limit. Null converts to 0. A non-numeric or
                        // negative value throws. Both cases fall back to defaultBorderTag.
                        totalRowsReduced = Convert.ToUInt32(b.Tag);
                    }
                    catch (Exception)
                    {
                        totalRowsReduced = defaultBorderTag;
                    }
                    // avoid zero rows
                    if (totalRowsReduced == 0)
                    {
                        totalRowsReduced = defaultBorderTag;
                    }
                    // reduce desired rows
                    if (totalRows > totalRowsReduced)
                    {
                        ReduceRows(visibleRows, (int)totalRowsReduced);
                    }
                    // apply reduction
                    for (int j = 0; j < stp.Children.Count; j++)
                    {
                        // Index j lines up with visibleRows because both walk the children in the
                        // same order.
                        PrintControlDataGraphic pcdg = stp.Children[j] as PrintControlDataGraphic;
                        if (pcdg != null)
                        {
                            pcdg.VisibleRowsCount = visibleRows[j];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the text for a specific control type.
        /// </summary>
        /// <param name="grd">Reference grid pointer</param>
        /// <param name="CtrlList">Reference control list to build our text data</param>
        /// <param name="type">Type of control</param>
        private void BuildControlsText(
            Grid grd,
            List<PrintControlDataGraphic> CtrlList,
            HidEvent.enControlType type)
        {
            // Starting at the count already collected skips graphics built for earlier sections.
            // Meanwhile i stays the overall index into the controller's capabilities.
            int iAssociated = 0;

            if (CtrlList.Count > 0)
            {
                iAssociated = CtrlList.Count;
            }

            foreach (Border bT in grd.Children)
            {
                StackPanel stackPnl;
                {
                    stackPnl = bT.Child as StackPanel;
                }
                // Each Border's child must be a StackPanel of graphics. Graphics are appended in
                // Border order, and that order fixes their capability index.
                foreach (PrintControlDataGraphic CtrlT in stackPnl.Children)
                {
                    CtrlList.Add(CtrlT);
                }
            }

            for (int i = iAssociated; i < CtrlList.Count; i++)
            {
                HidEvent tCap = null;
                HidEventList tempList = new HidEventList();
                switch (type)
                {
                    case HidEvent.enControlType.Button:
                        // Buttons are looked up through PrintOrder, so the i-th graphic shows the
                        // button named by PrintOrder[i]; hats and axes use i directly. Each source
                        // needs an entry for every graphic index.
                        tCap = _associatedController.HidCapabilitiesButtons[_associatedController.PrintOrder[i]];
                        // typeEvent is set on the controller's own capability before each Clone.
                        // The list thus gets a Down entry, then an Up entry, and the capability is
                        // left set to Up.
                        tCap.typeEvent = HidEvent.enEventType.Down;
                        tempList.Add(tCap.Clone());
                        tCap.typeEvent = HidEvent.enEventType.Up;
                        tempList.Add(tCap.Clone());
                        break;
                    case HidEvent.enControlType.Hat:
                        tCap = _associatedController.HidCapabilitiesHat[i];
                        tCap.typeEvent = HidEvent.enEventType.Down;
                        tempList.Add(tCap.Clone());
                        tCap.typeEvent = HidEvent.enEventType.Up;
                        tempList.Add(tCap.Clone());
                        break;
                    case HidEvent.enControlType.Axis:
                        tCap = _associatedController.HidCapabilitiesAxes[i];
                        tCap.typeEvent = HidEvent.enEventType.Down;
                        tempList.Add(tCap.Clone());
                        tCap.typeEvent = HidEvent.enEventType.Up;
                        tempList.Add(tCap.Clone());
                        break;
                }
                CtrlList[i].BuildPrintControlContent(tempList, _associatedProject);
            }
        }

    }
}
