/*
 * A custom title bar that controls the application's main window: close, minimize, and a toggle
 * between maximized and normal. MoveWindow treats mouse presses both as double-click detection and
 * as drag starts. Two presses within 700 ms toggle maximize/restore. When the app runs out of
 * browser with elevated permissions, every press also starts DragMove.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace ZendeTia {
    public partial class TitleBar : UserControl {

        /// <summary>
        /// The time of the first press of a pending pair, or null when no press is waiting.
        /// </summary>
        private DateTime? LastMouseDown;
        public TitleBar() {
            // Required to initialize variables
            InitializeComponent();
        }

        private void BtnCloseApp_Click(object sender, RoutedEventArgs e) {
            Application.Current.MainWindow.Close();
        }

        private void BtnMaxRestore_Click(object sender, RoutedEventArgs e) {

            switch (Application.Current.MainWindow.WindowState) {
                case WindowState.Normal:
                    Application.Current.MainWindow.WindowState = WindowState.Maximized;
                    break;
                case WindowState.Maximized:
                    Application.Current.MainWindow.WindowState = WindowState.Normal;
                    break;
                case WindowState.Minimized:
                    // A minimized window goes straight to maximized, not back to normal.
                    Application.Current.MainWindow.WindowState = WindowState.Maximized;
                    break;
                default:
                    break;
            }

        }

        private void BtnMinimizeApp_Click(object sender, RoutedEventArgs e) {
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        private void MoveWindow(object sender, MouseButtonEventArgs e) {

            if (this.LastMouseDown == null) {
                // A first press only records its time. The second press always clears it, so a
                // third press starts a new pair.
                this.LastMouseDown = DateTime.Now;
            }
            else {
                // Detect double click
                TimeSpan? span = DateTime.Now - this.LastMouseDown;
                TimeSpan doubleClick = TimeSpan.FromMilliseconds(700);

                // Presses at 0 and 500 ms toggle the window; presses at 0 and 900 ms do not, but
                // the record is still cleared.
                if (span != null && span <= doubleClick) {
                    // The handler ignores sender and args, so nulls are enough here.
                    this.BtnMaxRestore_Click(null, null);
                }
                this.LastMouseDown = null;
            }
            // Move window
            if (Application.Current.IsRunningOutOfBrowser) {
                // Outside these conditions a press can still toggle the window but never moves it.
                if (Application.Current.HasElevatedPermissions) {
                    Application.Current.MainWindow.DragMove();
                }
            }
        }
    }
}
