/*
 * Content control whose handlers and template override take no action, apart from leaving mouse
 * button releases unhandled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZendeTia
{
    public class PaneView : ContentControl
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PaneViewControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PaneViewControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Leaving Handled false lets the button release keep bubbling to ancestor elements.
            e.Handled = false;
        }

        /// <summary>
        /// Template application has an empty body, so no template parts are looked up.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnApplyTemplate()
        {
        }
    }
}
