/*
 * Shows the items of ItemsSource as one button each in a white, grey-bordered panel. Clicking a
 * button passes its zero-based position to Choose, and clicking outside passes null. Choose
 * records the value, closes the dialog and then raises Closed. ItemsSource must be set before the
 * content is built, because the foreach throws on null.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZendeTia
{
    /// <summary>
    /// A pop-up menu: a list of choices shown at a point; SelectedIndex is the choice, or null when it was closed outside.
    /// </summary>
    public class Menu : Dialog
    {
        public IEnumerable ItemsSource { get; set; }

        public int? SelectedIndex { get; private set; }

        public event EventHandler Closed;

        protected override FrameworkElement GetContent()
        {
            var items = new StackPanel { Background = new SolidColorBrush(Colors.White) };
            int index = 0;
            foreach (var item in ItemsSource)
            {
                // Each lambda gets its own copy of the position; capturing index itself would make
                // every button report the final item count.
                int choice = index++;
                var button = new Button { Content = item, HorizontalContentAlignment = HorizontalAlignment.Left };
                button.Click += (s, e) => Choose(choice);
                items.Children.Add(button);
            }
            return new Border { BorderBrush = new SolidColorBrush(Colors.Gray), BorderThickness = new Thickness(1), Child = items };
        }

        protected override void OnClickOutside()
        {
            Choose(null);
        }

        private void Choose(int? index)
        {
            // The choice is stored before Close and Closed so handlers of either can read it.
            SelectedIndex = index;
            Close();
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }
    }
}
