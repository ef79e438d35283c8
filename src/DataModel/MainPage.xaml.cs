/*
 * Hosts the application's main view. The constructor builds the XAML tree, then creates a
 * MainContent, adds it to MainContainer and keeps it in the MainContent property, which App
 * reaches through RootVisual. A mouse handler lets the out-of-browser window be resized from its
 * corner.
 */
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZendeTia
{
    public partial class MainPage : UserControl
    {
        private MainContent mainContent;

        public MainPage()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because MainContainer only exists once the
            // XAML has loaded.
            InitializeMainContent();
        }

        public MainContent MainContent
        {
            get
            {
                return this.mainContent;
            }
            set
            {
                this.mainContent = value;
            }
        }

        /// <summary>
        /// Resizes the out-of-browser window from its bottom right corner
        /// </summary>
        private void ResizeWindowFromBottom(object sender, MouseButtonEventArgs e)
        {
            // The resize is only attempted out of browser with elevated permissions; otherwise the
            // press does nothing.
            if (Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions)
                Application.Current.MainWindow.DragResize(WindowResizeEdge.BottomRight);
        }

        private void InitializeMainContent()
        {
            MainContent = new MainContent();
            this.MainContainer.Children.Add(MainContent);
        }
    }
}
