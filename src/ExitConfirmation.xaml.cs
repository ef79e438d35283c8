/*
 * Modal dialog that confirms leaving the application. Escape or Cancel closes only the dialog. OK
 * shuts down the whole application through App.Instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZendeTia;

namespace ZendeTia {
    public partial class ExitConfirmation : ChildWindow {
        public ExitConfirmation() {
            InitializeComponent();
        }
        
       private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {

            // This ends the application, not just the dialog, so the dialog needs no closing of
            // its own.
            App.Instance.Shutdown();
        }
    }
}
