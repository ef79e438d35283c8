/*
 * Draws a bordered, transparent rectangle with eight small square handles at its corners and edge
 * midpoints, and turns mouse drags on it into events. Dragging the body raises Dragged with how
 * far the pointer moved since the previous move. Dragging a handle changes the element's own Width
 * and Height, then raises ControlPointDragged with the offsets and a bit mask of the sides being
 * dragged. Each kind of drag keeps its last pointer position in a nullable field: button down sets
 * it, every move advances it and button up clears it. Moving the element is left to the handlers
 * of these events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using ZendeTia;

namespace ZendeTia
{
    public class BBoxElement : Grid
    {
        /// <summary>
        /// Offsets are per-move deltas, signed so that a positive value means the box grew;
        /// draggingBits combines DragDirection flags for the handle's sides.
        /// </summary>
        public delegate void OnControlPointDragged(
            object sender,
            double offsetX,
            double offsetY,
            int draggingBits);

        public delegate void OnDragged(
            object sender,
            double offsetX,
            double offsetY);

        /// <summary>
        /// Last pointer position of a body drag, as returned by GetPosition(null); null when no
        /// body drag is in progress.
        /// </summary>
        private Point? _bodyDragStartPoint = null;

        /// <summary>
        /// Last pointer position of a handle drag. All eight handles share this one field, and
        /// mouse capture keeps the drag on the handle that was pressed.
        /// </summary>
        private Point? _draggingStartPoint = null;

        private static readonly int ControlPointSize = 9;

        private static readonly Brush ControlPointStrokeBrush = new SolidColorBrush(Color.FromArgb(255, 100, 149, 237));

        private static readonly Brush ControlPointFillBrush = new SolidColorBrush(Colors.White);

        public event OnControlPointDragged ControlPointDragged;

        public event OnDragged Dragged;

        private static readonly Brush BorderColorBrush = new SolidColorBrush(Color.FromArgb(255, 100, 149, 237));

        public BBoxElement()
        {
            // The body is added before the handles, so the handles draw on top of it.
            Rectangle body = new Rectangle();
            body.Stroke = BorderColorBrush;
            body.StrokeThickness = 1.0;
            body.Fill = new SolidColorBrush(Colors.Transparent);
            body.Cursor = Cursors.Hand;
            body.MouseLeftButtonDown += new MouseButtonEventHandler(this.body_MouseLeftButtonDown);
            body.MouseMove += new MouseEventHandler(this.body_MouseMove);
            body.MouseLeftButtonUp += new MouseButtonEventHandler(this.body_MouseLeftButtonUp);
            this.Children.Add(body);

            // The nested loops walk a 3x3 grid of alignments and skip the centre cell, which
            // leaves eight handles.
            foreach (VerticalAlignment vertAlignment in new[] { VerticalAlignment.Top, VerticalAlignment.Center, VerticalAlignment.Bottom })
            {
                foreach (HorizontalAlignment horzAlignment in new[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right })
                {
                    if (vertAlignment != VerticalAlignment.Center || horzAlignment != HorizontalAlignment.Center)
                    {
                        this.MakeControlPoint(horzAlignment, vertAlignment);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the delta and then moves the start to the current point, so each event carries
        /// only the movement since the last one. Example: press at (100,50), move to (103,48),
        /// Dragged gets (3,-2) and the start becomes (103,48).
        /// </summary>
        private void body_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._bodyDragStartPoint != null)
            {
                Point p = e.GetPosition(null);
                if (this.Dragged != null)
                {
                    this.Dragged(
                        this,
                        p.X - this._bodyDragStartPoint.Value.X,
                        p.Y - this._bodyDragStartPoint.Value.Y);
                }

                this._bodyDragStartPoint = p;
            }
        }

        private void body_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the start stops later moves over the body, with the button up, from raising
            // Dragged.
            this._bodyDragStartPoint = null;
            (sender as Rectangle).ReleaseMouseCapture();
        }

        /// <summary>
        /// Capturing the mouse keeps move events arriving when the pointer leaves the rectangle.
        /// Marking the event handled stops the press from bubbling up to the parent.
        /// </summary>
        private void body_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Rectangle).CaptureMouse();
            e.Handled = true;
            this._bodyDragStartPoint = e.GetPosition(null);
        }

        private void MakeControlPoint(HorizontalAlignment horzAlignment, VerticalAlignment vertAlignment)
        {
            Rectangle controlPoint = new Rectangle();
            controlPoint.VerticalAlignment = vertAlignment;
            controlPoint.Stroke = ControlPointStrokeBrush;
            controlPoint.StrokeThickness = 1.0;
            controlPoint.HorizontalAlignment = horzAlignment;
            controlPoint.Width = ControlPointSize;
            controlPoint.Height = ControlPointSize;
            // Negative margins of 4 pull each handle outward, so it sits across the border line
            // instead of inside the box.
            controlPoint.Margin = new Thickness(-ControlPointSize / 2, -ControlPointSize / 2, -ControlPointSize / 2, -ControlPointSize / 2);
            controlPoint.Fill = ControlPointFillBrush;
            // Each handle's cursor shows which way it resizes.
            controlPoint.Cursor = HandleCursor(horzAlignment, vertAlignment);

            controlPoint.MouseLeftButtonUp += new MouseButtonEventHandler(this.ControlPoint_MouseLeftButtonUp);
            controlPoint.MouseMove += new MouseEventHandler(this.ControlPoint_MouseMove);
            controlPoint.MouseLeftButtonDown += new MouseButtonEventHandler(this.ControlPoint_MouseLeftButtonDown);

            this.Children.Add(controlPoint);
        }

        /// <summary>
        /// Corners get diagonal cursors, top and bottom centre get SizeNS, and the middle row gets
        /// SizeWE. A Stretch vertical alignment falls past the switch: with a Center column it
        /// returns SizeNS, otherwise it throws.
        /// </summary>
        private Cursor HandleCursor(HorizontalAlignment horzAlignment, VerticalAlignment vertAlignment)
        {
            switch (vertAlignment)
            {
                // bottom
                case VerticalAlignment.Bottom:
                    switch (horzAlignment)
                    {
                        case HorizontalAlignment.Left: return Cursors.SizeNESW;
                        case HorizontalAlignment.Center: return Cursors.SizeNS;
                        default: return Cursors.SizeNWSE;
                    }

                // middle
                case VerticalAlignment.Center:
                    return Cursors.SizeWE;

                // top
                case VerticalAlignment.Top:
                    switch (horzAlignment)
                    {
                        case HorizontalAlignment.Left: return Cursors.SizeNWSE;
                        case HorizontalAlignment.Center: return Cursors.SizeNS;
                        default: return Cursors.SizeNESW;
                    }
            }

            if (horzAlignment == HorizontalAlignment.Center)
            {
                return Cursors.SizeNS;
            }

            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Works like the body's press handler, but starts a handle drag.
        /// </summary>
        private void ControlPoint_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            (sender as Rectangle).CaptureMouse();
            e.Handled = true;
            this._draggingStartPoint = e.GetPosition(null);
        }

        private void ControlPoint_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._draggingStartPoint = null;
            (sender as Rectangle).ReleaseMouseCapture();
        }

        private void ControlPoint_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._draggingStartPoint != null)
            {
                Rectangle current = sender as Rectangle;
                Point position = e.GetPosition(null);
                double offsetX = 0;
                double offsetY = 0;

                // Every handle resizes the height except the middle-left and middle-right ones.
                if (current.HorizontalAlignment == HorizontalAlignment.Center || current.VerticalAlignment != VerticalAlignment.Center)
                {
                    // The Top handle flips the sign, so moving up grows the box. Example: a top
                    // handle moved from y=200 to y=195 gives (-5)*(-1)=5, and Height grows by 5.
                    offsetY = (position.Y - this._draggingStartPoint.Value.Y) * (current.VerticalAlignment == VerticalAlignment.Top ? -1 : 1);
                    // Height stays positive. If Height is unset (NaN), this test fails, so nothing
                    // is resized, yet offsetY is still reported in the event.
                    if (this.Height + offsetY > 0)
                    {
                        this.Height = this.Height + offsetY;
                    }
                }

                // Every handle resizes the width except the top-centre and bottom-centre ones.
                if (current.VerticalAlignment == VerticalAlignment.Center || current.HorizontalAlignment != HorizontalAlignment.Center)
                {
                    offsetX = (position.X - this._draggingStartPoint.Value.X) * (current.HorizontalAlignment == HorizontalAlignment.Left ? -1 : 1);
                    if (this.Width + offsetX > 0)
                    {
                        this.Width = this.Width + offsetX;
                    }
                }

                // Corner handles set two flags, edge handles set one.
                int bits = 0;

                if (current.HorizontalAlignment == HorizontalAlignment.Left)
                {
                    bits |= (int)DragDirection.Left;
                }

                if (current.VerticalAlignment == VerticalAlignment.Top)
                {
                    bits |= (int)DragDirection.Top;
                }

                if (current.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    bits |= (int)DragDirection.Right;
                }

                if (current.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    bits |= (int)DragDirection.Bottom;
                }

                if (this.ControlPointDragged != null)
                {
                    this.ControlPointDragged(
                        this,
                        offsetX,
                        offsetY,
                        bits);
                }

                // Advancing the start keeps each reported offset incremental, as in the body drag.
                this._draggingStartPoint = position;
            }
        }
    }
}
