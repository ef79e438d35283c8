// Stand-in for Silverlight's buttons, range controls, images, media and small services (System.Windows.Controls):
// a click raises Click and runs the Command; a slider moves by the keyboard; images and media raise their opened/failed
// events without drawing.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase),
            new PropertyMetadata(null, (d, e) => ((ButtonBase)d).CommandChanged((ICommand)e.OldValue, (ICommand)e.NewValue)));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase),
            new PropertyMetadata(null, (d, e) => ((ButtonBase)d).UpdateCanExecute()));

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public bool IsPressed { get; private set; }
        public event RoutedEventHandler Click;

        void CommandChanged(ICommand old, ICommand now)
        {
            if (old != null) old.CanExecuteChanged -= OnCanExecuteChanged;
            if (now != null) now.CanExecuteChanged += OnCanExecuteChanged;
            UpdateCanExecute();
        }

        void OnCanExecuteChanged(object sender, EventArgs e) => UpdateCanExecute();
        void UpdateCanExecute() { if (Command != null) IsEnabled = Command.CanExecute(CommandParameter); }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            IsPressed = true;
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!IsPressed) return;
            e.Handled = true;
            IsPressed = false;
            ReleaseMouseCapture();
            if (IsEnabled) OnClick();
        }

        protected virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(ToggleButton),
            new PropertyMetadata(false, (d, e) => ((ToggleButton)d).CheckedChanged((bool?)e.NewValue)));

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public bool IsThreeState { get; set; }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;
        public event RoutedEventHandler Indeterminate;

        void CheckedChanged(bool? value)
        {
            var args = new RoutedEventArgs { OriginalSource = this };
            if (value == true) OnChecked(args);
            else if (value == false) Unchecked?.Invoke(this, args);
            else Indeterminate?.Invoke(this, args);
        }

        internal virtual void OnChecked(RoutedEventArgs args) => Checked?.Invoke(this, args);

        /// <summary>
        /// From the indeterminate state a click checks the button here; Silverlight's ToggleButton
        /// goes from indeterminate to unchecked, so its three-state cycle is unchecked, checked,
        /// indeterminate.
        /// </summary>
        protected virtual void OnToggle() => IsChecked = IsChecked == true ? (IsThreeState ? (bool?)null : false) : true;

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }
    }

    public abstract class RangeBase : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RangeBase), null);
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RangeBase), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(RangeBase),
            new PropertyMetadata(0.0, (d, e) => ((RangeBase)d).ValueChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue))));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, Math.Max(value, Minimum)); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); }
        public double SmallChange { get; set; } = 0.1;
        public double LargeChange { get; set; } = 1;
        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }
}

namespace System.Windows.Controls
{
    public class Button : ButtonBase { }
    public class RepeatButton : ButtonBase
    {
        public int Delay { get; set; } = 500;
        public int Interval { get; set; } = 33;
    }

    /// <summary>
    /// A click only raises Click and runs Command; unlike Silverlight, this stub never navigates to
    /// NavigateUri.
    /// </summary>
    public class HyperlinkButton : ButtonBase
    {
        public Uri NavigateUri { get; set; }
        public string TargetName { get; set; }
    }

    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        protected override void OnToggle() => IsChecked = true;

