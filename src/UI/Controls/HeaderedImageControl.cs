/*
 * Shows a header plus an image whose source, width and height are dependency properties forwarded
 * to a template part named PART_Image. Each change callback copies its new value onto the part
 * only once the template has supplied it. OnApplyTemplate then copies all three current values, so
 * values set before the template loads still reach the image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Browser;

namespace ZendeTia
{
    public class HeaderedImageControl : HeaderedContentControl
    {

        #region Image Handling
        /// <summary>
        /// Defaults to null, so the image shows nothing until a source is set.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource",
            typeof(ImageSource),
            typeof(HeaderedImageControl),
            new PropertyMetadata(null, OnImageSourcePropertyChanged));


        private static void OnImageSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HeaderedImageControl;
            ImageSource source = e.NewValue as ImageSource;
            if (control != null)
            {
                // _image is null before OnApplyTemplate runs or when the template has no
                // PART_Image; the value then stays in the property until OnApplyTemplate copies
                // it.
                if (control._image != null)
                {
                    control._image.Source = source;
                }
            }
        }

        public ImageSource ImageSource
        {
            get
            {
                return GetValue(ImageSourceProperty) as ImageSource;
            }
            set
            {
                SetValue(ImageSourceProperty, value);
            }
        }
        /// <summary>
        /// The NaN default leaves the image's Width on automatic sizing until a number is set.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth",
            typeof(double),
            typeof(HeaderedImageControl),
            new PropertyMetadata(double.NaN, OnImageWidthPropertyChanged));


        private static void OnImageWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HeaderedImageControl;
            // The unboxing cast holds because the property is registered as double.
            double width = (double)e.NewValue;
            if (control != null)
            {
                if (control._image != null)
                {
                    control._image.Width = width;
                }
            }
        }

        public double ImageWidth
        {
            get
            {
                return (double)GetValue(ImageWidthProperty);
            }
            set
            {
                SetValue(ImageWidthProperty, value);
            }
        }
        /// <summary>
        /// As with ImageWidth, NaN keeps the image's Height automatic until a value is given.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight",
            typeof(double),
            typeof(HeaderedImageControl),
            new PropertyMetadata(double.NaN, OnImageHeightPropertyChanged));


        private static void OnImageHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as HeaderedImageControl;
            double height = (double)e.NewValue;
            if (control != null)
            {
                if (control._image != null)
                {
                    control._image.Height = height;
                }
            }
        }

        public double ImageHeight
        {
            get
            {
                return (double)GetValue(ImageHeightProperty);
            }
            set
            {
                SetValue(ImageHeightProperty, value);
            }
        }
        private Image _image;
        #endregion

        #region Override

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The direct cast throws if PART_Image exists but is not an Image; a template without
            // that part leaves _image null, and the callbacks then skip it.
            _image = (Image)base.GetTemplateChild("PART_Image");
            if (_image != null)
            {
                // Copies the values stored so far. For example, an ImageWidth of 80 set in XAML
                // before the template applied was skipped by its callback while _image was null,
                // and lands here.
                _image.Source = this.ImageSource;
                _image.Width = this.ImageWidth;
                _image.Height = this.ImageHeight;
            }
        }
        #endregion
    }
}
