/*
 * Resizes a borderless window by hand. Each registered element remembers which sides it moves.
 * Pressing on an element captures the mouse, and each move applies the screen-space change since
 * the last event to the window's size and, for the left or top side, its position. Releasing the
 * button ends the drag.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace FastBasic
{
    /// <summary>
    /// Resizes a window whose native frame is off: dragging one of the added elements moves the
    /// window's edge on that element's side.
    /// </summary>
    public class WindowResizer
    {
        [System.Flags]
        private enum Sides { Left = 1, Right = 2, Up = 4, Down = 8 }

        private readonly Window window;
        /// <summary>
        /// Maps each registered element to the window sides it drags.
        /// </summary>
        private readonly Dictionary<FrameworkElement, Sides> sides = new Dictionary<FrameworkElement, Sides>();
        /// <summary>
        /// Kept in screen coordinates and shared by all elements, which works because only one
        /// element holds capture at a time.
        /// </summary>
        private Point lastPosition;

        public WindowResizer(Window window)
        {
            this.window = window;
        }

        public void addResizerLeft(Border element) { Add(element, Sides.Left, Cursors.SizeWE); }
        public void addResizerRight(Border element) { Add(element, Sides.Right, Cursors.SizeWE); }
        public void addResizerUp(Border element) { Add(element, Sides.Up, Cursors.SizeNS); }
        public void addResizerDown(Border element) { Add(element, Sides.Down, Cursors.SizeNS); }
        public void addResizerRightDown(ResizeGrip element) { Add(element, Sides.Right | Sides.Down, Cursors.SizeNWSE); }

        private void Add(FrameworkElement element, Sides side, Cursor cursor)
        {
            // The indexer means registering an element again replaces its sides.
            sides[element] = side;
            element.Cursor = cursor;
            element.MouseLeftButtonDown += OnMouseDown;
            element.MouseMove += OnMouseMove;
            element.MouseLeftButtonUp += OnMouseUp;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            // Screen coordinates keep the change correct even though the element moves with the
            // window during a left or top drag.
            lastPosition = element.PointToScreen(e.GetPosition(element));
            element.CaptureMouse();
            e.Handled = true;
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            ((FrameworkElement)sender).ReleaseMouseCapture();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            FrameworkElement element = (FrameworkElement)sender;
            if (!element.IsMouseCaptured)
                return;

            Point position = element.PointToScreen(e.GetPosition(element));
            double dx = position.X - lastPosition.X;
            double dy = position.Y - lastPosition.Y;
            Sides side = sides[element];
            double width = window.ActualWidth, height = window.ActualHeight;

            // Right and bottom edges grow by the change but never below MinWidth or MinHeight.
            if ((side & Sides.Right) != 0)
                width = System.Math.Max(window.MinWidth, width + dx);
            if ((side & Sides.Down) != 0)
                height = System.Math.Max(window.MinHeight, height + dy);
            // The left edge moves only if the new width stays at least MinWidth. Left then shifts
            // by the same amount, so the right edge stays put. Example: dx = -10 widens by 10 and
            // moves Left by -10.
            if ((side & Sides.Left) != 0 && width - dx >= window.MinWidth)
            {
                width -= dx;
                window.Left += dx;
            }
            if ((side & Sides.Up) != 0 && height - dy >= window.MinHeight)
            {
                height -= dy;
                window.Top += dy;
            }
            window.Width = width;
            window.Height = height;
            // Updating the last position after each move keeps every change relative to the
            // previous event rather than the press.
            lastPosition = position;
        }
    }
}
