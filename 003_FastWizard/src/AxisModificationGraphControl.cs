/*
 * Draws an axis response curve on a WPF Canvas. Each UpdateGraph overload samples evenly spaced
 * inputs from -1 to 1, maps each through a transfer function, optionally negates the result,
 * stores it in shape and calls InvalidateVisual. OnRender then draws a grid, optional center
 * lines, an optional marker and the stored shape as a polyline. The first overload uses deadzone
 * with trim, curve and zoom. The second fits a quadratic through one input/output pair.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System;

namespace FastWizard
{
    public class AxisModificationGraphControl : Canvas
    {
        // Constant theme colors
        protected readonly Brush GraphBrush = (Brush)new BrushConverter().ConvertFromString("#ef8700");
        protected readonly Brush GridBrush = (Brush)new BrushConverter().ConvertFromString("#B3B3B3");
        protected readonly Brush PointBrush = (Brush)new BrushConverter().ConvertFromString("#ef8700");

        /// <summary>
        /// OnRender maps min to the bottom edge and max to the top edge, so shape values outside
        /// this range are drawn outside the control.
        /// </summary>
        public double min = -1;
        public double max = 1;
        /// <summary>
        /// The array length sets the number of samples; with 128 the input step is 2/127, about
        /// 0.01575.
        /// </summary>
        public double[] shape = new double[128];

        public bool DrawCenterLines
        {
            get { return _bDrawCenterLines; }
            set { _bDrawCenterLines = value; }
        }

        protected bool _bDrawCenterLines = true;
        private bool _bDrawJPoint;
        Point JCurvePoint = new Point();

        public void UpdateGraph(float lower, float center, float upper, float trim, float curve, float zoom, bool AxisIsReverse)
        {
            // The loop stops at whichever comes first, x passing 1 or the array filling up, so
            // accumulated float error cannot write past the end.
            float consth = 2.0f / (shape.Length - 1);
            float x;
            int i;
            float[] linearshape = new float[shape.Length];
            i = 0;
            for (x = -1; x <= 1 && i < shape.Length; i++)
            {
                linearshape[i] = x;
                x += consth;
            }
            for (i = 0; i < linearshape.Length; i++)
            {
                shape[i] = deadzone(linearshape[i], lower, center, upper, trim, curve, zoom);
            }
            // Negating every sample mirrors the curve about the horizontal center line.
            if (AxisIsReverse)
            {
                for (i = 0; i < shape.Length; i++)
                {
                    shape[i] = -shape[i];
                }
            }
            // Only schedules OnRender; the curve is drawn on the next render pass from the shape
            // just filled.
            InvalidateVisual();
        }

        public void UpdateGraph(float In, float Out, bool AxisIsReverse, bool bDrawPoint = false)
        {
            // OnRender places the marker at (X*width, (1-Y)*height), so In and Out are plotted as
            // fractions of the control size.
            _bDrawJPoint = bDrawPoint;
	        if (bDrawPoint) {
		        JCurvePoint.X = In;
		        JCurvePoint.Y = Out;
	        }

	        In *= 100;
	        Out *= 100;

	        if ( AxisIsReverse ) {
		        Out = 100-Out;
	        }

	        // Example: In=0.5, Out=0.25 gives In=50, Out=25 and curve = 50*25/(50*-50) = -0.5.
	        var curve = 50 * (In-Out) / ( In * (In-100));

            float consth = 2.0f / (shape.Length - 1);
            float x;
            int i;
            float[] linearshape = new float[shape.Length];
            i = 0;
            for (x = -1; x <= 1 && i < shape.Length; i++)
            {
                linearshape[i] = x;
                x += consth;
            }
            for (i = 0; i < linearshape.Length; i++)
            {
                // y = -curve*x*x + x + curve always gives -1 at x=-1 and 1 at x=1, and curve at
                // x=0, so only the bend changes.
                shape[i] = DrawJCurvePoint(linearshape[i], -curve, 1, curve);
            }
            if (AxisIsReverse)
            {
                for (i = 0; i < shape.Length; i++)
                {
                    shape[i] = -shape[i];
                }
            }
            InvalidateVisual();
        }

        public static float deadzone(float x, float lower, float center, float upper, float trim, float curve, float zoom)
        {
            // The outer saturation points come from lower and upper: lower=0 gives -1 (no
            // saturation), lower=0.1 gives -0.8; likewise upper=0.1 gives lower2 = 0.8. Inputs
            // between -center and center become 0.
            float upper2 = lower + lower - 1;
            float lower2 = 1 - upper - upper;
            float center2 = center;
            float center1 = -center2;

            if (x < upper2)
            {
                x = -1;
            }
            else if (x < center1)
            {
                if (curve == 0)
                {
                    // Exact zero uses the linear ramp, which avoids the 0/0 that the exponential
                    // form would give.
                    x = (x - center1) / (center1 - upper2);
                }
                else
                {
                    // Gives 0 at x=center1 and exactly -1 at x=upper2, so the curved segment joins
                    // both neighbouring regions.
                    x = (float)((1.0 - Math.Exp((center1 - x) * curve)) / (Math.Exp((center1 - upper2) * curve) - 1.0));
                }
            }
            else if (x < center2)
            {
                x = 0;
            }
            else if (x < lower2)
            {
                // Curves close to zero use the linear ramp, so the exponential denominator never
                // comes near zero here.
                if (Math.Abs(curve) < 0.01)
                {
                    x = (x - center2) / (lower2 - center2);
                }
                else
                {
                    // Rises from 0 at center2 to 1 at lower2. Positive curve bends it one way and
                    // negative curve the other.
                    x = (float)((Math.Exp(((x - center2) * curve)) - 1.0) / (Math.Exp((lower2 - center2) * curve) - 1.0));
                }

            }
            else
            {
                x = 1;
            }
            x += trim; //trim
            // Trim is added before zoom, so it is scaled as well. For example, zoom=2 multiplies
            // by about 1.988, and the result is then clamped to [-1, 1].
            x = (float)Math.Pow(1.41, zoom) * x; //zoom
            if (x < -1)
            {
                x = -1;
            }
            else if (x > 1)
            {
                x = 1;
            }
            return x;
        }

        /// <summary>
        /// Evaluates the quadratic and clamps the result to [-1, 1], the same range deadzone
        /// returns.
        /// </summary>
        public static float DrawJCurvePoint(float x, float a, float b, float c)
        {
            float y = a*x*x+b*x+c;
            if (y < -1)
            {
                y = -1;
            }
            else if (y > 1)
            {
                y = 1;
            }
            return y;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // draw background and lines
            base.OnRender(drawingContext);
            double width = ActualWidth;
            double height = ActualHeight;
            Brush lineBrush = GridBrush;
            bool centerlines = _bDrawCenterLines;

            // start, end, pens and drawMe are parallel arrays indexed together. Entries 0 to 3 are
            // the left and right edges (each twice), 4 and 5 form a two-pixel vertical center
            // line, 6 and 8 are the top and bottom edges, and 7 is the horizontal center line.
            Point[] start = new Point[]
            {
                new Point(0, 0),
                new Point(0, 0),
                new Point(width, 0),
                new Point(width, 0),
                new Point(width / 2 - 1, 0),
                new Point(width / 2, 0),
                new Point(0, 0),
                new Point(0, height / 2),
                new Point(0, height)
            };

            Point[] end = new Point[]
            {
                new Point(0, height),
                new Point(0, height),
                new Point(width, height),
                new Point(width, height),
                new Point(width / 2 - 1, height),
                new Point(width / 2, height),
                new Point(width, 0),
                new Point(width, height / 2),
                new Point(width, height)
            };
            
            Pen[] pens = new Pen[]
            {
                new Pen(lineBrush, 1),
                new Pen(lineBrush, 1),
                new Pen(lineBrush, 1),
                new Pen(lineBrush, 1),
                new Pen(lineBrush, 1),
                new Pen(lineBrush, 1),
                new Pen(lineBrush, 1),
                new Pen(lineBrush, 1),
                new Pen(lineBrush, 1)
            };

            bool[] drawMe = new bool[]
            {
                true,true,true,true,centerlines,centerlines,true,centerlines,true
            };

            // A nearly transparent fill covers the whole area, so the control has rendered content
            // everywhere and not only under the lines.
            var b = new SolidColorBrush( Colors.Black ) { Opacity = .01 };
            var r = new Rect(0,0,width,height);
            drawingContext.DrawRectangle(b, new Pen(Brushes.Black, 0), r);

            for (int i = 0; i < start.Length; i++)
            {
                if (drawMe[i])
                {
                    drawingContext.DrawLine(pens[i], start[i], end[i]);
                }
            }

            // shape is a public field and can be reassigned, so a null check guards the curve
            // drawing.
            if (shape == null)
                return;

            // Y is flipped because WPF y coordinates grow downward. The point is computed every
            // time but drawn only when the flag is set.
            Point p = new Point(JCurvePoint.X*width, (1-JCurvePoint.Y)*height);
            if (_bDrawJPoint)
            {
                drawingContext.DrawEllipse(null, new Pen(PointBrush, 5), p, 2, 2);
            }
            
            Point[] points = new Point[shape.Length];
            for (int i = 0; i < shape.Length; i++)
            {
                // Sample i maps linearly onto 0..width. With min=-1 and max=1, a shape value of 0
                // lands at height/2 after the flip.
                points[i].X = ((double)i / (double)(shape.Length - 1)) * width;
                points[i].Y = ((shape[i] - min) * height / (max - min));
                points[i].Y = height - points[i].Y;
            }
            PathFigure myPathFigure = new PathFigure();
            // Starts at the first sample, so this needs at least one point.
            myPathFigure.StartPoint = points[0];
            PathSegmentCollection myPathSegmentCollection = new PathSegmentCollection();
            for (int i = 1; i < points.Length; i++)
            {
                LineSegment l = new LineSegment();
                l.Point = new Point(points[i].X, points[i].Y);
                myPathSegmentCollection.Add(l);
            }

            myPathFigure.Segments = myPathSegmentCollection;

            PathFigureCollection myPathFigureCollection = new PathFigureCollection();
            myPathFigureCollection.Add(myPathFigure);

            PathGeometry myPathGeometry = new PathGeometry();
            myPathGeometry.Figures = myPathFigureCollection;

            Pen myPen = new Pen(GraphBrush, 2);
            // Passing a null brush strokes the polyline without filling the area under it.
            drawingContext.DrawGeometry(null, myPen, myPathGeometry);
        }
    }
}
