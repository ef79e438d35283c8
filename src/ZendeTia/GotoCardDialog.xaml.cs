/*
 * Asks for a card number, which stays in the CardNumber box; DialogResult becomes true on OK or
 * Enter and false on Cancel or Escape.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public partial class GotoCardDialog : ChildWindow
    {
        public GotoCardDialog()
        {
            InitializeComponent();
        }

        private void OnKeyUpEvent(object sender, KeyEventArgs e)
        {
            // Any other key is ignored, so typing digits leaves DialogResult unset.
            switch (e.Key)
            {
                case Key.Escape:
                    this.DialogResult = false;
                    break;
                case Key.Enter:
                    this.DialogResult = true;
                    break;
            }
        }

        private void OnLoadedEvent(object sender, RoutedEventArgs e)
        {
            // Selecting the current text on load lets a new number be typed straight over it.
            this.CardNumber.Focus();
            this.CardNumber.SelectAll();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
