/*
 * User control with handlers for loading, navigation being enabled or disabled, analytics events
 * and bottom-edge window resizing. Every one has an empty body, so invoking any of them changes no
 * state, and none reads its sender or event arguments.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public partial class TestPage : UserControl
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Controllers_NavigationEnabled(object sender, EventArgs e)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Controllers_NavigationDisabled(object sender, EventArgs e)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Controllers_AnalyticsEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Receives mouse button events but performs no resize, so the window size is left as it
        /// is.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResizeWindowFromBottom(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
