/*
 * Extends ListBox with a double ItemHeight dependency property, default 127, that can be set in
 * XAML or bound by styles and item templates.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public class CardThumbnailListBox : ListBox
    {
        /// <summary>
        /// Registering it as a dependency property lets styles set it and bindings follow its
        /// changes.
        /// </summary>
        public static readonly DependencyProperty ItemHeightProperty =
            DependencyProperty.Register("ItemHeight",
            typeof(double),
            typeof(CardThumbnailListBox),
            new PropertyMetadata(127.0, OnItemHeightPropertyChanged));
        private static void OnItemHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        public double ItemHeight { get => (double)(GetValue(ItemHeightProperty)); set => SetValue(ItemHeightProperty, value); }
    }
}
