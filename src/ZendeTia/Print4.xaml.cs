/*
 * Page code-behind whose constructor loads the page's XAML-defined content; its navigation
 * override is empty, so arriving at the page runs no extra code.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Resources;
using System.Windows.Markup;
using System.Windows.Printing;


namespace ZendeTia
{
    public partial class Print4 : Page
    {
        public Print4()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
        }


    }
}
