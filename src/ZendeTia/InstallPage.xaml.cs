/*
 * Its button calls Application.Install, which in Silverlight asks the user to install the
 * application to run outside the browser.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZendeTia
{
    public partial class InstallPage : UserControl
    {
        public InstallPage()
        {
            InitializeComponent();
        }

        private void BtnInstall_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Install();
        }
    }
}
