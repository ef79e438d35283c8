/*
 * Asks whether to save before exiting. Yes saves and shuts the application down, and No shuts it
 * down without saving. Cancel or Escape only closes the dialog, so the application keeps running.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZendeTia
{
	public partial class ExitSaveConfirmation : ChildWindow
	{
        public ExitSaveConfirmation()
        {
            InitializeComponent();
        }

        void OnKeyUpEvent(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
             App.Instance.SaveAndShutdown();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Shutdown();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
	}
}
