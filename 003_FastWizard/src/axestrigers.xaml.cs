/*
 * Keeps a pair of numeric min/max selectors and a range slider showing the same axis selection.
 * Property setters write both widgets at once. User edits in a selector go through change handlers
 * that stop min from passing max and mirror the result onto the slider. Slider moves are copied
 * back to the selectors and raised again as the bubbling SliderRangeChange event. Extra
 * highlighted ranges pass straight through to the slider.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;

using FastBasic;

namespace FastWizard
{
    public partial class AxesTrigers : UserControl
    {
        public AxesTrigers()
        {
            InitializeComponent();
        }
        #region "Parameters setters and getters"

        /// <summary>
        /// Each bounds setter sets the selector limit and the slider's full extent together, so
        /// both widgets use the same scale.
        /// </summary>
        public int AxisMinValue
        {
            set
            {
                Min.ValueMin = value;
                AxisRangeSlider.RangeStart = value;
            }
            get { return Min.ValueMin; }
        }
        public int AxisMaxValue
        {
            set
            {
                Max.ValueMax = value;
                AxisRangeSlider.RangeStop = value;
            }
            get { return Max.ValueMax; }
        }
        /// <summary>
        /// Selected values go to both widgets, but getters read only the selectors.
        /// </summary>
        public int AxisMaxSelected
        {
            set
            {
                Max.Value = value;
                AxisRangeSlider.RangeStopSelected = value;
            }
            get { return Max.Value; }
        }
        public int AxisMinSelected
        {
            set
            {
                Min.Value = value;
                AxisRangeSlider.RangeStartSelected = value;
            }
            get { return Min.Value; }
        }
        #endregion

        public void SetRange(int minValue, int maxValue)
        {
            // Widens the selection to the full bounds first, so the new minimum is not checked
            // against a stale, smaller maximum: moving from 10–20 to 30–40, setting min 30
            // directly would be cut back to 20.
            AxisMinSelected = AxisMinValue;
            AxisMaxSelected = AxisMaxValue;
            AxisMinSelected = minValue;
            AxisMaxSelected = maxValue;
        }
        
        #region "Events Management"
        /// <summary>
        /// Handles user changes to minimum Numeric Up/Down control, synchronises slider minimum setting to match
        /// </summary>
        private void OnMinValueChanged(object sender, RoutedEventArgs e)
        {
            int current = (sender as ValueSelector).Value;

            // Clamps and writes the value back to the selector, so min never exceeds max; equal
            // values are allowed.
            if (current > AxisMaxSelected)
            {
                current = AxisMaxSelected;
                (sender as ValueSelector).Value = current;
            }
            AxisRangeSlider.RangeStartSelected = current;
        }

        /// <summary>
        /// Handles user changes to maximum Numeric Up/Down control, synchronises slider maximum setting to match
        /// </summary>
        private void OnMaxValueChanged(object sender, RoutedEventArgs e)
        {
            int current = (sender as ValueSelector).Value;
            if (current<AxisMinSelected)
            {
                current = AxisMinSelected;
                (sender as ValueSelector).Value = current;
            }
            AxisRangeSlider.RangeStopSelected = (sender as ValueSelector).Value;
        }

        /// <summary>
        /// Updates maximum and minimum settings in Numeric Up/Down controls to match the slider.
        /// </summary>
        private void OnSliderRangeSelectionChanged(object sender, RangeSelectionChangedEventArgs e)
        {
            // Changes before the control is loaded are ignored, so the selectors are left as they
            // are and no event is raised.
            if (!this.IsLoaded)
            {
                return;
            }
            Min.Value = (int)AxisRangeSlider.RangeStartSelected;
            Max.Value = (int)AxisRangeSlider.RangeStopSelected;

            // Raised only after both selectors are updated, so handlers reading AxisMinSelected or
            // AxisMaxSelected see the new range.
            RaiseEvent(new RoutedEventArgs(SliderRangeChangeEvent));
        }
        #endregion
        public void ClearRanges()
        {
            AxisRangeSlider.ClearRanges();
        }
        public void AddRange(int start, int stop)
        {
            // The slider takes long endpoints; widening from int loses nothing.
            AxisRangeSlider.AddRange((long)start, (long)stop);
        }
        public void SetCurrentRange(int start, int stop)
        {
            AxisRangeSlider.SetCurrentRange(start, stop);
        }

        #region "Events"
        public event RoutedEventHandler SliderRangeChange
        {
            add { this.AddHandler(SliderRangeChangeEvent, value); }
            remove { this.RemoveHandler(SliderRangeChangeEvent, value); }
        }
        /// <summary>
        /// Bubbling lets any ancestor element handle the change without subscribing to this control
        /// directly.
        /// </summary>
        public static RoutedEvent SliderRangeChangeEvent = EventManager.RegisterRoutedEvent("SliderRangeChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AxesTrigers));
        #endregion
        public void SyncRange(List<int> startList, List<int> stopList)
        {
            AxisRangeSlider.SyncRange(startList, stopList);
        }
    }
}
