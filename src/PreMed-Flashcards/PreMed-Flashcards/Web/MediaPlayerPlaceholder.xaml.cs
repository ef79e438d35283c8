/*
 * Placeholder for a media item. Clicking its play icon asks MediaPlayer for embeddable player HTML
 * for Source and, when that succeeds, shows the HTML in a browser inside an 800x600 child window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace ZendeTia
{
    public partial class MediaPlayerPlaceholder : UserControl
    {
        public MediaPlayerPlaceholder()
        {
            InitializeComponent();
        }

        public Uri Source
        {
            get;
            set;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PlayIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            string html;
            // When no HTML is produced, the click is still marked handled but nothing opens.
            if (MediaPlayer.GetVideoServicesPlayerHTML(this.Source, out html))
            {
                var child = new System.Windows.Controls.ChildWindow
                {
                    Height = 600,
                    Width = 800
                };

                var webBrowser = new System.Windows.Controls.WebBrowser();
                // Navigation waits until the browser control is loaded into the window.
                webBrowser.Loaded += (s1, e1) => { webBrowser.NavigateToString(html); };
                child.Content = webBrowser;

                child.Closed += (b, c) =>
                {
                    // Closing navigates the browser to an empty document, replacing the player
                    // page.
                    var wnd = b as System.Windows.Controls.ChildWindow;
                    (wnd.Content as System.Windows.Controls.WebBrowser).NavigateToString(string.Empty);
                };

                child.Show();
            }
        }
    }
}
