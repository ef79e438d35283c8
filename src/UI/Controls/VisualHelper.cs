using System.Windows;
using System.Windows.Media;

namespace ZendeTia
{
    public static class VisualHelper
    {
        /// <summary>
        /// The first descendant of the given type, searching the visual tree depth first.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