        internal override void OnChecked(RoutedEventArgs args)
        {
            var root = (UIElement)this;
            while (root.parent != null && !(root.parent is Popup)) root = root.parent;
            foreach (var other in StandIn.Host.Descendants(root).OfType<RadioButton>())
                if (other != this && (GroupName != null ? other.GroupName == GroupName : other.GroupName == null && other.parent == parent))
                    other.IsChecked = false;
            base.OnChecked(args);
        }
    }

    public class ProgressBar : RangeBase
    {
        public ProgressBar() { Maximum = 100; }
        public bool IsIndeterminate { get; set; }
    }

    public class Slider : RangeBase
    {
        public Slider() { Maximum = 10; }
        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        /// <summary>The keyboard moves the thumb: arrows by SmallChange, Page Up/Down by LargeChange, Home/End to the ends.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Right: case Key.Up: Value += SmallChange; break;
                case Key.Left: case Key.Down: Value -= SmallChange; break;
                case Key.PageUp: Value += LargeChange; break;
                case Key.PageDown: Value -= LargeChange; break;
                case Key.Home: Value = Minimum; break;
                case Key.End: Value = Maximum; break;
                default: return;
            }
            e.Handled = true;
        }
    }

    public sealed class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(ImageSource), typeof(Image),
            new PropertyMetadata(null, (d, e) => ((Image)d).SourceChanged(e.OldValue as BitmapImage, e.NewValue as BitmapImage)));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Stretch Stretch { get; set; } = Stretch.Uniform;
        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        void SourceChanged(BitmapImage old, BitmapImage now)
        {
            if (old != null) { old.ImageOpened -= Opened; old.ImageFailed -= Failed; }
            if (now == null) return;
            now.ImageOpened += Opened;
            now.ImageFailed += Failed;
            if (now.State == 1) Dispatcher.BeginInvoke(() => Opened(now, new RoutedEventArgs { OriginalSource = now }));
            if (now.State == 2) Dispatcher.BeginInvoke(() => Failed(now, new ExceptionRoutedEventArgs { ErrorException = now.Error, OriginalSource = now }));
        }

        void Opened(object sender, RoutedEventArgs e) { if (Source == sender) ImageOpened?.Invoke(this, e); }
        void Failed(object sender, ExceptionRoutedEventArgs e) { if (Source == sender) ImageFailed?.Invoke(this, e); }

        /// <summary>
        /// The desired size is always the bitmap's pixel size; Silverlight's Image instead scales
        /// to the space given according to Stretch.
        /// </summary>
        internal override Size MeasureOverrideCore(Size available) =>
            Source is BitmapSource b ? new Size(b.PixelWidth, b.PixelHeight) : new Size();
    }

    public enum MediaElementState { Closed, Opening, Buffering, Playing, Paused, Stopped }

    /// <summary>Plays nothing: opening a source raises MediaOpened when it can be read, MediaFailed when not.</summary>
    public sealed class MediaElement : FrameworkElement
    {
        Uri source;
        int opening;

        public Uri Source { get => source; set { source = value; if (value != null) Open(() => Fetch(value)); } }
        public bool AutoPlay { get; set; } = true;
        public double Volume { get; set; } = 0.5;
        public bool IsMuted { get; set; }
        public TimeSpan Position { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public Stretch Stretch { get; set; }
        public event RoutedEventHandler MediaOpened;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
        /// <summary>
        /// This stub never raises MediaEnded, whereas Silverlight raises it when playback reaches
        /// the end.
        /// </summary>
        public event RoutedEventHandler MediaEnded;

        public void SetSource(Stream stream)
        {
            source = null;
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            Open(ms.ToArray);
        }

        void Open(Func<byte[]> read)
        {
            int id = ++opening;
            CurrentState = MediaElementState.Opening;
            var dispatcher = Dispatcher;
            Task.Run(read).ContinueWith(t => dispatcher.BeginInvoke(() =>
            {
                if (id != opening) return;
                if (t.Exception == null && t.Result.Length > 0)
                {
                    CurrentState = AutoPlay ? MediaElementState.Playing : MediaElementState.Stopped;
                    MediaOpened?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
                }
                else
                {
                    CurrentState = MediaElementState.Closed;
                    MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs { ErrorException = t.Exception?.InnerException ?? new InvalidDataException("Empty media."), OriginalSource = this });
                }
            }));
        }

        static byte[] Fetch(Uri uri)
        {
            if (uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                    return client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            if (uri.IsAbsoluteUri && uri.IsFile) return File.ReadAllBytes(uri.LocalPath);
            throw new FileNotFoundException("Media not found: " + uri.OriginalString);
        }

        public void Play() { if (CurrentState != MediaElementState.Closed) CurrentState = MediaElementState.Playing; }
        public void Pause() { if (CurrentState != MediaElementState.Closed) CurrentState = MediaElementState.Paused; }
        public void Stop() { if (CurrentState != MediaElementState.Closed) CurrentState = MediaElementState.Stopped; }
    }

    /// <summary>Shows no page; it keeps what it was asked to show.</summary>
    public sealed class WebBrowser : FrameworkElement
    {
        public Uri Source { get; set; }
        public string Html { get; private set; }
        public void NavigateToString(string text) => Html = text;
        public void Navigate(Uri uri) => Source = uri;
    }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.RegisterAttached("ToolTip", typeof(object), typeof(ToolTipService), null);
        public static object GetToolTip(DependencyObject element) => element.GetValue(ToolTipProperty);
        public static void SetToolTip(DependencyObject element, object value) => element.SetValue(ToolTipProperty, value);
    }

    public class VisualStateManager : DependencyObject
    {
        /// <summary>There are no visual states here; the state asked for is kept.</summary>
        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            control.VisualState = stateName;
            return true;
        }
    }

    public sealed class OpenFileDialog
    {
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
        public bool Multiselect { get; set; }
        public FileInfo File { get; private set; }
        public IEnumerable<FileInfo> Files { get; private set; } = Enumerable.Empty<FileInfo>();

        /// <summary>True with the file the user picked (StandIn.Input.PickFile); false when cancelled.</summary>
        public bool? ShowDialog()
        {
            // Filter, FilterIndex and Multiselect are ignored and at most one file is returned.
            // Silverlight's dialog applies the filter, can return several files, and throws a
            // SecurityException when not called from a user-initiated event; the stub does not
            // check this.
            var path = StandIn.Input.NextFile();
            if (path == null) return false;
            File = new FileInfo(path);
            Files = new[] { File };
            return true;
        }
    }
}
