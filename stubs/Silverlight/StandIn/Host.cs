// The stand-in host: does the Silverlight plug-in's part for a headless run. It starts an Application as the
// plug-in would (out of browser with elevated trust by default), pumps the dispatcher, answers the update
// check, keeps the messages and unhandled exceptions, and prints the visible tree as indented text. Web requests
// (.NET's own WebClient and HttpWebRequest) read the response whole before handing its stream over, as in Silverlight.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace StandIn
{
    public enum UpdateAnswer { NoUpdate, UpdateDownloaded, PlatformNotSupported }

    public class HostOptions
    {
        public bool OutOfBrowser { get; set; } = true;
        public bool ElevatedTrust { get; set; } = true;
        public bool Installed { get; set; } = true;
        public UpdateAnswer UpdateAnswer { get; set; }
        public double ContentWidth { get; set; } = 1024;
        public double ContentHeight { get; set; } = 768;
        public Size PrintableArea { get; set; } = new Size(816, 1056);
    }

    public static class Host
    {
        public static HostOptions Options { get; private set; } = new HostOptions();
        public static List<string> Messages { get; } = new List<string>();
        public static List<Exception> UnhandledExceptions { get; } = new List<Exception>();
        public static List<string> WindowActions { get; } = new List<string>();
        public static List<UIElement> PrintedPages { get; } = new List<UIElement>();
        internal static readonly List<Popup> OpenPopups = new List<Popup>();

        /// <summary>Creates the application and raises Startup as the plug-in does, then runs what that queued.</summary>
        public static T Start<T>(Func<T> create, HostOptions options = null) where T : Application
        {
            Options = options ?? new HostOptions();
            Dispatcher.Reset();
            Messages.Clear();
            UnhandledExceptions.Clear();
            WindowActions.Clear();
            PrintedPages.Clear();
            OpenPopups.Clear();
            UIElement.Captured = null;
            FocusManager.Focused = null;
            Input.Reset();
            IsolatedStorageSettings.Reload();
            WebRequest.RegisterPrefix("http://", BufferedWebRequests.Instance);
            WebRequest.RegisterPrefix("https://", BufferedWebRequests.Instance);
            var app = create();
            try { app.RaiseStartup(); }
            catch (Exception e) { if (!Application.ReportUnhandled(e)) throw; }
            DoEvents();
            return app;
        }

        public static bool IsRunning => Application.Current != null && !Application.Current.MainWindow.IsClosed;

        /// <summary>Runs the dispatcher until nothing is queued or due.</summary>
        public static void DoEvents()
        {
            var d = Dispatcher.Current;
            for (int i = 0; i < 10000 && d.ProcessQueue(); i++) { }
        }

        /// <summary>Pumps the dispatcher until the condition holds (background work, timers), up to the timeout.</summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (true)
            {
                DoEvents();
                if (condition()) return true;
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(1);
            }
        }

        /// <summary>Pumps the dispatcher for a while (lets timers run).</summary>
        public static void Wait(int milliseconds) => WaitUntil(() => false, milliseconds);

        /// <summary>The roots of what is on screen: the root visual and the open popups (child windows, menus).</summary>
        public static IEnumerable<UIElement> Roots
        {
            get
            {
                if (Application.Current?.RootVisual != null) yield return Application.Current.RootVisual;
                foreach (var p in OpenPopups.ToList()) if (p.Child != null) yield return p.Child;
            }
        }

        public static IEnumerable<ChildWindow> OpenWindows => OpenPopups.Select(p => p.Child).OfType<ChildWindow>();

        /// <summary>Every element on screen, in tree order, visible or not.</summary>
        public static IEnumerable<UIElement> All() => Roots.SelectMany(Descendants);

        public static IEnumerable<UIElement> Descendants(UIElement root)
        {
            yield return root;
            foreach (var c in root.VisualChildren.ToList())
                foreach (var d in Descendants(c)) yield return d;
        }

        /// <summary>The element on screen with this x:Name (and type).</summary>
        public static T Find<T>(string name) where T : FrameworkElement =>
            All().OfType<T>().FirstOrDefault(e => e.Name == name);

        /// <summary>Whether the element is on screen: in the live tree, visible, and not in a closed drop-down or a collapsed tree item.</summary>
        public static bool IsVisible(UIElement e)
        {
            for (var x = e; x != null; x = x.parent)
                if (x.Visibility != Visibility.Visible || Hidden(x)) return false;
            return e.IsLive;
        }

        static bool Hidden(UIElement itemsHost) => itemsHost is ItemsHostPanel h &&
            (h.Owner is ComboBox c && !c.IsDropDownOpen || h.Owner is TreeViewItem t && !t.IsExpanded);

        /// <summary>The visible tree as indented text: type, x:Name, and the text or content shown.</summary>
        public static string Dump()
        {
            var sb = new StringBuilder();
            foreach (var r in Roots) Dump(r, 0, sb);
            return sb.ToString();
        }

        static void Dump(UIElement e, int depth, StringBuilder sb)
        {
            if (e.Visibility != Visibility.Visible || Hidden(e)) return;
            sb.Append(' ', depth * 2).Append(e.GetType().Name);
            if (e is FrameworkElement fe && !string.IsNullOrEmpty(fe.Name)) sb.Append(" #").Append(fe.Name);
            var text = TextOf(e);
            if (!string.IsNullOrEmpty(text)) sb.Append(" \"").Append(text.Replace("\n", "\\n")).Append('"');
            if (e is ToggleButton tb && tb.IsChecked == true) sb.Append(" [checked]");
            if (e is ListBoxItem li && li.IsSelected || e is TreeViewItem ti && ti.IsSelected) sb.Append(" [selected]");
            if (e is Control c && !c.IsEnabled) sb.Append(" [disabled]");
            sb.AppendLine();
            foreach (var child in e.VisualChildren.ToList()) Dump(child, depth + 1, sb);
        }

        static string TextOf(UIElement e) => e switch
        {
            TextBlock t => t.Text,
            TextBox t => t.Text,
            AutoCompleteBox a => a.Text,
            RichTextBox r => r.PlainText,
            ChildWindow w => w.Title as string,
            ContentControl c when c.Content is string || c.Content is ValueType => Convert.ToString(c.Content),
            ComboBox c => Convert.ToString(c.SelectedItem is ContentControl i ? i.Content : c.SelectedItem),
            ProgressBar p => p.Value + "/" + p.Maximum,
            _ => null,
        };
    }

    /// <summary>Silverlight's AllowReadStreamBuffering default: the response stream is the whole body, with its Length.</summary>
    sealed class BufferedWebRequests : IWebRequestCreate
    {
        internal static readonly BufferedWebRequests Instance = new BufferedWebRequests();

        public WebRequest Create(Uri uri)
        {
            var request = (HttpWebRequest)WebRequest.CreateDefault(uri);
            request.AllowReadStreamBuffering = true;
            return request;
        }
    }
}
