/*
 * Shows one image, loaded either from a locally stored data file or from a URL. It switches
 * between loading, image and failure visuals and raises StateChanged when loading ends either way.
 * The Loaded handler picks the source and prefers the file, and both paths end in the opened or
 * failed handler. FitToSize then scales the control to the decoded pixel size within a bounding
 * box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using System.Windows.Threading;

namespace ZendeTia
{
    public partial class ImageAsset : UserControl
    {
        public ImageAsset()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        public ImageAsset(string url, string file) : this()
        {
            ImageUrl = url;
            ImageFile = file;
        }

        /// <summary>
        /// ImageUrl and ImageFile are read only in the Loaded handler, so changes after loading
        /// have no effect; ImageFile wins when both are set.
        /// </summary>
        public string ImageUrl
        {
            get;
            set;
        }

        public string ImageFile
        {
            get;
            set;
        }

        /// <summary>
        /// Raised when loading ends, on success and on failure alike.
        /// </summary>
        public event EventHandler StateChanged;

        /// <summary>
        /// Fit the image to allocated height and width.
        /// Keep image aspact ratio.
        /// </summary>
        /// <param name="container">Allocated size</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FitToSize(Size container)
        {
            BitmapImage bitmapImage;
            Size media;
            double scale;

            bitmapImage = Image.Source as BitmapImage;

            media = new Size(bitmapImage.PixelWidth, bitmapImage.PixelHeight);

            // Shrinks in two passes and never enlarges. For example, 800x600 in a 400x400 box
            // scales by 0.5 to 400x300, which already fits in height; 300x900 passes the width
            // check and then scales by 400/900 to about 133x400.
            if (media.Width > container.Width)
            {
                scale = container.Width / media.Width;
                media.Width *= scale;
                media.Height *= scale;
            }

            if (media.Height > container.Height)
            {
                scale = container.Height / media.Height;
                media.Width *= scale;
                media.Height *= scale;
            }

            Width = media.Width;
            Height = media.Height;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            if (ImageFile != null)
            {
                try
                {
                    var bitmapImage = new BitmapImage();
                    // The stream is disposed as soon as SetSource returns, and any failure in
                    // opening or decoding goes to the failed handler.
                    using (var imageStream = Storage.OpenDataFileForReading(ImageFile))
                    {
                        bitmapImage.SetSource(imageStream);
                    }
                    Image.Source = bitmapImage;
                    // Posting through the dispatcher raises StateChanged after the Loaded handler
                    // returns rather than inside it; the handlers receive null event arguments.
                    this.Dispatcher.BeginInvoke(() => Image_ImageOpened(this, null));
                }
                catch
                {
                    this.Dispatcher.BeginInvoke(() => Image_ImageFailed(this, null));
                }
            }
            else if (ImageUrl != null)
            {
                // Handlers are attached before Source is set so the download outcome is not
                // missed; with neither ImageFile nor ImageUrl set, no outcome handler runs.
                Image.ImageOpened += new EventHandler<RoutedEventArgs>(Image_ImageOpened);
                Image.ImageFailed += new EventHandler<ExceptionRoutedEventArgs>(Image_ImageFailed);
                Image.Source = new BitmapImage(new Uri(ImageUrl, UriKind.RelativeOrAbsolute));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Image_ImageOpened(object sender, RoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Collapsed;
            Image.Visibility = Visibility.Visible;
            if (StateChanged != null)
            {
                StateChanged(this, new EventArgs());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Loading.Visibility = Visibility.Collapsed;
            Failed.Visibility = Visibility.Visible;
            if (ImageFile != null)
            {
                // Shows whichever source was attempted, preferring the file name as the Loaded
                // handler does.
                BrokenUrl.Text = ImageFile;
            }
            else
            {
                BrokenUrl.Text = ImageUrl;
            }
            if (StateChanged != null)
            {
                StateChanged(this, new EventArgs());
            }
        }
    }
}
