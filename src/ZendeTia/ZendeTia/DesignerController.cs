/*
 * Lets the user select, move and resize elements placed on a Canvas that is shown inside a
 * Viewbox. Elements registered through Add become selected on a left mouse press, or on focus for
 * a RichTextBox. Setting SelectedElement places a single BBoxElement overlay over the element on
 * the board. The overlay's size and position come from mapping the element's canvas values through
 * the render transform of the Viewbox's first visual child. Drags from the overlay or from the
 * mouse go back through that transform's inverse onto the element. SetCanvas must be called before
 * any selection.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ZendeTia {
    public class DesignerController : DependencyObject {

        public delegate void OnSelectedElementChanged(FrameworkElement elem);
        public event OnSelectedElementChanged SelectedElementChanged;
        public delegate void OnSelectedObjectDragged();
        public event OnSelectedObjectDragged SelectedObjectDragged;
        /// <summary>
        /// Root-relative position of the last handled mouse point during a press on a registered
        /// element; null when no press is active, so MouseMove does nothing.
        /// </summary>
        Point? mousestart;
        Canvas board;
        Viewbox boardview;
        /// <summary>
        /// Selection overlay, created on the first selection and removed and nulled when the
        /// selection clears, so each controller has at most one.
        /// </summary>
        BBoxElement frt;

        public static readonly DependencyProperty SelectedElementProperty = DependencyProperty.Register("SelectedElement", typeof(FrameworkElement), typeof(DesignerController), new PropertyMetadata(null, new PropertyChangedCallback(SelectedElementPropertyChanged)));
        public FrameworkElement SelectedElement {
            get { return GetValue(SelectedElementProperty) as FrameworkElement; }
            set { SetValue(SelectedElementProperty, value); }
        }
        /// <summary>
        /// Moves the SizeChanged subscription from the old element to the new one so the overlay
        /// follows resizes. It then refreshes the overlay and raises SelectedElementChanged with
        /// the new element, which may be null.
        /// </summary>
        static void SelectedElementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs args) {
            DesignerController dr = d as DesignerController;
            if (args.OldValue != null) {
                (args.OldValue as FrameworkElement).SizeChanged -= dr.OnSizeChanged;
                (args.OldValue as FrameworkElement).Visibility = System.Windows.Visibility.Collapsed;
                (args.OldValue as FrameworkElement).Visibility = System.Windows.Visibility.Visible;
            }
            FrameworkElement new_elem = args.NewValue as FrameworkElement;
            if (new_elem != null) {
                dr.SelectedElement.SizeChanged += dr.OnSizeChanged;
            }
            dr.UpdateSelectedElement();
            if (dr.SelectedElementChanged != null) {
                dr.SelectedElementChanged(new_elem);
            }
        }

        /// <summary>
        /// UpdateSelectedElement adds the overlay to this board and reads the transform from this
        /// Viewbox's child, so both must be set before selecting.
        /// </summary>
        public void SetCanvas(Canvas board, Viewbox vb) {
            this.board = board;
            this.boardview = vb;
            boardview.SizeChanged += OnBoardViewSizeChanged;
        }

        /// <summary>
        /// The Viewbox's scale changes with its size, so the overlay is recomputed.
        /// </summary>
        void OnBoardViewSizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateSelectedElement();
        }

        /// <summary>
        /// Images also get a hand cursor; rich text boxes are selected only through focus; all
        /// other elements share the image mouse handlers.
        /// </summary>
        public void Add(FrameworkElement elem) {
            if (elem is ImageAsset) {
                elem.Cursor = System.Windows.Input.Cursors.Hand;
                elem.MouseLeftButtonDown += elem_MouseLeftButtonDown;
                elem.MouseLeftButtonUp += elem_MouseLeftButtonUp;
                elem.MouseMove += elem_MouseMove;
            } else if (elem is RichTextBox) {
                elem.GotFocus += elem_GotFocus;
                elem.LostFocus += elem_LostFocus;
            } else {
                elem.MouseLeftButtonDown += elem_MouseLeftButtonDown;
                elem.MouseLeftButtonUp += elem_MouseLeftButtonUp;
                elem.MouseMove += elem_MouseMove;
            }
        }

        static void js(String msg) {
        }

        /// <summary>
        /// Scales the element's canvas position and size by the Viewbox child's transform. For
        /// example, at scale 0.5 an element at (100, 40) sized 200 by 80 gives an overlay at (50,
        /// 20) sized 100 by 40.
        /// </summary>
        public void UpdateSelectedElement() {
            if (this.SelectedElement != null) {
                //Check if editor has been created yet
                if (frt == null) {
                    frt = new BBoxElement();
                    board.Children.Add(frt);
                    frt.ControlPointDragged += frt_ControlPointDragged;
                    frt.Dragged += frt_Dragged;
                }

                //These values will always be the same
                double top = Canvas.GetTop(SelectedElement);

                double left = Canvas.GetLeft(SelectedElement);

                //These values need to be propogated through
                double w = Double.IsNaN(SelectedElement.Width) ? SelectedElement.ActualWidth : SelectedElement.Width;
                double h = Double.IsNaN(SelectedElement.Height) ? SelectedElement.ActualHeight : SelectedElement.Height;
                var border = (Border)VisualTreeHelper.GetChild(boardview, 0);
                GeneralTransform transform = border.RenderTransform;
                Point pt = transform.Transform(new Point(w,h));
                frt.Width = pt.X;
                frt.Height = pt.Y;
                Point p = transform.Transform(new Point(left, top));
                Canvas.SetLeft(frt, p.X);
                Canvas.SetTop(frt, p.Y);
            } else {
                //Don't show controls if we are not selecting anything
                if (frt != null) {
                    board.Children.Remove(frt);
                    frt = null;
                }
            }
        }

        void OnSizeChanged(object sender, SizeChangedEventArgs e) {
            UpdateSelectedElement();
        }

        double ResolveDouble(double a, double b) { return Double.IsNaN(a)?b:a; }

        /// <summary>
        /// Copies the overlay's new size back to the element through the inverse scale. When the
        /// left or top edge is in the mask, Left or Top is reduced by the unscaled change; with
        /// scale 0.5 and horizChange 10, Left drops by 20.
        /// </summary>
        void frt_ControlPointDragged(object sender, double horizChange, double vertChange, int resizemask) {
            var border = (Border)VisualTreeHelper.GetChild(boardview, 0);
            var transform = border.RenderTransform as ScaleTransform;
            Point newvars = transform.Inverse.Transform(new Point(frt.Width, frt.Height));
            SelectedElement.Width = newvars.X;
            SelectedElement.Height = newvars.Y;
            Point etrans;
            if ((resizemask & (int)DragDirection.Left) == (int)DragDirection.Left) {
                etrans = transform.Inverse.Transform(new Point(horizChange, 0));
                Canvas.SetLeft(SelectedElement, Canvas.GetLeft(SelectedElement) - etrans.X);
            }
            if ((resizemask & (int)DragDirection.Top) == (int)DragDirection.Top) {
                etrans = transform.Inverse.Transform(new Point(0, vertChange));
                Canvas.SetTop(SelectedElement, Canvas.GetTop(SelectedElement) - etrans.Y);
            }
            UpdateSelectedElement();
            NotifyObjectDragged();
        }

        /// <summary>
        /// The overlay moves by the raw change and the element by the change divided by the scale;
        /// at scale 2 a change of (10, 4) moves the element (5, 2).
        /// </summary>
        void frt_Dragged(object sender, double horizChange, double vertChange) {
            var border = (Border)VisualTreeHelper.GetChild(boardview, 0);
            var transform = border.RenderTransform as ScaleTransform;
            Point etrans = transform.Inverse.Transform(new Point(horizChange, vertChange));
            Canvas.SetLeft(SelectedElement, etrans.X + Canvas.GetLeft(SelectedElement));
            Canvas.SetTop(SelectedElement, etrans.Y + Canvas.GetTop(SelectedElement));
            Canvas.SetLeft(frt, horizChange + Canvas.GetLeft(frt));
            Canvas.SetTop(frt, vertChange + Canvas.GetTop(frt));
            NotifyObjectDragged();
        }

        void elem_LostFocus(object sender, RoutedEventArgs e) {
            js("lost_focus");
        }

        void elem_GotFocus(object sender, RoutedEventArgs e) {
            SelectedElement = sender as FrameworkElement;
            js("got_focus");
        }

        /// <summary>
        /// Capturing the mouse keeps move and release events coming to this element after the
        /// pointer leaves it; Handled stops the press from routing further.
        /// </summary>
        void elem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            mousestart = e.GetPosition(null);
            (sender as UIElement).CaptureMouse();
            e.Handled = true;
            SelectedElement = sender as FrameworkElement;
        }

        void elem_MouseMove(object sender, MouseEventArgs e) {
            if (mousestart.HasValue) {
                var newpos = e.GetPosition(null);
                // Only the delta since the previous event is applied, then the start point is
                // reset, so each step adds to the last.
                frt_Dragged(frt, newpos.X - mousestart.Value.X, newpos.Y - mousestart.Value.Y);
                mousestart = newpos;
            }
        }

        void elem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // Clearing the start point ends the drag, so later moves are ignored.
            mousestart = null;
            (sender as UIElement).ReleaseMouseCapture();
        }

        /// <summary>
        /// Raised after each overlay resize and each move.
        /// </summary>
        private void NotifyObjectDragged() {
            if (SelectedObjectDragged != null) {
                SelectedObjectDragged();
            }
        }
    }
}
