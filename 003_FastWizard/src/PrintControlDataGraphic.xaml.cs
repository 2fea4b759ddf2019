/*
 * Fills a print card with the commands mapped to a pair of input events, one row per control layer
 * with a press cell and a release cell. BuildPrintControlContent writes each command into the row
 * whose layer key matches exactly, then HideControlLayers hides empty cells, cells of later layers
 * whose key bits are covered by a filled layer, and rows left with no visible cell.
 * VisibleRowsCount lets a caller cut the visible rows and show the trim marker. A listener on
 * ActualWidth keeps the card within its enclosing border's width bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;


namespace FastWizard
{
    /// <summary>
    /// Interaction logic for PrintControlDataGraphic.xaml
    /// </summary>
    public partial class PrintControlDataGraphic : PrintControlDataBase
    {
        /// <summary>
        /// Fallback bounds, used when the enclosing border's MinWidth or MaxWidth is zero, NaN or
        /// infinite.
        /// </summary>
        protected const double defaultMinWidth = 80.0;
        protected const double defaultMaxWidth = 180.0;


        /// <summary>
        /// While true, a covered later layer's cell is hidden even when it holds text.
        /// </summary>
        bool skipSublayers = true;

        public PrintControlDataGraphic()        
        {
            InitializeComponent();
            // The trim marker stays hidden until the VisibleRowsCount setter removes rows.
            GridTrimm.Visibility = Visibility.Hidden;
            // CheckSize runs again on every change of the rendered width.
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(PrintControlDataGraphic.ActualWidthProperty, typeof(PrintControlBase))
                .AddValueChanged(this, (a, b) =>
                {
                    CheckSize();
                }
                );
            InitBaseControl();
        }



        /// <summary>
        /// Acts only when the control sits in a StackPanel inside a Border; otherwise it returns
        /// and changes nothing.
        /// </summary>
        protected void CheckSize()
        {
            StackPanel pDocPanel = this.Parent as StackPanel;
            if (pDocPanel == null)
                return;
            Border brdDocField = pDocPanel.Parent as Border;
            if (brdDocField == null)
                return;

            // Border thickness is taken off so the bounds fit the content area, e.g. MinWidth 100
            // with borders of 2 and 2 gives 96.
            double sizeBorders = brdDocField.BorderThickness.Left + brdDocField.BorderThickness.Right;            

            double bndMin = brdDocField.MinWidth;
            if (bndMin == 0 || double.IsNaN(bndMin) || double.IsInfinity(bndMin))
                bndMin = defaultMinWidth;
            else
                bndMin -= sizeBorders;


            double bndMax = brdDocField.MaxWidth;
            if (bndMax == 0 || double.IsNaN(bndMax) || double.IsInfinity(bndMax))
                bndMax = defaultMaxWidth;
            else
                bndMax -= sizeBorders;

            // A card no wider than the minimum is pinned to it; a wider one is capped at the
            // maximum.
            if (this.ActualWidth <= bndMin)
            {
                // Neither limit is cleared by this method, so limits set on earlier width changes
                // stay in place.
                this.MinWidth = bndMin;
            }
            else
            {
                this.MaxWidth = bndMax;
            }
                
        }

        private void PrintControlDataGraphic_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        
        /// <summary>
        /// Builds a new list on each call; every GridLayers child is expected to be a Grid, or the
        /// foreach cast throws.
        /// </summary>
        public List<FrameworkElement> VisibleRows
        {
            get
            {
                
                List<FrameworkElement> lv = new List<FrameworkElement>();
                foreach(Grid gr in GridLayers.Children)
                {
                    if (gr.Visibility == Visibility.Visible)
                        lv.Add(gr);
                }
                return lv;
            }
        }

        public int VisibleRowsCount
        {
            get
            {
                int i=0;
                for (int k = 0; k < GridLayers.Children.Count;k++ )
                {
                    if (GridLayers.Children[k].Visibility == Visibility.Visible)
                        i++;
                }
                return i;
            }
            set
            {
                // Keeps the first value visible rows and hides the rest, e.g. 5 visible and value
                // 3 hides rows 3 and 4; a larger value changes nothing and never re-shows rows.
                List<FrameworkElement> lv = VisibleRows;
                if (lv.Count <= value)
                    return;
                for (int i = value; i < lv.Count; i++)
                {
                    lv[i].Visibility = Visibility.Hidden;
                    
                }
                GridTrimm.Visibility = Visibility.Visible;
            }
        }



        /// <summary>
        /// typeIndex picks the column, 0 for press and 1 for release. GridLayers is expected to
        /// hold one Grid per ControlLayers entry, each with a second child Grid of Borders that
        /// wrap TextBlocks.
        /// </summary>
        protected void HideControlLayersEventType(int typeIndex)
        {           
            for (int i = 0; i < ControlLayers.Length; i++)
            {   
                Grid g = GridLayers.Children[i] as Grid;
                
                Border b = ((g.Children[1] as Grid).Children[typeIndex] as Border);
                if (string.IsNullOrEmpty((b.Child as TextBlock).Text))
                {
                    b.Visibility = Visibility.Hidden;
                }
                else
                {
                    for (int j = i + 1; j < ControlLayers.Length; j++)
                    {
                        // Later layer j is covered when all its key bits are in layer i's key,
                        // e.g. 0b0110 covers 0b0100 and 0b0010.
                        if ((ControlLayers[i].Key & ControlLayers[j].Key) == ControlLayers[j].Key)
                        {
                            Border bc = ((GridLayers.Children[j] as Grid).Children[1] as Grid).Children[typeIndex] as Border;
                            if (string.IsNullOrEmpty((bc.Child as TextBlock).Text) || skipSublayers)
                            {
                                bc.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
            }
        }

        protected void HideControlLayers()
        {
            // Both columns must be handled first, because a row is hidden only when neither of its
            // cells is still visible.
            HideControlLayersEventType(0);
            HideControlLayersEventType(1);
            foreach (Grid g in (GridLayers.Children))
            {
                if (((g.Children[1] as Grid).Children[0].Visibility) != Visibility.Visible
                    && ((g.Children[1] as Grid).Children[1].Visibility) != Visibility.Visible)
                {
                    g.Visibility = Visibility.Hidden;
                }
            }

        }
        
        

        public void BuildPrintControlContent(HidEventList evList, ProjectConfig project)
        {
            bool isMultiMacro = false;
            // Expects at least two events in evList. Prefixes are kept only when both of the first
            // two events have commands.
            if (project.EventMapping[evList[0]].Count > 0 && project.EventMapping[evList[1]].Count > 0)
            {
                isMultiMacro = true;
            }
            else
            {
                isMultiMacro = false;
            }

            foreach (HidEvent ev in evList)
            {
                // The name is overwritten for each event, so the last event's name is shown.
                TextControlName.Text = ev.ToString();

                List<HidCommand>[] comEv = new List<HidCommand>[ControlLayers.Length];
                for (int j = 0; j < comEv.Length; j++)
                {
                    comEv[j] = new List<HidCommand>();
                }
                

                foreach (HidCommand com in project.EventMapping[ev])
                {
                    HasText = true;

                    for (int i = 0; i < ControlLayers.Length; i++)
                    {
                        // Placement needs exact key equality; the subset relation matters only
                        // when hiding.
                        if (com.Layers.Key == ControlLayers[i].Key)
                        {
                            int typeIndex;
                            string prefix;
                            if (ev.typeEvent == HidEvent.enEventType.Down)
                            {
                                typeIndex = 0;
                                prefix = "P: ";
                            }
                            else
                            {
                                typeIndex = 1;
                                prefix = "R: ";
                            }
                            TextBlock tb = (((GridLayers.Children[i] as Grid).Children[1] as Grid).Children[typeIndex] as Border).Child as TextBlock;
                            // Only the first command for a layer and event type is shown; later
                            // matches are dropped.
                            if (string.IsNullOrEmpty(tb.Text))
                            {
                                if (!isMultiMacro)
                                    prefix = "";
                                tb.Text = prefix + com.ToString();
                            }
                        }
                    }
                }
                
            }
            // Runs after all events are written, so hiding sees the final texts.
            HideControlLayers();

        }
    }
}
