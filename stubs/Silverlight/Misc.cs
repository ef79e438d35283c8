// Stand-in for the rest of the Silverlight runtime that ZendeTia names: application settings kept in isolated
// storage, printing (pages are kept, not sent to a printer), the browser bridge (absent out of browser), the
// analytics and COM automation of the plug-in (this host has no GPU and no COM), navigation and resources.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>Application settings, kept in the real isolated storage of the user and the application.</summary>
    public sealed class IsolatedStorageSettings : IDictionary<string, object>
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings application;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => application ??= Load();

        /// <summary>A new run of the plug-in reads the settings again from storage.</summary>
        internal static void Reload() => application = null;

        static IsolatedStorageSettings Load()
        {
            var s = new IsolatedStorageSettings();
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.FileExists(FileName)) return s;
            using var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read);
            foreach (var e in XElement.Load(stream).Elements("setting"))
            {
                var text = e.Value;
                object v = (string)e.Attribute("type") switch
                {
                    "bool" => bool.Parse(text),
                    "int" => int.Parse(text, CultureInfo.InvariantCulture),
                    "long" => long.Parse(text, CultureInfo.InvariantCulture),
                    "double" => double.Parse(text, CultureInfo.InvariantCulture),
                    "DateTime" => DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                    _ => text,
                };
                s.values[(string)e.Attribute("key")] = v;
            }
            return s;
        }

        public void Save()
        {
            var root = new XElement("settings");
            foreach (var kv in values)
            {
                // Only bool, int, long, double, DateTime, string and null values can be saved
                // here, and any other type throws NotSupportedException. Silverlight's settings
                // serialize any type the data contract serializer can handle.
                var (type, text) = kv.Value switch
                {
                    bool b => ("bool", b.ToString()),
                    int i => ("int", i.ToString(CultureInfo.InvariantCulture)),
                    long l => ("long", l.ToString(CultureInfo.InvariantCulture)),
                    double d => ("double", d.ToString("R", CultureInfo.InvariantCulture)),
                    DateTime t => ("DateTime", t.ToString("o", CultureInfo.InvariantCulture)),
                    string str => ("string", str),
                    null => ("string", null),
                    _ => throw new NotSupportedException("Cannot keep a " + kv.Value.GetType().Name + " in the settings."),
                };
                root.Add(new XElement("setting", new XAttribute("key", kv.Key), new XAttribute("type", type), text));
            }
            using var store = IsolatedStorageFile.GetUserStoreForApplication();
            using var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write);
            root.Save(stream);
        }

        public object this[string key] { get => values[key]; set => values[key] = value; }
        public ICollection<string> Keys => values.Keys;
        public ICollection<object> Values => values.Values;
        public int Count => values.Count;
        public bool IsReadOnly => false;
        public void Add(string key, object value) => values.Add(key, value);
        public void Add(KeyValuePair<string, object> item) => values.Add(item.Key, item.Value);
        public void Clear() => values.Clear();
        public bool Contains(string key) => values.ContainsKey(key);
        public bool Contains(KeyValuePair<string, object> item) => values.ContainsKey(item.Key);
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, arrayIndex);
        public bool Remove(string key) => values.Remove(key);
        public bool Remove(KeyValuePair<string, object> item) => values.Remove(item.Key);
        public bool TryGetValue(string key, out object value) => values.TryGetValue(key, out value);
        public bool TryGetValue<T>(string key, out T value)
        {
            if (values.TryGetValue(key, out var v) && v is T t) { value = t; return true; }
            value = default;
            return false;
        }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => values.GetEnumerator();
    }
}

namespace System.Windows.Printing
{
    public sealed class PrintPageEventArgs : EventArgs
    {
        internal PrintPageEventArgs(Size area) { PrintableArea = area; }
        public UIElement PageVisual { get; set; }
        public bool HasMorePages { get; set; }
        public Size PrintableArea { get; }
        /// <summary>
        /// The margins are always 48 on each side here; in Silverlight they come from the chosen
        /// printer.
        /// </summary>
        public Thickness PageMargins { get; } = new Thickness(48);
    }

    public sealed class BeginPrintEventArgs : EventArgs { }
    public sealed class EndPrintEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    /// <summary>Prints by asking for pages until there are no more; the host keeps each page's visual.</summary>
    public sealed class PrintDocument : DependencyObject
    {
        public int PrintedPageCount { get; private set; }
        public event EventHandler<BeginPrintEventArgs> BeginPrint;
        public event EventHandler<PrintPageEventArgs> PrintPage;
        public event EventHandler<EndPrintEventArgs> EndPrint;

        public void Print(string documentName)
        {
            Dispatcher.BeginInvoke(() =>
            {
                BeginPrint?.Invoke(this, new BeginPrintEventArgs());
                var end = new EndPrintEventArgs();
                try
                {
                    PrintPageEventArgs args;
                    do
                    {
                        args = new PrintPageEventArgs(StandIn.Host.Options.PrintableArea);
                        PrintPage?.Invoke(this, args);
                        if (args.PageVisual == null) break;
                        StandIn.Host.PrintedPages.Add(args.PageVisual);
                        PrintedPageCount++;
                    } while (args.HasMorePages);
                }
                catch (Exception e) { end.Error = e; }
                EndPrint?.Invoke(this, end);
            });
        }
    }
}

namespace System.Windows.Browser
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string html) => Net.WebUtility.HtmlDecode(html);
        public static string HtmlEncode(string html) => Net.WebUtility.HtmlEncode(html);
        public static string UrlEncode(string url) => Net.WebUtility.UrlEncode(url);
        public static string UrlDecode(string url) => Net.WebUtility.UrlDecode(url);
    }

    public sealed class HtmlWindow
    {
        /// <summary>Out of browser there is no page to run script in.</summary>
        public object Eval(string code) => throw new InvalidOperationException("The HTML bridge is not available out of browser.");
        /// <summary>
        /// Alert only records the message on the host. In Silverlight with the HTML bridge
        /// disabled, reading HtmlPage.Window already throws InvalidOperationException.
        /// </summary>
        public void Alert(string message) => StandIn.Host.Messages.Add(message);
    }

    public static class HtmlPage
    {
        public static bool IsEnabled => false;
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }
}

namespace System.Windows
{
    /// <summary>The plug-in's performance and GPU information; this host has no GPU.</summary>
    public sealed class Analytics
    {
        public ReadOnlyCollection<GpuInformation> GpuCollection { get; } = new ReadOnlyCollection<GpuInformation>(new List<GpuInformation>());
        /// <summary>
        /// Both loads are always zero here, unlike Silverlight, which reports measured values.
        /// </summary>
        public float AverageProcessLoad => 0;
        public float AverageProcessorLoad => 0;
    }

    public sealed class GpuInformation
    {
        public int DeviceId { get; internal set; }
        public int VendorId { get; internal set; }
        public string DriverVersion { get; internal set; }
    }
}

namespace System.Runtime.InteropServices.Automation
{
    /// <summary>COM automation; there is none on this host.</summary>
    public static class AutomationFactory
    {
        public static bool IsAvailable => false;
        public static object CreateObject(string progID) => throw new NotSupportedException("COM automation is not available.");
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; }
        public Uri Uri { get; }
    }

    public sealed class NavigationService
    {
        /// <summary>
        /// Navigate never navigates here and always returns false; Silverlight's returns true when
        /// the navigation is not cancelled.
        /// </summary>
        public bool Navigate(Uri source) => false;
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; ContentType = contentType; }
        public Stream Stream { get; }
        public string ContentType { get; }
    }
}

namespace System.Windows.Ink
{
    public sealed class Stroke : DependencyObject { }
}
