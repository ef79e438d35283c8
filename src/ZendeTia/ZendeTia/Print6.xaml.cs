/*
 * Code-behind for a navigable page: the constructor loads the page's markup through
 * InitializeComponent, and OnNavigatedTo runs on each navigation to the page without taking any
 * action.
 */
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Resources;
using System.Windows.Browser;
using System.Xml.XPath;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ZendeTia
{
    public partial class Print6 : Page
    {
        public Print6()
        {
            InitializeComponent();
        }


        // Executes when the user navigates to this page.
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {

            

        }
    }
}
