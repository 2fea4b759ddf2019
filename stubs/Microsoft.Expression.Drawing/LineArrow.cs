// Stand-in for Blend's Microsoft.Expression.Drawing assembly: only its LineArrow shape, which the
// wizard's print layouts place by name (PrintControlT16000Throttle.xaml, PrintControlWarthogThrottle.xaml).
// It draws a line from its top-left to its bottom-right corner with an arrow head at the end.
using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/drawing", "Microsoft.Expression.Controls")]

namespace Microsoft.Expression.Controls
{
    public class LineArrow : FrameworkElement
    {
        private const double HeadSize = 6.0;

        protected override void OnRender(DrawingContext drawingContext)
        {
            Point start = new Point(0, 0);
            Point end = new Point(ActualWidth, ActualHeight);
            Vector dir = end - start;
            if (dir.Length == 0)
                return;

            Pen pen = new Pen(Brushes.Black, 1.0);
            drawingContext.DrawLine(pen, start, end);

            // The head: two strokes back from the end, 30 degrees either side of the line.
            dir.Normalize();
            Vector back = -dir * HeadSize;
            double angle = Math.PI / 6;
            Vector left = new Vector(back.X * Math.Cos(angle) - back.Y * Math.Sin(angle), back.X * Math.Sin(angle) + back.Y * Math.Cos(angle));
            Vector right = new Vector(back.X * Math.Cos(-angle) - back.Y * Math.Sin(-angle), back.X * Math.Sin(-angle) + back.Y * Math.Cos(-angle));
            drawingContext.DrawLine(pen, end, end + left);
            drawingContext.DrawLine(pen, end, end + right);
        }
    }
}
