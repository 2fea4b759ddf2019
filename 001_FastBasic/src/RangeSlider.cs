/*
 * Draws and drags a two-thumb range selector. Value-to-pixel mapping runs through ToX and ToValue
 * over a track inset by ThumbWidth at both ends. OnRender layers the track, the taken ranges, the
 * current range, the selection and the thumbs. A mouse press picks the nearer thumb, captures the
 * mouse and moves that thumb on each move until release. Either selected bound changing raises the
 * bubbling RangeSelectionChanged event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace FastBasic
{
    public delegate void RangeSelectionChangedEventHandler(object sender, RangeSelectionChangedEventArgs e);

    public class RangeSelectionChangedEventArgs : RoutedEventArgs
    {
        public RangeSelectionChangedEventArgs(RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
        }
    }

    /// <summary>
    /// A slider with two thumbs that select RangeStartSelected..RangeStopSelected within
    /// RangeStart..RangeStop. Ranges added with AddRange or SyncRange are drawn as taken; the
    /// current range (SetCurrentRange) is drawn apart from them.
    /// </summary>
    public class RangeSlider : Control
    {
        /// <summary>
        /// The four value properties use AffectsRender, so setting any of them repaints. Only the
        /// two selected bounds also raise RangeSelectionChanged.
        /// </summary>
        public static readonly DependencyProperty RangeStartProperty = DependencyProperty.Register("RangeStart", typeof(long), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty RangeStopProperty = DependencyProperty.Register("RangeStop", typeof(long), typeof(RangeSlider),
            new FrameworkPropertyMetadata(100L, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty RangeStartSelectedProperty = DependencyProperty.Register("RangeStartSelected", typeof(long), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0L, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectionChanged));
        public static readonly DependencyProperty RangeStopSelectedProperty = DependencyProperty.Register("RangeStopSelected", typeof(long), typeof(RangeSlider),
            new FrameworkPropertyMetadata(100L, FrameworkPropertyMetadataOptions.AffectsRender, OnSelectionChanged));

        public static readonly RoutedEvent RangeSelectionChangedEvent = EventManager.RegisterRoutedEvent("RangeSelectionChanged", RoutingStrategy.Bubble, typeof(RangeSelectionChangedEventHandler), typeof(RangeSlider));

        /// <summary>
        /// The track is inset by this width on each side, so a thumb at either end is still fully
        /// drawn.
        /// </summary>
        private const double ThumbWidth = 8;

        /// <summary>
        /// Parallel lists: index i in both makes one taken range.
        /// </summary>
        private readonly List<long> rangesStart = new List<long>();
        private readonly List<long> rangesStop = new List<long>();
        /// <summary>
        /// The current range is drawn only when currentStop is greater than currentStart.
        /// </summary>
        private long currentStart;
        private long currentStop;
        // 0: no thumb dragged, 1: start thumb, 2: stop thumb
        private int dragThumb;

        public RangeSlider()
        {
            MinHeight = 24;
            Focusable = true;
        }

        public long RangeStart
        {
            get { return (long)GetValue(RangeStartProperty); }
            set { SetValue(RangeStartProperty, value); }
        }

        public long RangeStop
        {
            get { return (long)GetValue(RangeStopProperty); }
            set { SetValue(RangeStopProperty, value); }
        }

        public long RangeStartSelected
        {
            get { return (long)GetValue(RangeStartSelectedProperty); }
            set { SetValue(RangeStartSelectedProperty, value); }
        }

        public long RangeStopSelected
        {
            get { return (long)GetValue(RangeStopSelectedProperty); }
            set { SetValue(RangeStopSelectedProperty, value); }
        }

        public event RangeSelectionChangedEventHandler RangeSelectionChanged
        {
            add { AddHandler(RangeSelectionChangedEvent, value); }
            remove { RemoveHandler(RangeSelectionChangedEvent, value); }
        }

        public void ClearRanges()
        {
            rangesStart.Clear();
            rangesStop.Clear();
            InvalidateVisual();
        }

        public void AddRange(long start, long stop)
        {
            rangesStart.Add(start);
            rangesStop.Add(stop);
            InvalidateVisual();
        }

        public void SetCurrentRange(int start, int stop)
        {
            currentStart = start;
            currentStop = stop;
            InvalidateVisual();
        }

        /// <summary>
        /// Replaces the taken ranges with the given pairs.
        /// </summary>
        public void SyncRange(List<int> startList, List<int> stopList)
        {
            rangesStart.Clear();
            rangesStop.Clear();
            // Only complete pairs are copied; extra entries in the longer list are ignored.
            for (int i = 0; i < Math.Min(startList.Count, stopList.Count); i++)
            {
                rangesStart.Add(startList[i]);
                rangesStop.Add(stopList[i]);
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Runs for every change, whether it comes from code, a binding or a thumb drag.
        /// </summary>
        private static void OnSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RangeSlider slider = (RangeSlider)d;
            slider.RaiseEvent(new RangeSelectionChangedEventArgs(RangeSelectionChangedEvent, slider));
        }

        private double TrackWidth
        {
            // Kept at least 1 so that ToValue never divides by zero on a narrow or unmeasured
            // control.
            get { return Math.Max(1, ActualWidth - 2 * ThumbWidth); }
        }

        /// <summary>
        /// Example: RangeStart 0, RangeStop 100, ActualWidth 216 gives TrackWidth 200. A value of
        /// 25 maps to 8 + 0.25*200 = 58. Values outside the range clamp to the track ends. An empty
        /// or inverted span puts everything at the left end.
        /// </summary>
        private double ToX(long value)
        {
            long span = RangeStop - RangeStart;
            if (span <= 0)
            {
                return ThumbWidth;
            }
            double ratio = (double)(value - RangeStart) / span;
            return ThumbWidth + Math.Max(0, Math.Min(1, ratio)) * TrackWidth;
        }

        private long ToValue(double x)
        {
            // Inverse of ToX with rounding: x = 58 in the example above gives 25. Clicks past
            // either end clamp to RangeStart or RangeStop.
            double ratio = Math.Max(0, Math.Min(1, (x - ThumbWidth) / TrackWidth));
            return RangeStart + (long)Math.Round(ratio * (RangeStop - RangeStart));
        }

        protected override void OnRender(DrawingContext dc)
        {
            double height = ActualHeight;
            double trackTop = height / 2 - 3;
            Rect track = new Rect(ThumbWidth, trackTop, TrackWidth, 6);

            // A transparent fill over the whole area makes clicks anywhere hit the control, not
            // just on painted parts.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, height));
            dc.DrawRectangle(Brushes.LightGray, new Pen(Brushes.Gray, 1), track);

            // The order of the draws sets the layering: taken ranges, then the current range over
            // them, then the selection on top.
            for (int i = 0; i < rangesStart.Count; i++)
            {
                dc.DrawRectangle(Brushes.IndianRed, null, SpanRect(rangesStart[i], rangesStop[i], trackTop));
            }
            if (currentStop > currentStart)
            {
                dc.DrawRectangle(Brushes.LightGreen, null, SpanRect(currentStart, currentStop, trackTop));
            }
            // The selection starts 1 pixel lower, so the edge of a range beneath it stays visible.
            dc.DrawRectangle(IsEnabled ? Brushes.SteelBlue : Brushes.DarkGray, null, SpanRect(RangeStartSelected, RangeStopSelected, trackTop + 1));

            DrawThumb(dc, ToX(RangeStartSelected), height);
            DrawThumb(dc, ToX(RangeStopSelected), height);
        }

        private Rect SpanRect(long start, long stop, double top)
        {
            double x1 = ToX(Math.Min(start, stop));
            double x2 = ToX(Math.Max(start, stop));
            // The bottom always lines up with the track's bottom, ActualHeight/2 + 3. A width of
            // at least 1 keeps a zero-length range visible.
            return new Rect(x1, top, Math.Max(1, x2 - x1), ActualHeight / 2 + 3 - top);
        }

        private static void DrawThumb(DrawingContext dc, double x, double height)
        {
            // The thumb is centred on x and spans the height minus 2 pixels at the top and bottom.
            dc.DrawRectangle(Brushes.WhiteSmoke, new Pen(Brushes.DimGray, 1), new Rect(x - ThumbWidth / 2, 2, ThumbWidth, Math.Max(1, height - 4)));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            double x = e.GetPosition(this).X;
            // The nearer thumb is taken; between two thumbs on the same spot, the side of the click
            // decides.
            double toStart = Math.Abs(x - ToX(RangeStartSelected));
            double toStop = Math.Abs(x - ToX(RangeStopSelected));
            // When both thumbs share one spot, a click left of them takes the start thumb and a
            // click right takes the stop thumb, so they can be pulled apart.
            dragThumb = toStart < toStop || (toStart == toStop && x < ToX(RangeStartSelected)) ? 1 : 2;
            // Capturing keeps the drag going when the pointer leaves the control.
            CaptureMouse();
            // The chosen thumb jumps to the click at once, before any movement.
            MoveThumb(x);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragThumb != 0 && IsMouseCaptured)
            {
                MoveThumb(e.GetPosition(this).X);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            dragThumb = 0;
            ReleaseMouseCapture();
        }

        private void MoveThumb(double x)
        {
            long value = ToValue(x);
            if (dragThumb == 1)
            {
                // Each thumb is clamped against the other, so RangeStartSelected never passes
                // RangeStopSelected while dragging.
                RangeStartSelected = Math.Min(value, RangeStopSelected);
            }
            else if (dragThumb == 2)
            {
                RangeStopSelected = Math.Max(value, RangeStartSelected);
            }
        }
    }
}
