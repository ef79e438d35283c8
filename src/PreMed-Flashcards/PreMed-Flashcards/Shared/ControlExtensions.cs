/*
 * Extension helpers that walk the Silverlight element trees: one finds the ItemsControl that owns
 * an element, one searches visual ancestors by type, and one looks up a named part inside a
 * control's applied template. FindItemsConrolParent falls back on FindVisualParent when its
 * cheaper lookups find nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZendeTia
{
    /// <summary>
    /// Provides extensions methods to controls.
    /// </summary>
    public static class ControlExtensions
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ItemsControl FindItemsConrolParent(this FrameworkElement target)
        {
            // Tries the logical parent first, then asks whether the target is an item container
            // generated by an ItemsControl, and only then walks the visual tree.
            ItemsControl parentControl = target.Parent as ItemsControl;

            if (parentControl == null)
                parentControl = ItemsControl.ItemsControlFromItemContainer(target);
            
            if (parentControl == null)
                return FindVisualParent<ItemsControl>(target);
                    
            return parentControl;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T FindVisualParent<T>(FrameworkElement target) where T : FrameworkElement
        {
            if (target == null)
                return null;

            // Recursion ends with null at the root, or at an ancestor that is not a
            // FrameworkElement, since the cast then passes null.
            var parent = VisualTreeHelper.GetParent(target);
            if (parent is T)
            {
                return (T)parent;
            }
            else
            {
                return FindVisualParent<T>(parent as FrameworkElement);
            }
        }

        /// <summary>
        /// Get a child from template.
        /// </summary>
        /// <typeparam name="T">Specified type.</typeparam>
        /// <param name="target">Target control.</param>
        /// <param name="templtePartName">Name of the templte part.</param>
        /// <returns>Template part.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static T GetTemplateChild<T>(this Control target, String templtePartName) where T : FrameworkElement
        {
            if (target == null)
                throw new ArgumentNullException("target", "Target could not be null.");

            // A control whose template has not been applied has no visual children, so null is
            // returned. Otherwise the first child is the template root, and FindName searches its
            // namescope. A missing name or a part of another type also gives null.
            int childrenCount = VisualTreeHelper.GetChildrenCount(target);

            if (childrenCount == 0)
                return null;

            var rootElement = VisualTreeHelper.GetChild(target, 0) as FrameworkElement;
            return rootElement.FindName(templtePartName) as T;
        }
    }
}
