// Stand-in for Silverlight's XAML parser (System.Windows.Markup): builds the object tree of a XAML document,
// as Application.LoadComponent and XamlReader.Load do, for what ZendeTia's XAML uses: elements by namespace,
// attributes converted to the property type, property elements, content properties, attached properties and
// events, x:Name, x:Key resources, {Binding}, {StaticResource}, {TemplateBinding}, {x:Null}, event handlers on
// the root object, and templates kept as XAML until they are loaded.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    public static class XamlReader
    {
        /// <summary>
        /// Unlike Silverlight's XamlReader.Load, this does not require the text to declare a
        /// default XML namespace, because an element in no namespace is looked up in the
        /// presentation namespaces.
        /// </summary>
        public static object Load(string xaml) => new XamlLoader(null, null, null).Build(XElement.Parse(xaml, LoadOptions.SetLineInfo), null);
    }

    /// <summary>What a template needs to build its content later: the root object for handlers and the resources in scope.</summary>
    internal sealed class XamlContext
    {
        internal object EventRoot;
        internal List<object> Scopes;
    }

    internal sealed class XamlLoader
    {
        internal const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationNamespaces =
        {
            "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Shapes",
            "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Media.Effects",
            "System.Windows.Documents", "System.Windows.Data", "System.Windows.Input", "System.Windows.Navigation",
        };
        static readonly string[] TelerikNamespaces = { "Telerik.Windows.Controls", "Telerik.Windows.Controls.DragDrop", "Telerik.Windows" };
        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();

        readonly object eventRoot;
        readonly List<object> scopes;
        readonly FrameworkElement templatedParent;
        internal readonly Dictionary<string, object> Names = new Dictionary<string, object>();

        internal XamlLoader(object eventRoot, XamlContext context, FrameworkElement templatedParent)
        {
            this.eventRoot = eventRoot ?? context?.EventRoot;
            scopes = context?.Scopes != null ? new List<object>(context.Scopes) : new List<object>();
            this.templatedParent = templatedParent;
        }

        internal static void LoadComponent(object component, string xaml)
        {
            var loader = new XamlLoader(component, null, null);
            if (component is FrameworkElement fe) fe.NameScope = loader.Names;
            loader.Build(XElement.Parse(xaml, LoadOptions.SetLineInfo), component);
        }

        internal static DependencyObject LoadTemplate(XElement content, XamlContext context, FrameworkElement templatedParent)
        {
            var loader = new XamlLoader(null, context, templatedParent);
            var result = loader.Build(content, null);
            if (result is FrameworkElement fe && loader.Names.Count > 0) fe.NameScope = loader.Names;
            return (DependencyObject)result;
        }

        Exception Error(XObject at, string message)
        {
            var li = (IXmlLineInfo)at;
            return new XamlParseException(message + (li.HasLineInfo() ? " (line " + li.LineNumber + ")" : ""));
        }

        internal object Build(XElement el, object instance)
        {
            Type type = instance?.GetType() ?? ResolveType(el.Name, el);
            if (instance == null)
            {
                if (IsTextValueType(type)) return ConvertFromString(el.Value.Trim(), type, el);
                if (typeof(FrameworkTemplate).IsAssignableFrom(type)) return BuildTemplate(el, type);
                instance = Activator.CreateInstance(type, true);
            }
            if (instance is FrameworkElement tfe && templatedParent != null) tfe.templatedParent = templatedParent;
            scopes.Add(instance);
            try
            {
                foreach (var a in el.Attributes().OrderBy(a => a.Name.LocalName == "TargetType" ? 0 : 1)) SetAttribute(instance, el, a);
                var contentItems = new List<object>();
                foreach (var node in el.Nodes())
                {
                    if (node is XElement child)
                    {
                        if (child.Name.LocalName.Contains('.')) SetPropertyElement(instance, child);
                        else contentItems.Add(BuildChild(child, instance));
                    }
                    else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
                        contentItems.Add(text.Value.Trim());
                }
                if (contentItems.Count > 0) SetContent(instance, contentItems, el);
                if (templatedParent != null && instance is ContentPresenter cp) cp.BindToTemplatedParent();
                if (templatedParent != null && instance is ItemsPresenter ip) ip.Attach();
            }
            finally { scopes.RemoveAt(scopes.Count - 1); }
            return instance;
        }

        object BuildChild(XElement child, object owner)
        {
            var obj = Build(child, null);
            return obj;
        }

        object BuildTemplate(XElement el, Type type)
        {
            var template = (FrameworkTemplate)Activator.CreateInstance(type, true);
            foreach (var a in el.Attributes()) SetAttribute(template, el, a);
            foreach (var child in el.Elements())
            {
                if (child.Name.LocalName.Contains('.')) SetPropertyElement(template, child);
                else template.Content = child;
            }
            template.Context = new XamlContext { EventRoot = eventRoot, Scopes = new List<object>(scopes) };
            return template;
        }

        static bool IsTextValueType(Type t) => t.IsPrimitive || t == typeof(string) || t == typeof(decimal) || t.IsEnum;

        // ---------------------------------------------------------------- types

        internal Type ResolveType(XName name, XElement context)
        {
            var t = TryResolveType(name.NamespaceName, name.LocalName);
            if (t == null) throw Error(context, "Unknown XAML type " + name);
            return t;
        }

        static Type TryResolveType(string ns, string local)
        {
            string key = ns + "|" + local;
            lock (typeCache)
                if (typeCache.TryGetValue(key, out var cached)) return cached;
            IEnumerable<string> candidates;
            // Any namespace under schemas.microsoft.com, and any namespace not matched below,
            // falls back to the presentation namespaces, and every loaded assembly is searched, so
            // a type that Silverlight's parser would reject as unmapped can still resolve here.
            if (ns == PresentationNs || ns.EndsWith("/presentation/sdk") || ns.StartsWith("http://schemas.microsoft.com/"))
                candidates = PresentationNamespaces;
            else if (ns.Contains("telerik")) candidates = TelerikNamespaces;
            else if (ns.StartsWith("clr-namespace:")) candidates = new[] { ns.Substring(14).Split(';')[0] };
            else if (ns == XamlNs) candidates = new[] { "System" };
            else candidates = PresentationNamespaces;
            Type found = null;
            foreach (var c in candidates)
            {
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    found = asm.GetType(c + "." + local, false);
                    if (found != null) break;
                }
                if (found != null) break;
            }
            lock (typeCache) typeCache[key] = found;
            return found;
        }

        // ---------------------------------------------------------------- members

        void SetAttribute(object target, XElement el, XAttribute a)
        {
            if (a.IsNamespaceDeclaration) return;
            var ns = a.Name.NamespaceName;
            var local = a.Name.LocalName;
            if (ns == XamlNs)
            {
                if (local == "Name") SetName(target, a.Value);
                return;
            }
            // Attributes in any other namespace, such as design-time ones, are skipped here
            // whether or not mc:Ignorable lists that namespace, while Silverlight's parser ignores
            // only namespaces marked ignorable.
            if (ns != "" && ns != PresentationNs && !ns.StartsWith("clr-namespace:") && !ns.Contains("telerik") && !ns.EndsWith("/sdk")) return;
            if (local == "Name" && target is FrameworkElement) { SetName(target, a.Value); return; }
            int dot = local.IndexOf('.');
            if (dot > 0)
            {
                var ownerNs = ns == "" ? el.GetDefaultNamespace().NamespaceName : ns;
                var owner = TryResolveType(ownerNs, local.Substring(0, dot)) ?? throw Error(a, "Unknown attached owner " + local);
                SetAttached(target, owner, local.Substring(dot + 1), a.Value, a);
                return;
            }
            SetMember(target, local, a.Value, a);
        }

        void SetName(object target, string name)
        {
            Names[name] = target;
            if (target is FrameworkElement fe) fe.Name = name;
            else if (target is Media.Animation.Timeline tl) tl.Name = name;
        }

        void SetAttached(object target, Type owner, string member, string value, XObject at)
        {
            var evField = owner.GetField(member + "Event", BindingFlags.Public | BindingFlags.Static);
            if (evField != null && evField.GetValue(null) is RoutedEvent re && target is UIElement ue)
            {
                ue.AddHandler(re, HandlerFor(re.HandlerType, value, at), false);
                return;
            }
            if (owner.IsAssignableFrom(target.GetType()) && (target.GetType().GetEvent(member) != null || target.GetType().GetProperty(member) != null))
            {
                SetMember(target, member, value, at);
                return;
            }
            var setter = owner.GetMethod("Set" + member, BindingFlags.Public | BindingFlags.Static);
            if (setter != null)
            {
                var pt = setter.GetParameters()[1].ParameterType;
                var v = MarkupValue(value, pt, target, null, at, out var binding);
                if (binding != null && target is DependencyObject bd && DependencyProperty.Find(owner, member) is DependencyProperty bdp) bd.SetBindingCore(bdp, binding);
                else setter.Invoke(null, new[] { target, v });
                return;
            }
            var dp = DependencyProperty.Find(owner, member);
            if (dp != null && target is DependencyObject d)
            {
                var v = MarkupValue(value, dp.PropertyType, target, dp, at, out var binding);
                if (binding != null) d.SetBindingCore(dp, binding); else d.SetValue(dp, v);
                return;
            }
            throw Error(at, "Unknown attached member " + owner.Name + "." + member);
        }

        static PropertyInfo FindProperty(Type t, string name) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
             .OrderByDescending(p => Depth(p.DeclaringType)).FirstOrDefault();

        static int Depth(Type t) { int n = 0; for (; t != null; t = t.BaseType) n++; return n; }

        void SetMember(object target, string name, string value, XObject at)
        {
            var type = target.GetType();
            var ev = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
            if (ev != null)
            {
                ev.AddEventHandler(target, HandlerFor(ev.EventHandlerType, value, at));
                return;
            }
            if (target is Setter setter && name == "Property")
            {
                int dot = value.IndexOf('.');
                if (dot < 0) setter.PropertyName = value;
                else setter.Property = DependencyProperty.Find(ResolveTypeName(value.Substring(0, dot), at), value.Substring(dot + 1)) ?? throw Error(at, "Unknown property " + value);
                return;
            }
            var prop = FindProperty(type, name);
            var dp = target is DependencyObject ? DependencyProperty.Find(type, name) : null;
            var ptype = prop?.PropertyType ?? dp?.PropertyType;
            if (ptype == null) throw Error(at, "Unknown member " + type.Name + "." + name);
            if (ptype == typeof(Type)) { prop.SetValue(target, ResolveTypeName(value, at)); return; }
            var v = MarkupValue(value, ptype, target, dp, at, out var binding);
            if (binding != null)
            {
                if (dp != null && !(target is Setter)) ((DependencyObject)target).SetBindingCore(dp, binding);
                else prop.SetValue(target, binding);
                return;
            }
            if (prop != null && prop.CanWrite) prop.SetValue(target, v);
            else if (dp != null) ((DependencyObject)target).SetValue(dp, v);
            else throw Error(at, "Read-only member " + type.Name + "." + name);
        }

        Type ResolveTypeName(string value, XObject at)
        {
            var el = at as XElement ?? at.Parent;
            int colon = value.IndexOf(':');
            var ns = colon > 0 ? el.GetNamespaceOfPrefix(value.Substring(0, colon))?.NamespaceName : el.GetDefaultNamespace().NamespaceName;
            return TryResolveType(ns ?? PresentationNs, colon > 0 ? value.Substring(colon + 1) : value) ?? throw Error(at, "Unknown type " + value);
        }

        Delegate HandlerFor(Type delegateType, string methodName, XObject at)
        {
            if (eventRoot == null) throw Error(at, "No root object for handler " + methodName);
            var invoke = delegateType.GetMethod("Invoke");
            var ps = invoke.GetParameters();
            for (var t = eventRoot.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(mi => mi.Name == methodName && mi.GetParameters().Length == ps.Length &&
                        mi.GetParameters().Select((p, i) => p.ParameterType.IsAssignableFrom(ps[i].ParameterType)).All(ok => ok));
                if (m != null) return Delegate.CreateDelegate(delegateType, eventRoot, m);
            }
            throw Error(at, "Handler " + methodName + " not found on " + eventRoot.GetType().Name);
        }

        /// <summary>Turns an attribute text into a value: markup extensions or a conversion to the property type.</summary>
        object MarkupValue(string text, Type type, object target, DependencyProperty dp, XObject at, out Binding binding)
        {
            binding = null;
            var t = text.Trim();
            if (t.StartsWith("{") && !t.StartsWith("{}"))
            {
                var inner = t.Substring(1, t.Length - 2).Trim();
                int sp = inner.IndexOfAny(new[] { ' ', ',' });
                var ext = sp < 0 ? inner : inner.Substring(0, sp);
                var arg = sp < 0 ? "" : inner.Substring(sp + 1).Trim();
                switch (ext)
                {
                    case "Binding": binding = ParseBinding(arg, at); return null;
                    case "StaticResource": return ConvertValue(FindResource(arg, at), type);
                    case "x:Null": return null;
                    case "TemplateBinding":
                        binding = new Binding(arg) { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) };
                        return null;
                    case "RelativeSource": return new RelativeSource((RelativeSourceMode)Enum.Parse(typeof(RelativeSourceMode), arg));
                }
                throw Error(at, "Unknown markup extension " + ext);
            }
            if (t.StartsWith("{}")) text = t.Substring(2);
            return ConvertFromString(text, type, at);
        }

        Binding ParseBinding(string args, XObject at)
        {
            var b = new Binding();
            foreach (var part in SplitArgs(args))
            {
                int eq = part.IndexOf('=');
                if (eq < 0) { b.Path = new PropertyPath(part.Trim()); continue; }
                var key = part.Substring(0, eq).Trim();
                // The value is only trimmed, not unquoted, so StringFormat='{0:N2}' keeps its
                // quotes in this stub, whereas Silverlight's parser removes them.
                var val = part.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "Path": b.Path = new PropertyPath(val); break;
                    case "Mode": b.Mode = (BindingMode)Enum.Parse(typeof(BindingMode), val); break;
                    case "ElementName": b.ElementName = val; break;
                    case "UpdateSourceTrigger": b.UpdateSourceTrigger = (UpdateSourceTrigger)Enum.Parse(typeof(UpdateSourceTrigger), val); break;
                    case "Converter": b.Converter = (IValueConverter)MarkupValue(val, typeof(IValueConverter), null, null, at, out _); break;
                    // ConverterParameter and FallbackValue keep the raw text, so a
                    // {StaticResource} given there stays a string, while Silverlight resolves the
                    // nested extension.
                    case "ConverterParameter": b.ConverterParameter = val; break;
                    case "Source": b.Source = MarkupValue(val, typeof(object), null, null, at, out _); break;
                    case "RelativeSource": b.RelativeSource = (RelativeSource)MarkupValue(val, typeof(RelativeSource), null, null, at, out _); break;
                    case "FallbackValue": b.FallbackValue = val; break;
                    case "StringFormat": b.StringFormat = val; break;
                    // Binding settings not listed here, such as ValidatesOnExceptions,
                    // NotifyOnValidationError or TargetNullValue, throw in this stub, although
                    // Silverlight's Binding accepts them.
                    default: throw Error(at, "Unknown binding part " + key);
                }
            }
            return b;
        }

        static IEnumerable<string> SplitArgs(string s)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '{') depth++;
                else if (s[i] == '}') depth--;
                else if (s[i] == ',' && depth == 0) { yield return s.Substring(start, i - start); start = i + 1; }
            }
            if (start < s.Length && s.Substring(start).Trim().Length > 0) yield return s.Substring(start);
        }

        object FindResource(string key, XObject at)
        {
            for (int i = scopes.Count - 1; i >= 0; i--)
            {
                var dict = scopes[i] switch
                {
                    ResourceDictionary rd => rd,
                    FrameworkElement fe when fe.HasResources => fe.Resources,
                    Application app => app.Resources,
                    _ => null,
                };
                if (dict != null && dict.Contains(key)) return dict[key];
            }
            var appRes = Application.Current?.Resources;
            if (appRes != null && appRes.Contains(key)) return appRes[key];
            throw Error(at, "Resource not found: " + key);
        }

        void SetPropertyElement(object target, XElement pe)
        {
            var local = pe.Name.LocalName;
            var member = local.Substring(local.IndexOf('.') + 1);
            var ownerName = local.Substring(0, local.IndexOf('.'));
            var prop = FindProperty(target.GetType(), member);
            if (prop == null)
            {
                var owner = TryResolveType(pe.Name.NamespaceName, ownerName);
                var dp = owner != null ? DependencyProperty.Find(owner, member) : null;
                if (dp == null || !(target is DependencyObject d)) throw Error(pe, "Unknown property element " + local);
                d.SetValue(dp, pe.Elements().Select(c => Build(c, null)).FirstOrDefault());
                return;
            }
            var current = prop.GetValue(target);
            var children = pe.Elements().ToList();
            bool replaces = children.Count == 1 && prop.CanWrite && TryResolveType(children[0].Name.NamespaceName, children[0].Name.LocalName) is Type t && prop.PropertyType.IsAssignableFrom(t);
            if (current != null && (current is IList || current is IDictionary || current is ResourceDictionary) && !replaces)
            {
                // items are added as they are built, so that later resources can refer to earlier ones
                foreach (var child in children) AddItems(current, new List<object> { Build(child, null) }, new List<XElement> { child }, pe);
                return;
            }
            if (children.Count == 0 && pe.Value.Trim().Length > 0) prop.SetValue(target, ConvertFromString(pe.Value.Trim(), prop.PropertyType, pe));
            else prop.SetValue(target, ConvertValue(children.Select(c => Build(c, null)).FirstOrDefault(), prop.PropertyType));
        }

        void AddItems(object collection, List<object> items, List<XElement> sources, XObject at)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (collection is ResourceDictionary rd) rd.Add(KeyOf(items[i], sources.ElementAtOrDefault(i)), items[i]);
                else if (collection is IDictionary dict) dict.Add(KeyOf(items[i], sources.ElementAtOrDefault(i)), items[i]);
                else ((IList)collection).Add(items[i]);
            }
        }

        object KeyOf(object item, XElement source)
        {
            var key = (string)source?.Attribute(XName.Get("Key", XamlNs)) ?? (string)source?.Attribute(XName.Get("Name", XamlNs));
            if (key != null) return key;
            if (item is Style s && s.TargetType != null) return s.TargetType;
            throw Error(source, "Resource without x:Key");
        }

        void SetContent(object target, List<object> items, XElement el)
        {
            if (target is ResourceDictionary || target is IDictionary || (target is IList && !(target is UIElement)))
            {
                AddItems(target, items, el.Elements().Where(c => !c.Name.LocalName.Contains('.')).ToList(), el);
                return;
            }
            var attr = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            if (attr == null) throw Error(el, "No content property on " + target.GetType().Name);
            var prop = FindProperty(target.GetType(), attr.Name);
            var current = prop.GetValue(target);
            if (current is IList list && !(prop.PropertyType == typeof(object)))
            {
                foreach (var item in items) list.Add(item is string s && !(list is IList<string>) ? TextItem(list, s) : item);
                return;
            }
            prop.SetValue(target, ConvertValue(items.Count == 1 ? items[0] : string.Concat(items), prop.PropertyType));
        }

        static object TextItem(IList list, string s) => list is Documents.InlineCollection ? new Documents.Run { Text = s } : (object)s;

        // ---------------------------------------------------------------- conversions

        /// <summary>Converts a value to the type of the property it is assigned to (bindings, setters, resources).</summary>
        internal static object ConvertValue(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (value == null) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) return ConvertValue(value, under);
            if (value is string s) return ConvertFromString(s, type, null);
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is Color c && typeof(Brush).IsAssignableFrom(type)) return new SolidColorBrush(c);
            if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal))) return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            if (type.IsEnum && value is IConvertible) return Enum.ToObject(type, value);
            return value;
        }

        static double[] Numbers(string s) =>
            s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();

        internal static object ConvertFromString(string s, Type type, XObject at)
        {
            if (type == typeof(string) || type == typeof(object)) return s;
            var under = Nullable.GetUnderlyingType(type);
            if (under != null) return ConvertFromString(s, under, at);
            if (type.IsEnum) return Enum.Parse(type, s, true);
            if (type == typeof(double)) return s == "Auto" ? double.NaN : double.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(s);
            if (type.IsPrimitive || type == typeof(decimal)) return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
            if (type == typeof(Thickness))
            {
                var n = Numbers(s);
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(CornerRadius)) { var n = Numbers(s); return n.Length == 1 ? new CornerRadius(n[0]) : new CornerRadius(n[0], n[1], n[2], n[3]); }
            if (type == typeof(Point)) { var n = Numbers(s); return new Point(n[0], n[1]); }
            if (type == typeof(Size)) { var n = Numbers(s); return new Size(n[0], n[1]); }
            if (type == typeof(Rect)) { var n = Numbers(s); return new Rect(n[0], n[1], n[2], n[3]); }
            if (type == typeof(GridLength))
            {
                if (s == "Auto") return GridLength.Auto;
                if (s.EndsWith("*")) return new GridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                return new GridLength(double.Parse(s, CultureInfo.InvariantCulture));
            }
            if (type == typeof(DataGridLength))
                return s == "Auto" ? new DataGridLength(1, DataGridLengthUnitType.Auto) : s.EndsWith("*") ? new DataGridLength(s == "*" ? 1 : double.Parse(s.TrimEnd('*'), CultureInfo.InvariantCulture), DataGridLengthUnitType.Star) : new DataGridLength(double.Parse(s, CultureInfo.InvariantCulture));
            if (type == typeof(TimeSpan)) return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            // Only a time span is read, so Duration="Automatic" or "Forever", which Silverlight
            // accepts, fails to parse here.
            if (type == typeof(Duration)) return new Duration(TimeSpan.Parse(s, CultureInfo.InvariantCulture));
            if (type == typeof(Color)) return Color.Parse(s);
            if (typeof(Brush).IsAssignableFrom(type) && type.IsAssignableFrom(typeof(SolidColorBrush))) return new SolidColorBrush(Color.Parse(s));
            if (type == typeof(FontFamily)) return new FontFamily(s);
            if (type == typeof(Uri)) return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource) || type == typeof(BitmapImage) || type == typeof(BitmapSource)) return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
            if (type == typeof(Geometry)) return new PathGeometry { Data = s };
            if (type == typeof(PropertyPath)) return new PropertyPath(s);
            var named = type.Assembly.GetType(type.FullName + "s") ?? (type == typeof(TextDecorationCollection) ? typeof(TextDecorations) : null);
            var staticProp = named?.GetProperty(s, BindingFlags.Public | BindingFlags.Static);
            if (staticProp != null) return staticProp.GetValue(null);
            throw new FormatException("Cannot convert '" + s + "' to " + type.Name);
        }
    }
}
