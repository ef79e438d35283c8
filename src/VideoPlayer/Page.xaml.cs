/*
 * Wraps an inner media element called Media: the source goes straight to it, and its opened and
 * failed events are raised again from this control.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace VideoPlayer
{
    /// <summary>
    /// Plays an audio or video file or address on a card face.
    /// </summary>
    public partial class Page : UserControl
    {
        public Page()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler MediaOpened;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        /// <summary>
        /// Reads and writes Media.Source directly, so this control keeps no copy of the address.
        /// </summary>
        public Uri Source
        {
            get { return Media.Source; }
            set { Media.Source = value; }
        }

        /// <summary>
        /// Passes the stream to Media to play, instead of setting an address through Source.
        /// </summary>
        public void SetSource(Stream stream)
        {
            Media.SetSource(stream);
        }

        /// <summary>
        /// Raises MediaOpened again with this control as sender; the null check skips it when
        /// nothing is subscribed.
        /// </summary>
        private void Media_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (MediaOpened != null)
            {
                MediaOpened(this, e);
            }
        }

        /// <summary>
        /// Passes the same event args on, so subscribers still get the error details.
        /// </summary>
        private void Media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (MediaFailed != null)
            {
                MediaFailed(this, e);
            }
        }
    }
}
