/*
 * Draggable symbol palette hosted in a Popup. Picking a symbol name from the list runs Command
 * with that name, and dragging the control moves its popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public partial class SymbolsControl : UserControl
    {
        private Point? dragPoint;

        public System.Windows.Input.ICommand Command { get; set; }
        
        public SymbolsControl()
        {
            InitializeComponent();
            ListBox.ItemsSource = new[] { "alpha", "beta", "gamma", "delta", "lambda", "mu", "pi", "sigma", "omega", "deg", "plusmn", "times", "divide", "ne", "le", "ge", "infin", "radic", "sum", "rarr", "larr", "harr" };
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            (this.Parent as Popup).IsOpen = false;
        }

        /// <summary>
        /// Moves the popup by the pointer's movement since the last event, then stores the new
        /// point so each step adds only its own delta. For example, moving from (100,50) to
        /// (110,55) shifts the popup 10 right and 5 down.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (dragPoint == null)
                return;

            var p = e.GetPosition(null);
            var popup = this.Parent as Popup;
            popup.HorizontalOffset += p.X - dragPoint.Value.X;
            popup.VerticalOffset += p.Y - dragPoint.Value.Y;
            dragPoint = p;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move events arriving even when the pointer leaves the
            // control mid-drag.
            dragPoint = e.GetPosition(null);
            this.CaptureMouse();
        }
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            dragPoint = null;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, so nothing runs then.
            if (e.AddedItems.Count > 0)
            {
                Command.Execute(e.AddedItems[0]);
            }    
        }
    }
}
