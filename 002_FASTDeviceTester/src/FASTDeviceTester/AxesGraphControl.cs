/*
 * Plots a live trace of paired horizontal and vertical input values on a WPF canvas, keeping each
 * axis's history in its own circular buffer. AddHorizontalValues and AddVerticalValues both feed
 * AddValue, which writes the value at that axis's position counter. Depending on addMode, AddValue
 * then pads or holds the other axis so the two buffers stay paired slot by slot. A
 * DispatcherTimer, restarted after every vertical value, later pads whichever axis lags until both
 * counters meet. Each change invalidates the control, and OnRender maps the newest DisplayLength +
 * 1 pairs to pixels and draws them with a marker, guide lines and value labels.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace FASTDeviceTester
{
    /// <summary>
    /// Canvas composed of a graph, vertical axis and horizontal axis 
    /// </summary>
    public class AxesGraphControl : Canvas
    {      
        /// <summary>
        /// Buffer length for a vertical/horizontal axis
        /// </summary>
        public const int bufLength = 1 << 13;    // 1 << 13 = 8192
        /// <summary>
        /// Mask used to access buffer elemnts using circular indexes - buffer length - 1
        /// </summary>     
        public const int bufMask = bufLength - 1;
        
        /// <summary>
        /// Using a circular buffer in order to implement values generation at constant speed
        /// New values are added at crtPos and displayed starting at dispPos (circular indexes different from bufIndex)
        /// </summary>
        protected int _displayLength = 100;

        /// <summary>
        /// Position counters grow without wrapping, and the slot for a counter is counter &amp;
        /// bufMask; starting at bufLength puts the first write in slot 0 (8192 &amp; 8191 = 0).
        /// Each counter is the slot the next value of that axis goes into, so counter - 1 holds its
        /// newest value.
        /// </summary>
        protected int horizCrtPos = bufLength;
        protected int vertCrtPos = bufLength;
        protected int renderCrtPos = bufLength;

        /// <summary>
        /// Value range mapped onto the canvas height. OnRender divides by vertAxisMax -
        /// vertAxisMin, so the two must differ for finite coordinates, and ReInit fills the buffer
        /// with the truncated midpoint of this range.
        /// </summary>
        public double vertAxisMin;
        public double vertAxisMax;

        /// <summary>
        /// Value range mapped onto the canvas width, under the same rules as the vertical range.
        /// </summary>
        public double horizAxisMin;
        public double horizAxisMax;

        /// <summary>
        /// History of horizontal and vertical values
        /// </summary>
        protected double[] horizAxisValues;
        protected double[] vertAxisValues;

        protected bool bClear = true;
        protected bool bDrawLines = true;

        /// <summary>
        /// Scaled pixel points for the visible window, DisplayLength + 1 entries, rewritten in
        /// place on each render.
        /// </summary>
        private Point[] graphPoints;

        /// <summary>
        /// Fires every 100 ms once vertical input pauses and pads the lagging axis by one slot per
        /// tick.
        /// </summary>
        private DispatcherTimer inputSyncTimer;

        /// <summary>
        /// Chooses how AddValue treats an axis that runs ahead; a field that is never set is
        /// generate, the enum's zero value.
        /// </summary>
        public addMode_t addMode;

        private PathGeometry pathGeo = new PathGeometry();
        private PathFigure pathFig = new PathFigure();
        private PolyLineSegment myPolyLineSegment = new PolyLineSegment();
        private Pen linePenGreen = new Pen(Brushes.Green, 1.0);
        private Pen linePenRed = new Pen(Brushes.Red, 1.0);

        /// <summary>
        /// DisplayLength property gets and sets the mumber of points that will displayed
        /// </summary>
        public int DisplayLength
        {
            get { return _displayLength; }
            set 
            {
                _displayLength = value;
                // The window covers DisplayLength + 1 buffer slots, the newest included, so the
                // point array is reallocated to that size; for example, 100 gives 101 points.
                graphPoints = new Point[_displayLength + 1];
                InvalidateVisual();
            }
        }

        public bool DrawLines
        {
            get { return bDrawLines; }
            set
            {
                bDrawLines = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Method used to initialize the Graph Control.
        /// Called when setting one or more display or jumping properties.
        /// </summary>
        public AxesGraphControl()
            : base()
        {
            vertAxisValues = new double[bufLength];
            horizAxisValues = new double[bufLength];  
            graphPoints = new Point[_displayLength + 1];

            // The geometry holds one figure with one polyline segment; OnRender replaces the
            // segment's points and sets the figure's start point before drawing it.
            pathFig.Segments.Add(myPolyLineSegment);                                
            pathGeo.Figures.Add(pathFig);            
            myPolyLineSegment.Points = new PointCollection(graphPoints);
            // Starts disabled; AddVerticalValues starts it and the tick handler stops it once both
            // axes are level.
            inputSyncTimer = new DispatcherTimer();
            inputSyncTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            inputSyncTimer.IsEnabled = false;
            inputSyncTimer.Tick += new EventHandler(inputSyncTimer_Tick);
        }

        public void ReInit()
        {
            // Stops padding so no tick writes into the buffers while they are being reset.
            inputSyncTimer.Stop();
            for (int i = 0; i < horizAxisValues.Length; i++)
            {
                // Every slot gets the truncated midpoint of its range, so min 0 and max 1023 give
                // 511, and the first render places every point at the centre of the canvas.
                horizAxisValues[i] = Math.Truncate((horizAxisMin + horizAxisMax) / 2.0);
            }
            for (int i = 0; i < vertAxisValues.Length; i++)
            {
                vertAxisValues[i] = Math.Truncate((vertAxisMin + vertAxisMax) / 2.0);
            }
            // With both counters level, the timer has nothing to pad until new values arrive.
            horizCrtPos = bufLength;
            vertCrtPos = bufLength;
            bClear = true;
            InvalidateVisual();
        }

        private void inputSyncTimer_Tick(object sender, EventArgs e)
        {      
            // Equal counters mean both axes have filled the same slots, so padding is finished.
            if (horizCrtPos == vertCrtPos)
            {
                inputSyncTimer.Stop();
                return;
            }
            // The lagging axis repeats its last value with maxDistance 0 and advances one slot per
            // tick. For example, horizontal at 8200 and vertical at 8197 take three ticks to
            // level, and the fourth tick stops the timer.
            if (horizCrtPos > vertCrtPos)
            {
                AddValue((int)vertAxisValues[GetIndex(vertCrtPos - 1)],
                    ref vertAxisValues, ref vertCrtPos, ref horizAxisValues, ref horizCrtPos, 0);
            }
            else
            {
                AddValue((int)horizAxisValues[GetIndex(horizCrtPos - 1)], 
                    ref horizAxisValues, ref horizCrtPos, ref vertAxisValues, ref vertCrtPos, 1);               
            }
        }
       
        /// <summary>
        /// Called on redraw, when the graph needs to be redrawn -  Invalidate()
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            string textHoriz = "";
            string textVert = "";
            
            DrawingBrush dBr = new DrawingBrush();
            // Light gray background covering the control's full actual size.
            GeometryDrawing gr = new GeometryDrawing(Brushes.LightGray, null, new RectangleGeometry(new Rect(0,0,ActualWidth,ActualHeight)));
            dBr.Drawing = gr;
            drawingContext.DrawDrawing(gr);
            if (horizAxisValues == null || vertAxisValues == null)
            {
                return;
            }
            
            int i, idx;
            // Newest slot written by the leading axis. The window ends there and starts
            // _displayLength slots earlier, wrapping through GetIndex.
            int lastRealPos = Math.Max(horizCrtPos, vertCrtPos) - 1;
            int firstGraphPos = GetIndex(lastRealPos - _displayLength);
            // Pixels per unit of value. For example, a horizontal range of 0..1000 on a 500-pixel
            // width gives 0.5, so a value of 250 lands at x = 125.
            double horizOffsetRelative = 1.0f / (horizAxisMax - horizAxisMin) * this.ActualWidth;
            double vertOffsetRelative = 1.0f / (vertAxisMax - vertAxisMin) * this.ActualHeight;

            for (i = 0, idx = firstGraphPos; i <= _displayLength; i++, idx++)
            {
                // Masking each step lets the window wrap from slot 8191 back to slot 0.
                idx = GetIndex(idx);
                graphPoints[i].X = (horizAxisValues[idx] - horizAxisMin) * horizOffsetRelative;
                graphPoints[i].Y = (vertAxisValues[idx] - vertAxisMin) * vertOffsetRelative;
                // WPF's y axis grows downward, so subtracting from the height puts higher values
                // nearer the top.
                graphPoints[i].Y = this.ActualHeight - graphPoints[i].Y;                                       
            }
            // The raw values of the newest pair become the label text, while crtDisplayPoint is
            // the same pair in pixels.
            Point crtPoint = new Point(horizAxisValues[GetIndex(lastRealPos)], vertAxisValues[GetIndex(lastRealPos)]);
            Point crtDisplayPoint = graphPoints[_displayLength];

            textHoriz = crtPoint.X.ToString();
            textVert = crtPoint.Y.ToString();            

            pathFig.StartPoint = graphPoints[0];

            // Points mode draws each sample as a one-pixel red diagonal, while lines mode joins
            // the samples with the green polyline.
            if (!bDrawLines)
            {
                for (i = 0; i < graphPoints.Length; i++)
                {
                    drawingContext.DrawLine(new Pen(Brushes.Red, 1.0), graphPoints[i],
                        new Point(graphPoints[i].X + 1, graphPoints[i].Y + 1));
                }
            }
            else
            {
                // A new collection is built from graphPoints on each render because the array has
                // been updated in place.
                myPolyLineSegment.Points = new PointCollection(graphPoints);
                pathFig.StartPoint = graphPoints[0];
                drawingContext.DrawGeometry(null, linePenGreen, pathGeo);
            }

            drawingContext.DrawEllipse(Brushes.DarkBlue, new Pen(Brushes.DarkBlue,2.0), crtDisplayPoint, 3.0, 3.0);
            Pen pen = new Pen();
            pen.Brush = Brushes.Black;
            pen.DashStyle = DashStyles.Dash;
            // Dashed guides run from the marker to the left edge and to the bottom edge.
            drawingContext.DrawLine(pen, crtDisplayPoint, new Point(0, crtDisplayPoint.Y));
            drawingContext.DrawLine(pen, crtDisplayPoint, new Point(crtDisplayPoint.X, this.ActualHeight));

            FormattedText displayTextHoriz = new FormattedText(textHoriz, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Courier New"), 12.0, Brushes.DarkBlue);
            FormattedText displayTextVert = new FormattedText(textVert, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, new Typeface("Courier New"), 12.0, Brushes.DarkBlue);

            // Each label is centred on the marker and clamped inside the canvas; for example, a
            // 30-pixel-tall label at marker y = 5 moves from -10 to 0.
            double yPos = crtDisplayPoint.Y - displayTextVert.Height / 2;
            yPos = Math.Max(yPos, 0);
            yPos = Math.Min(yPos, this.ActualHeight - displayTextVert.Height);

            double xPos = crtDisplayPoint.X - displayTextHoriz.Width / 2;
            xPos = Math.Max(xPos, 0);
            xPos = Math.Min(xPos, this.ActualWidth - displayTextHoriz.Width);

            // The horizontal label sits 2 pixels below the canvas and the vertical label at x =
            // -40, to the left of it, so both are drawn outside the control's bounds.
            drawingContext.DrawText(displayTextHoriz, new Point(xPos, this.ActualHeight + 2));
            drawingContext.DrawText(displayTextVert, new Point(this.ActualWidth - this.ActualWidth - 40, yPos));            
         
        }

        /// <summary>
        /// Fills the given array the same way OnRender does and returns the newest raw pair along
        /// with its pixel point; the array needs at least DisplayLength + 1 entries.
        /// </summary>
        protected void GetGraphPoints(ref Point[] graphPoints, out Point crtPoint, out Point crtDisplayPoint)
        {
            int i, idx;
            int lastRealPos = Math.Max(horizCrtPos, vertCrtPos) - 1;
            int firstGraphPos = GetIndex(lastRealPos - _displayLength);
            double horizOffsetRelative = 1.0f / (horizAxisMax - horizAxisMin) * this.ActualWidth;
            double vertOffsetRelative = 1.0f / (vertAxisMax - vertAxisMin) * this.ActualHeight;

            for (i = 0, idx = firstGraphPos; i <= _displayLength; i++, idx++)
            {
                idx = GetIndex(idx);
                graphPoints[i].X = (horizAxisValues[idx] - horizAxisMin) * horizOffsetRelative;
                graphPoints[i].Y = (vertAxisValues[idx] - vertAxisMin) * vertOffsetRelative;
                graphPoints[i].Y = this.ActualHeight - graphPoints[i].Y;
            }
            crtPoint = new Point(horizAxisValues[GetIndex(lastRealPos)], vertAxisValues[GetIndex(lastRealPos)]);
            crtDisplayPoint = graphPoints[_displayLength];
        }

        /// <summary>
        /// Shapes pathfig as an open arrowhead at pt2. A 12-pixel vector from pt2 toward pt1 is
        /// rotated +22.5° for one barb; because Matrix.Rotate accumulates, the next call turns it
        /// to -22.5° for the other, giving the order barb, tip, barb. The figure's first segment
        /// must be a PolyLineSegment, and its points are replaced.
        /// </summary>
        private PathFigure CalculateArrow(PathFigure pathfig, Point pt1, Point pt2)
        {
            Matrix myRotation = new Matrix();

            Vector aux = pt1 - pt2;
            aux.Normalize();
            aux *= 12;           

            PolyLineSegment pls = pathfig.Segments[0] as PolyLineSegment;
            pls.Points.Clear();

            myRotation.Rotate(22.5);
            pathfig.StartPoint = pt2 + aux * myRotation;
            pls.Points.Add(pt2);
            myRotation.Rotate(-45.0);
            pls.Points.Add(pt2 + aux * myRotation);

            pathfig.IsClosed = false;

            return pathfig;
        }
        #region Circular buffer methods and properties

        /// <summary>
        /// Access buffer position using the circular index logic
        /// </summary>
        /// <param name="crtPos"></param>
        /// <param name="otherPos"></param>
        private void AdvancePos(ref int crtPos, ref int otherPos)
        {
            // When a counter reaches 4 * bufLength (32768), both counter fields drop by 2 *
            // bufLength, for example from 32768 to 16384. Because that is a multiple of the buffer
            // length, slots and the gap between the axes are unchanged. crtPos is passed by
            // reference to one of those two fields, so the drop applies to it as well.
            crtPos++;
            if (crtPos >= bufLength * 4) 
            { 
                horizCrtPos -= bufLength * 2;
                vertCrtPos -= bufLength * 2;
            }
        }

        /// <summary>
        /// Vertical axis current buffer position
        /// </summary>
        private int vertIndex
        {
            get { return vertCrtPos & bufMask; }
        }

        /// <summary>
        /// Horizontal axis current buffer position
        /// </summary>
        private int horizIndex
        {
            get { return horizCrtPos & bufMask; }
        }

        /// <summary>
        /// Method used to reload on nommal range (0..bufLength - 1) a value
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private int GetIndex(int pos)
        {
            // Masking works because bufLength is a power of two, and it also maps negative
            // positions; for example, -1 & 8191 = 8191.
            return (pos & bufMask);
        }

        #endregion
       
        /// <summary>
        /// Method for inserting a vertical/horizontal value in the buffer. The access to buffer elements is circular.
        /// Generation modes: 
        /// GENERATE - The displayed position is increased, and an additional element (the last element in the buffer) is introduced if one axis pauses.
        /// DISCARD - keep crt displayed position as long as two axes don't lead too far and the element to be displayed hasn't been updated
        /// </summary>
        /// <param name="val">the vertical value to be inserted in the buffer</param>
        private void AddValue(int val, ref double[] crtValues, ref int crtPos,
            ref double[] otherValues, ref int otherPos, int maxDistance)
        {                       
            // The new value always lands in this axis's current slot; whether the counter then
            // moves past it depends on the mode below.
            crtValues[GetIndex(crtPos)] = val;
            int crtOtherDistance = crtPos - otherPos;
            // This axis lags the other, so the new value also fills its slots up to the other's
            // counter, and every slot the other has written gets a partner.
            if (crtOtherDistance < 0)
            {
                for (int j = crtPos; j < otherPos; j++)
                {
                    crtValues[GetIndex(j)] = val;
                }
            }
            else
            {
                // This axis is level or ahead, so the other axis's latest value is copied into the
                // same slot to pair with the new value.
                otherValues[GetIndex(crtPos)] = otherValues[GetIndex(otherPos - 1)];
            }

            switch (addMode)
            {
                case addMode_t.generate:
                    // In generate mode, the other axis is padded with its last value until this
                    // axis leads by at most maxDistance, and then this axis advances. For example,
                    // a lead of 12 with maxDistance 10 pads two slots.
                    while (crtOtherDistance > maxDistance)
                    {
                        otherValues[GetIndex(otherPos)] = otherValues[GetIndex(otherPos - 1 )];
                        AdvancePos(ref otherPos, ref crtPos);
                        crtOtherDistance = crtPos - otherPos;
                    }
                    AdvancePos(ref crtPos, ref otherPos);
                    break;
                case addMode_t.discard:
                    // In discard mode, a lead beyond maxDistance leaves the counter in place, so
                    // the next value from this axis overwrites the same slot.
                    if (crtOtherDistance <= maxDistance)
                    {
                        AdvancePos(ref crtPos, ref otherPos);
                    }                   
                    break;
            }
            bClear = false;
            InvalidateVisual();
        }
        
        public void AddVerticalValues(FastControl.DeviceInputValue val)
        {            
            // The timer restarts after every vertical value, so padding begins only after 100 ms
            // without vertical input. Vertical may lead horizontal by up to 10 slots before
            // horizontal is padded or vertical is held.
            inputSyncTimer.Stop();
            AddValue(val.value, ref vertAxisValues, ref vertCrtPos, ref horizAxisValues,
                ref horizCrtPos, 10);
            inputSyncTimer.Start();            
        }

        public void AddHorizontalValues(FastControl.DeviceInputValue val)
        {             
            // maxDistance 0 pads vertical up to horizontal on every horizontal value in generate
            // mode, or holds horizontal in place while it leads in discard mode.
            AddValue(val.value, ref horizAxisValues, ref horizCrtPos, ref vertAxisValues,
                ref vertCrtPos, 0);
        }

        public enum addMode_t
        {
            generate = 0,
            discard = 1,
        }
    }
}
