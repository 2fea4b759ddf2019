/*
 * Fills a printable table for one control, where each layer row has a press cell and a release
 * cell, by appending each mapped command's text to the cell for its layer and event direction. The
 * constructor gathers the rows and cells in a fixed order. BuildPrintControlContent then writes
 * the text and calls HideControlLayers, which collapses empty rows and then either hides the whole
 * control or calls HideShiftRows to collapse group rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace FastWizard
{
    public partial class PrintControlDataTable : PrintControlDataBase
    {
        public PrintControlDataTable()
        {
            InitializeComponent();

            //Init Border List
            Grid[] listGrids = { Grid_IOUMD, Grid_I, Grid_O, Grid_U, Grid_M, Grid_D, Grid_IU, Grid_IM, Grid_ID, Grid_OU, Grid_OM, Grid_OD };
            // Each grid's position here is its row index j, which BuildPrintControlContent pairs
            // with ControlLayers[j], so the two orders must agree.
            ListLayerGrids = new List<Grid>(listGrids);          
            ListPressBorders = new List<Border>();
            ListReleaseBorders = new List<Border>();
            foreach (Grid listGrid in listGrids)
            {
                // Each layer grid's second child must be a Grid holding the press Border first and
                // the release Border second, or these casts and indexes fail.
                ListPressBorders.Add((listGrid.Children[1] as Grid).Children[0] as Border);
                ListReleaseBorders.Add((listGrid.Children[1] as Grid).Children[1] as Border);
            }

            //Set Generic Collection
            ListBorders[0] = ListPressBorders;
            // Index 0 holds press cells and index 1 holds release cells, matching indexBorder in
            // BuildPrintControlContent.
            ListBorders[1] = ListReleaseBorders;

            InitBaseControl();
        }

        /// <summary>
        /// The Visible LayerRows
        /// </summary>
        public List<FrameworkElement> VisibleRows
        {
            get
            {
                List<FrameworkElement> list = new List<FrameworkElement>();
                // Builds a new list on each call, in the constructor's row order, leaving out rows
                // that HideControlLayers collapsed.
                foreach(Grid grid in ListLayerGrids)
                {
                    if (grid.Visibility == Visibility.Visible)
                        list.Add(grid);
                }
                return list;
            }
        }

        /// <summary>
        /// Build the control for the selected event
        /// </summary>
        public void BuildPrintControlContent(HidEventList evList, ProjectConfig project)
        {
            TextBlock textBlock;
            int indexBorder;
            int j;
            foreach (HidEvent ev in evList)
            {
                // This is set once per event, so with several events the name left showing is the
                // last one's.
                TextControlName.Text = ev.ToString();

                List<HidCommand> cmdList = project.EventMapping[ev];

                foreach (HidCommand cmd in cmdList)
                {
                    //The current row to fill with text
                    for (j = 0; j < ControlLayers.Length; j++)
                    {
                        // A command is written into each row whose layer key equals its own; a
                        // command matching no key adds no text.
                        if (cmd.Layers.Key == ControlLayers[j].Key)
                        {
                            //select Press or Release
                            if (ev.typeEvent == HidEvent.enEventType.Down)
                                indexBorder = 0;
                            else
                                indexBorder = 1;

                            //Get the Textblock of the current border
                            textBlock = GetTextElement(ListBorders[indexBorder][j]);

                            // Puts several commands in one cell on separate lines, so a cell
                            // holding "A" becomes "A\nB".
                            if (!String.IsNullOrEmpty(textBlock.Text))
                                textBlock.Text += "\n";

                            textBlock.Text += cmd.NameAppendedData + cmd.ToString();

                            //Add [Axmap1] Text
                            if (ev.typeControl == HidEvent.enControlType.Axis)
                            {
                                // Only axis controls get a suffix: Axmap1 commands get the marker
                                // and others get their trigger range.
                                if (cmd.IsAxmap1Command)                                
                                    textBlock.Text += "  [Axmap1]";
                                else
                                textBlock.Text += "  " + cmd.triggerRange.ToString();
                            }
                        }
                    }
                }
            }

            //Hide empty layer rows
            HideControlLayers();
        }

        /// <summary>
        /// Hide rows without texts
        /// </summary>
        protected void HideControlLayers()
        {
            for (int i = 0; i < ListLayerGrids.Count; i++)
            {
                // A row collapses only when both of its cells are empty. HasText is set here but
                // never reset, so a true value from earlier stays true.
                if (String.IsNullOrEmpty(GetText(ListPressBorders[i])) && String.IsNullOrEmpty(GetText(ListReleaseBorders[i])))
                    ListLayerGrids[i].Visibility = Visibility.Collapsed;
                else
                {
                    HasText = true;
                }
            }

            //Hide the whole control if no text inside
            if (!HasText)
                this.Visibility = Visibility.Collapsed;
            else
                HideShiftRows();
        }

        /// <summary>
        /// Hide Shiftevent rows whose layer rows are all hidden
        /// </summary>
        protected void HideShiftRows()
        {
            Grid[] listGrid = { GridShift_IOUMD, GridShift_IUMD, GridShift_OUMD, GridShift_IO, GridShift_I, GridShift_O };
            // Row i lists the layer grids behind group row listGrid[i], with null filling unused
            // slots. For example, if Grid_U and Grid_D are collapsed but Grid_M is visible, row 3
            // keeps GridShift_IO visible.
            Grid[,] listControlTable =
            {
                { Grid_IOUMD, null, null },
          { Grid_I, null, null },
          { Grid_O, null, null },
          { Grid_U, Grid_M, Grid_D },
          { Grid_IU, Grid_IM, Grid_ID },
          { Grid_OU, Grid_OM, Grid_OD }
            };

            for (int i = 0; i < listGrid.Length; i++)
            {
                //Select Visiblity
                Visibility grpVisiblity = Visibility.Collapsed;
                for (int j = 0; j < listControlTable.GetLength(1); j++)
                {
                    // Null slots are skipped. The first visible grid ends the search, and if no
                    // grid in the row is visible, the group row collapses.
                    if (listControlTable[i, j] != null)
                    {
                        if (listControlTable[i, j].Visibility == Visibility.Visible)
                        {
                            grpVisiblity = Visibility.Visible;
                            break;
                        }
                    }
                }

                //Set Visibility of the group row
                listGrid[i].Visibility = grpVisiblity;
            }
        }
    }
}
