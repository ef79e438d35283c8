// Stand-in for the Silverlight plug-in's application model (System.Windows): Application, the out-of-browser
// Window, Deployment, MessageBox and Clipboard. What the plug-in would decide (install state, trust, the
// update check's answer, the user's answers) comes from the stand-in host (StandIn.Host, StandIn.Input).
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.ComponentModel
{
    public class ClosingEventArgs : CancelEventArgs
    {
        public ClosingEventArgs(bool isCancelable) { IsCancelable = isCancelable; }
        public bool IsCancelable { get; }
    }
}

namespace System.Windows
{
    public class StartupEventArgs : EventArgs
    {
        public IDictionary<string, string> InitParams { get; } = new Dictionary<string, string>();
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class CheckAndDownloadUpdateCompletedEventArgs : EventArgs
    {
        internal CheckAndDownloadUpdateCompletedEventArgs(bool available, Exception error) { UpdateAvailable = available; Error = error; }
        public bool UpdateAvailable { get; }
        public Exception Error { get; }
    }

    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    public class Application
    {
        UIElement rootVisual;

        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            MainWindow = new Window();
            Host = new SilverlightHost();
            InstallState = StandIn.Host.Options.Installed ? InstallState.Installed : InstallState.NotInstalled;
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public Window MainWindow { get; }
        public SilverlightHost Host { get; }
        public bool IsRunningOutOfBrowser => StandIn.Host.Options.OutOfBrowser;
        public bool HasElevatedPermissions => StandIn.Host.Options.OutOfBrowser && StandIn.Host.Options.ElevatedTrust;
        public InstallState InstallState { get; private set; }

        public UIElement RootVisual
        {
            get => rootVisual;
            set
            {
                if (rootVisual != null) throw new InvalidOperationException("RootVisual can be set only once.");
                rootVisual = value;
                value.OnTreeChanged();
            }
        }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;
        public event EventHandler InstallStateChanged;

        internal static bool IsLiveRoot(UIElement e) => Current != null && Current.rootVisual == e;

        internal void RaiseStartup() => Startup?.Invoke(this, new StartupEventArgs());

        internal void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>Hands an exception from a handler to UnhandledException; returns whether the application handled it.</summary>
        internal static bool ReportUnhandled(Exception ex)
        {
            StandIn.Host.UnhandledExceptions.Add(ex);
            var app = Current;
            if (app?.UnhandledException == null) return false;
            var args = new ApplicationUnhandledExceptionEventArgs(ex, false);
            app.UnhandledException(app, args);
            return args.Handled;
        }

        /// <summary>
        /// Nothing contacts a server here: the outcome comes from the host's options, read at the
        /// time of the call. The completion event runs only once the dispatcher queue is pumped.
        /// </summary>
        public void CheckAndDownloadUpdateAsync()
        {
            var answer = StandIn.Host.Options.UpdateAnswer;
            Dispatcher.Current.BeginInvoke(() => CheckAndDownloadUpdateCompleted?.Invoke(this, new CheckAndDownloadUpdateCompletedEventArgs(
                answer == StandIn.UpdateAnswer.UpdateDownloaded,
                answer == StandIn.UpdateAnswer.PlatformNotSupported ? new PlatformNotSupportedException("The platform requirements of the update are not met.") : null)));
        }

        /// <summary>
        /// Unlike Silverlight, which asks the user in an install dialog, this needs no consent. It
        /// raises InstallStateChanged for Installing and then for Installed, and returns true.
        /// </summary>
        public bool Install()
        {
            if (InstallState == InstallState.Installed) throw new InvalidOperationException("The application is already installed.");
            InstallState = InstallState.Installing;
            InstallStateChanged?.Invoke(this, EventArgs.Empty);
            InstallState = InstallState.Installed;
            InstallStateChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            var s = resourceLocator.OriginalString.TrimStart('/');
            int semi = s.IndexOf(';');
            var asmName = s.Substring(0, semi);
            var path = s.Substring(s.IndexOf("component/", StringComparison.Ordinal) + "component/".Length);
            var asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == asmName) ?? Assembly.Load(asmName);
            XamlLoader.LoadComponent(component, ReadResource(asm, path) ?? throw new IOException("Component not found: " + resourceLocator));
        }

        internal static string ReadResource(Assembly asm, string path)
        {
            var name = asm.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
            if (name == null) return null;
            using var reader = new StreamReader(asm.GetManifestResourceStream(name));
            return reader.ReadToEnd();
        }

        static readonly Dictionary<Assembly, ResourceDictionary> themes = new Dictionary<Assembly, ResourceDictionary>();

        /// <summary>The default style of a control type, from Themes/generic.xaml of the type's assembly.</summary>
        internal static Style ThemeStyle(Type key)
        {
            if (!themes.TryGetValue(key.Assembly, out var dict))
            {
                var xaml = ReadResource(key.Assembly, "Themes/generic.xaml");
                dict = xaml == null ? new ResourceDictionary() : (ResourceDictionary)XamlReader.Load(xaml);
                themes[key.Assembly] = dict;
            }
            return dict[key] as Style;
        }
    }

    public class Window : DependencyObject
    {
        public double Width { get; set; } = 1024;
        public double Height { get; set; } = 768;
        public double Top { get; set; }
        public double Left { get; set; }
        public string Title { get; set; }
        public bool TopMost { get; set; }
        public WindowState WindowState { get; set; }
        public bool IsClosed { get; private set; }
        public event EventHandler<ClosingEventArgs> Closing;

        public void Close()
        {
            if (IsClosed) return;
            var args = new ClosingEventArgs(true);
            Closing?.Invoke(this, args);
            if (args.Cancel) return;
            IsClosed = true;
            Application.Current?.RaiseExit();
        }

        /// <summary>
        /// DragMove and DragResize only record the request in the host's window actions, and
        /// Activate does nothing, while Silverlight moves, resizes or brings the window to the
        /// front.
        /// </summary>
        public void DragMove() => StandIn.Host.WindowActions.Add("DragMove");
        public void DragResize(WindowResizeEdge resizeEdge) => StandIn.Host.WindowActions.Add("DragResize " + resizeEdge);
        public void Activate() { }
    }

    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText) => Show(messageText, "", MessageBoxButton.OK);

        /// <summary>
        /// No dialog is shown. The text is recorded and a queued answer is consumed even for an
        /// OK-only box. Any answer other than Cancel comes back as OK.
        /// </summary>
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            StandIn.Host.Messages.Add(string.IsNullOrEmpty(caption) ? messageText : caption + ": " + messageText);
            var answer = StandIn.Input.NextMessageBoxAnswer();
            if (button == MessageBoxButton.OK) return MessageBoxResult.OK;
            return answer == MessageBoxResult.Cancel ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// A static string takes the place of the system clipboard. It starts empty and has no
        /// user-initiated or permission prompt, which Silverlight has.
        /// </summary>
        static string text = "";
        public static bool ContainsText() => text.Length > 0;
        public static string GetText() => text;
        public static void SetText(string value) => text = value ?? throw new ArgumentNullException(nameof(value));
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Content Content { get; } = new Content();
        public Settings Settings { get; } = new Settings();
    }

    public class Content
    {
        public double ActualWidth => StandIn.Host.Options.ContentWidth;
        public double ActualHeight => StandIn.Host.Options.ContentHeight;
        public bool IsFullScreen { get; set; }
        /// <summary>
        /// Nothing raises Resized here, and the sizes are fixed by the host's options, whereas
        /// Silverlight raises it when the plug-in's content area changes size.
        /// </summary>
        public event EventHandler Resized;
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}
