/*
 * Runs a window that plots one chosen hardware HID axis against one chosen virtual HID axis. The
 * owner fills the two combo boxes through SetInputAxisList and SetOutputAxisList, with each entry
 * an InputPair of device and capability. It then passes each incoming reading to AddInputValues,
 * which forwards it to AxesGraph as a horizontal or vertical value while the start button is
 * checked. Picking an axis copies its value range onto the graph and clears it. Closing only hides
 * the window, and ReInit restores the placeholders and resets the graph.
 */
using System;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Threading;
using WPF = System.Windows.Input;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.Printing;


namespace FASTDeviceTester
{
    public partial class GraphGenerator : Window
    {
        /// <summary>
        /// Must be set to true before Close for the window to be destroyed; while it is false,
        /// OnClosing hides the window and cancels the close.
        /// </summary>
        public bool bReallyClose = false;

        ObservableCollection<KeyValuePair<int, int>> data = new ObservableCollection<KeyValuePair<int, int>>();
        List<int> _inputAxeValues = new List<int>();
        List<int> _outputAxeValues = new List<int>();

        /// <summary>
        /// Binds a capability to the device control that reports it, so the same axis on two
        /// devices stays distinct both in the combo boxes and in matching.
        /// </summary>
        protected class InputPair : IEquatable<InputPair>
        {
            public HidDeviceControl dev;
            public FastControl.DeviceCapability input;

            public InputPair(HidDeviceControl dev, FastControl.DeviceCapability input)
            {
                this.dev = dev;
                this.input = input;
            }
            public bool MatchDevice(HidDeviceControl dev)
            {
                return this.dev.Equals(dev);
            }

            public bool MatchInput(FastControl.DeviceCapability input)
            {
                return this.input.Equals(input);
            }

            /// <summary>
            /// A reading matches only when both the device and the entry compare equal, which
            /// AddInputValues relies on to send a value to exactly one axis.
            /// </summary>
            public bool MatchPair(HidDeviceControl dev, FastControl.DeviceHidEntry input)
            {
                return this.dev.Equals(dev) && this.input.Equals(input);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            public bool Equals(InputPair other)
            {
                return this.MatchPair(other.dev, other.input);
            }
            public override bool Equals(object obj)
            {
                // With null, object.Equals(null) is called, which returns false.
                if (null == obj)
                    return base.Equals(obj);
                if (!(obj is InputPair))
                    return false;
                return Equals(obj as InputPair);
            }
            public override string ToString()
            {
                return this.dev.ToString() + " - " + this.input.ToString();
            }
        }

        public GraphGenerator()
        {
            InitializeComponent();
            // Bounds and start for the points selector, whose value becomes AxesGraph.DisplayLength.
            PointsNmbrSelector.ValueMin = 1;
            // The selector range is 1 to 8100 points, and its start value is read from the graph's
            // current DisplayLength.
            PointsNmbrSelector.ValueMax = 8100;
            PointsNmbrSelector.Value = AxesGraph.DisplayLength;

            ReInit();
        }
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (!bReallyClose)
            {
                // Hiding keeps the window and its selections alive so the owner can show it again.
                this.Hide();
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
            base.OnClosing(e);
        }
        public void AddInputValues(HidDeviceControl dev, FastControl.DeviceInputValue val)
        {
            // Readings are ignored while either combo still holds a placeholder string instead of
            // an InputPair.
            if (!(InputAxeCombo.SelectedItem is InputPair) ||
                !(OutputAxeCombo.SelectedItem is InputPair))
                return;

            // Only an explicit false stops here; a null IsChecked lets the reading through.
            if (StartGraphBtn.IsChecked == false)
                return;

            // The input axis is tested first, so if both combos hold the same pair the value goes
            // only to the horizontal axis.
            if ((InputAxeCombo.SelectedItem as InputPair).MatchPair(dev, val))
                AxesGraph.AddHorizontalValues(val);
            else if ((OutputAxeCombo.SelectedItem as InputPair).MatchPair(dev, val))
            {
                AxesGraph.AddVerticalValues(val);
            }
        }
        public void ReInit()
        {
            // Clearing drops all pairs, so the owner must call SetInputAxisList and
            // SetOutputAxisList again after this.
            InputAxeCombo.Items.Clear();
            OutputAxeCombo.Items.Clear();

            // The placeholders sit at index 0 and are selected, which keeps AddInputValues
            // inactive until real axes are chosen.
            InputAxeCombo.Items.Add("Select Hardware HID axis");
            InputAxeCombo.SelectedIndex = 0;
            OutputAxeCombo.Items.Add("Select Virtual HID axis");
            OutputAxeCombo.SelectedIndex = 0;
            StartGraphBtn.IsChecked = false;

            AxesGraph.ReInit();
        }
        public void SetInputAxisList(HidDeviceControl dev, List<FastControl.DeviceCapability> capab)
        {
            foreach (FastControl.DeviceCapability entry in capab)
            {
                var p = new InputPair(dev, entry);
                InputAxeCombo.Items.Add(p);
            }
        }
        public void SetOutputAxisList(HidDeviceControl dev, List<FastControl.DeviceCapability> capab)
        {
            foreach (FastControl.DeviceCapability entry in capab)
            {
                var p = new InputPair(dev, entry);
                OutputAxeCombo.Items.Add(p);
            }
        }

        private void OnBnClickedStartGraph(object sender, RoutedEventArgs e)
        {
        }

        #region selection controls
        private void OnSelComboInputAxeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(InputAxeCombo.SelectedItem is InputPair))
                return;

