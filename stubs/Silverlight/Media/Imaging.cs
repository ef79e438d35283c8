// Stand-in for Silverlight's bitmaps (System.Windows.Media.Imaging) and animation (System.Windows.Media.Animation).
// Bitmaps read the width and height of PNG and JPEG data (from a stream, a file, the application's resources
// or the web) and raise ImageOpened or ImageFailed; WriteableBitmap records what it rendered and its size.
// Storyboards do not animate: Begin completes on the dispatcher.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Markup;

namespace System.Windows.Media.Imaging
{
    [Flags]
    public enum BitmapCreateOptions { None = 0, DelayCreation = 2, IgnoreImageCache = 8, BackgroundCreation = 16 }

    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        /// <summary>Reads the image's size from its PNG or JPEG header; other data is not an image.</summary>
        public void SetSource(Stream streamSource)
        {
            var ms = new MemoryStream();
            streamSource.CopyTo(ms);
            var (w, h) = ReadSize(ms.ToArray());
            PixelWidth = w;
            PixelHeight = h;
        }

        internal static (int, int) ReadSize(byte[] b)
        {
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
                return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
            if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF) { i++; continue; }
                    byte marker = b[i + 1];
                    int len = (b[i + 2] << 8) | b[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                        return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                    i += 2 + len;
                }
            }
            throw new InvalidOperationException("The data is not a PNG or JPEG image.");
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        Uri uriSource;
        internal int State; // 0 loading or unset, 1 opened, 2 failed
        internal Exception Error;

        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        /// <summary>
        /// CreateOptions is stored but never read, so every image starts loading in the background
        /// as soon as UriSource is set, whereas in Silverlight these options control delayed
        /// creation and caching.
        /// </summary>
        public BitmapCreateOptions CreateOptions { get; set; }
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public Uri UriSource
        {
            get => uriSource;
            set { uriSource = value; State = 0; if (value != null) Load(value); }
        }

        void Load(Uri uri)
        {
            var dispatcher = Threading.Dispatcher.Current;
            Task.Run(() => Fetch(uri)).ContinueWith(t => dispatcher.BeginInvoke(() =>
            {
                if (uriSource != uri) return;
                try
                {
                    if (t.Exception != null) throw t.Exception.InnerException;
                    SetSource(new MemoryStream(t.Result));
                    State = 1;
                    ImageOpened?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                }
                catch (Exception e)
                {
                    State = 2;
                    Error = e;
                    ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs { ErrorException = e, OriginalSource = this });
                }
            }));
        }

        static byte[] Fetch(Uri uri)
        {
            if (uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                    return client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            if (uri.IsAbsoluteUri && uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
            var path = uri.OriginalString;
            int c = path.IndexOf("component/", StringComparison.Ordinal);
            if (c >= 0) path = path.Substring(c + "component/".Length);
            path = path.TrimStart('/');
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                var name = asm.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
                if (name == null) continue;
                using var s = asm.GetManifestResourceStream(name);
                var ms = new MemoryStream();
                s.CopyTo(ms);
                return ms.ToArray();
            }
            throw new FileNotFoundException("Image not found: " + uri.OriginalString);
        }
    }

    /// <summary>A bitmap of an element as rendered; here it keeps the element and the size the render would have.</summary>
    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { PixelWidth = pixelWidth; PixelHeight = pixelHeight; Pixels = new int[Math.Max(0, pixelWidth * pixelHeight)]; }
        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight) { }
        public WriteableBitmap(UIElement element, Transform transform)
        {
            var fe = element as FrameworkElement;
            var size = (transform ?? new ScaleTransform()).Transform(new Point(fe?.ActualWidth ?? 0, fe?.ActualHeight ?? 0));
            PixelWidth = (int)Math.Ceiling(size.X);
            PixelHeight = (int)Math.Ceiling(size.Y);
            Pixels = new int[PixelWidth * PixelHeight];
            Render(element, transform);
        }

        public int[] Pixels { get; private set; }

        /// <summary>The elements rendered into this bitmap, in order.</summary>
        public List<UIElement> RenderedElements { get; } = new List<UIElement>();

        /// <summary>
        /// Render only records the element here, and Invalidate does nothing, so Pixels stay all
        /// zero, whereas Silverlight's WriteableBitmap draws the element into the pixel buffer when
        /// Invalidate is called.
        /// </summary>
        public void Render(UIElement element, Transform transform) => RenderedElements.Add(element);
        public void Invalidate() { }
    }
}

namespace System.Windows.Media.Animation
{
    public enum FillBehavior { HoldEnd = 0, Stop = 1 }
    public enum ClockState { Active, Filling, Stopped }

    public abstract class Timeline : DependencyObject
    {
        internal string Name;
        public Duration Duration { get; set; }
        public TimeSpan? BeginTime { get; set; } = TimeSpan.Zero;
        public FillBehavior FillBehavior { get; set; }
        public bool AutoReverse { get; set; }
        public double SpeedRatio { get; set; } = 1;
        public event EventHandler Completed;
        internal void RaiseCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public sealed class TimelineCollection : List<Timeline> { }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = DependencyProperty.RegisterAttached("TargetName", typeof(string), typeof(Storyboard), null);
        public static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        ClockState state = ClockState.Stopped;

        public TimelineCollection Children { get; } = new TimelineCollection();

        public static void SetTargetName(Timeline element, string name) => element.SetValue(TargetNameProperty, name);
        public static string GetTargetName(Timeline element) => (string)element.GetValue(TargetNameProperty);
        public static void SetTargetProperty(Timeline element, PropertyPath path) => element.SetValue(TargetPropertyProperty, path);
        public static PropertyPath GetTargetProperty(Timeline element) => (PropertyPath)element.GetValue(TargetPropertyProperty);
        /// <summary>
        /// The target is ignored in this stub, whereas Silverlight's SetTarget makes the timeline
        /// animate that object.
        /// </summary>
        public static void SetTarget(Timeline timeline, DependencyObject target) { }

        /// <summary>Starts the storyboard; without animation it completes on the next turn of the dispatcher.</summary>
        public void Begin()
        {
            state = ClockState.Active;
            // Nothing is animated here, and Duration, BeginTime, AutoReverse and SpeedRatio are
            // ignored. Completed is raised for each child and then for the storyboard on the next
            // dispatcher turn, whereas Silverlight first changes the target properties over the
            // duration.
            Dispatcher.BeginInvoke(() =>
            {
                if (state != ClockState.Active) return;
                state = FillBehavior == FillBehavior.Stop ? ClockState.Stopped : ClockState.Filling;
                foreach (var c in Children) c.RaiseCompleted();
                RaiseCompleted();
            });
        }

        public void Stop() => state = ClockState.Stopped;
        /// <summary>
        /// Pause and Resume do nothing here, unlike Silverlight, where Pause holds the animated
        /// values until Resume is called.
        /// </summary>
        public void Pause() { }
        public void Resume() { }
        public ClockState GetCurrentState() => state;
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        public double? By { get; set; }
    }
}