            InputPair p = InputAxeCombo.SelectedItem as InputPair;

            // The capability's ValueMin and ValueMax are cast to int, so a range such as 0 to 1023
            // becomes both the label text and the horizontal axis bounds.
            int d_min = (int)p.input.ValueMin;
            int d_max = (int)p.input.ValueMax;

            horizMinText.Text = d_min.ToString();
            horizMaxText.Text = d_max.ToString();

            AxesGraph.horizAxisMin = d_min;
            AxesGraph.horizAxisMax = d_max;

            // Points plotted against the old range are discarded by reinitialising the graph.
            AxesGraph.ReInit();
        }
        private void OnSelComboOutputAxeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(OutputAxeCombo.SelectedItem is InputPair))
                return;

            InputPair p = OutputAxeCombo.SelectedItem as InputPair;

            int d_min = (int)p.input.ValueMin;
            int d_max = (int)p.input.ValueMax;

            vertMinText.Text = d_min.ToString();
            vertMaxText.Text = d_max.ToString();            

            AxesGraph.vertAxisMin = d_min;
            AxesGraph.vertAxisMax = d_max;

            AxesGraph.ReInit();
        }
        #endregion

        #region action buttons
        private void OnBnClickedClear(object sender, RoutedEventArgs e)
        {
            AxesGraph.ReInit();
        }
        private void OnPointsSelectorValueChanged(object sender, RoutedEventArgs e)
        {
            AxesGraph.DisplayLength = PointsNmbrSelector.Value;
        }

        // Prints the Graph.
        //http://msdn.microsoft.com/en-us/library/ms747158(v=vs.110).aspx
        private void OnBnclickedPrintGraph(object sender, RoutedEventArgs e)
        {
            Grid grid = new Grid();
            grid = GraphGrid;

            // Create a PrintDialog
            PrintDialog printDlg = new PrintDialog();

            // Print only if the user confirms the dialog
            if (printDlg.ShowDialog() == true)
            {
                // Get the capabilities of the selected printer
                PrintCapabilities capabilities = printDlg.PrintQueue.GetPrintCapabilities(printDlg.PrintTicket);

                // Get the scale of the print wrt to screen of WPF visual
                System.Windows.Media.Transform originalTransform = grid.RenderTransform;
                // Fits the grid into the printable area while keeping its aspect ratio: for a
                // 720×960 area and a 900×600 grid, min(0.8, 1.6) gives 0.8, and the 5% cut below
                // leaves 0.76.
                double scale = Math.Min(capabilities.PageImageableArea.ExtentWidth / grid.ActualWidth, capabilities.PageImageableArea.ExtentHeight / grid.ActualHeight);
                scale -= (scale * 0.05);    //reduce size to avoid clipping
                grid.RenderTransform = new ScaleTransform(scale, scale);

                // Keep the current size of the grid
                Size sz = new Size(grid.ActualWidth, grid.ActualHeight);
                // Update the layout of the visual to the printer page size
                Size pageSize = new Size(capabilities.PageImageableArea.ExtentWidth, capabilities.PageImageableArea.ExtentHeight);
                // Lays out the grid at the page's imageable size and origin before PrintVisual, so
                // the printed visual uses the page geometry instead of the window's.
                grid.Measure(pageSize);
                grid.Arrange(new Rect(new Point(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight), pageSize));

                // Print the grid (on graph)
                printDlg.PrintVisual(grid, "Test Graph");

                // Restore the transform and layout used on screen
                grid.RenderTransform = originalTransform;
                // Measuring and arranging again at the saved on-screen size puts the grid back
                // into the window after printing.
                grid.Measure(sz);
                grid.Arrange(new Rect(new Point(0, 0), sz));
            }
        }
        private void OnBnClikedClose(object sender, RoutedEventArgs e)
        {
            // Puts back any placeholder removed when a dropdown opened, and selects it so
            // AddInputValues ignores readings until a new pair is picked.
            if (!InputAxeCombo.Items.Contains("Select Hardware HID axis"))
            {
                InputAxeCombo.Items.Insert(0, "Select Hardware HID axis");
                InputAxeCombo.SelectedIndex = 0;
            }
            if (!OutputAxeCombo.Items.Contains("Select Virtual HID axis"))
            {
                OutputAxeCombo.Items.Insert(0, "Select Virtual HID axis");
                OutputAxeCombo.SelectedIndex = 0;
            }
            // This goes through OnClosing, so unless bReallyClose is set the window is only
            // hidden.
            this.Close();
        }
        #endregion

        #region options
        private void OnBnClickedCheckLinePlot(object sender, RoutedEventArgs e)
        {
            if (CheckLinePlot.IsChecked == true)
                AxesGraph.DrawLines = true;
            else
                AxesGraph.DrawLines = false;
        }
        private void OnInputComboDropDownOpened(object sender, EventArgs e)
        {
            // Whenever the list opens, a leading placeholder is removed so only InputPair entries
            // can be picked; with a pair already at index 0, or an empty list, nothing happens.
            if (InputAxeCombo.Items.Count > 0 && !(InputAxeCombo.Items[0] is InputPair))
                InputAxeCombo.Items.RemoveAt(0);

        }
        private void OnOutputComboDropDownOpened(object sender, EventArgs e)
        {
            if (OutputAxeCombo.Items.Count > 0 && !(OutputAxeCombo.Items[0] is InputPair))
                OutputAxeCombo.Items.RemoveAt(0);
        }

#endregion
    }
}
