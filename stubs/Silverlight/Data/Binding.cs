// Stand-in for Silverlight's data binding (System.Windows.Data): Path, Source, ElementName, RelativeSource, Mode,
// Converter and explicit UpdateSource, following INotifyPropertyChanged and dependency properties.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public enum UpdateSourceTrigger { Default = 0, PropertyChanged = 1, Explicit = 3 }
    public enum RelativeSourceMode { TemplatedParent = 1, Self = 2 }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class RelativeSource
    {
        public RelativeSource() { }
        public RelativeSource(RelativeSourceMode mode) { Mode = mode; }
        public RelativeSourceMode Mode { get; set; }
    }

    public class Binding
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public string ElementName { get; set; }
        public RelativeSource RelativeSource { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public UpdateSourceTrigger UpdateSourceTrigger { get; set; }
        public object FallbackValue { get; set; }
        public string StringFormat { get; set; }
    }

    public class BindingExpression
    {
        readonly DependencyObject target;
        readonly DependencyProperty property;
        readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();
        readonly List<DependencyObject> watchedDependencyObjects = new List<DependencyObject>();
        object leaf;
        string leafName;
        internal bool Updating;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            Binding = binding;
        }

        public Binding Binding { get; }
        public object DataItem { get; private set; }

        object ResolveSource()
        {
            if (Binding.Source != null) return Binding.Source;
            var fe = target as FrameworkElement;
            if (Binding.ElementName != null) return fe?.FindName(Binding.ElementName);
            if (Binding.RelativeSource != null)
                return Binding.RelativeSource.Mode == RelativeSourceMode.Self ? target : fe?.TemplatedParent;
            if (fe == null) return null;
            return property == FrameworkElement.DataContextProperty ? (fe.InheritanceParent as FrameworkElement)?.DataContext : fe.DataContext;
        }

        void Unwatch()
        {
            foreach (var n in watched) n.PropertyChanged -= OnSourceChanged;
            foreach (var d in watchedDependencyObjects) d.AnyPropertyChanged -= OnSourceDependencyPropertyChanged;
            watched.Clear();
            watchedDependencyObjects.Clear();
        }

        internal void Detach() => Unwatch();

        void OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            // In this stub, a change notification refreshes the whole binding whenever its name
            // matches any segment anywhere in the path. Silverlight reacts only when the property
            // the binding reads from that particular object changes.
            if (string.IsNullOrEmpty(e.PropertyName) || Array.IndexOf(Binding.Path.Path.Split('.'), e.PropertyName) >= 0) Dispatcher.InvokeOrQueue(Refresh);
        }
        /// <summary>
        /// Any dependency property change on a watched DependencyObject refreshes the binding here,
        /// whichever property changed. Silverlight reacts only to the property named in the path.
        /// </summary>
        void OnSourceDependencyPropertyChanged(DependencyProperty dp) => Refresh();

        static Threading.Dispatcher Dispatcher => Threading.Dispatcher.Current;

        internal void Refresh()
        {
            Unwatch();
            var source = ResolveSource();
            DataItem = source;
            object value = source;
            leaf = null;
            leafName = null;
            bool ok = source != null || Binding.Path == null;
            var parts = Binding.Path == null || Binding.Path.Path == "" || Binding.Path.Path == "." ? new string[0] : Binding.Path.Path.Split('.');
            for (int i = 0; i < parts.Length && ok; i++)
            {
                if (value == null) { ok = false; break; }
                if (value is INotifyPropertyChanged npc) { npc.PropertyChanged += OnSourceChanged; watched.Add(npc); }
                if (value is DependencyObject dobj) { dobj.AnyPropertyChanged += OnSourceDependencyPropertyChanged; watchedDependencyObjects.Add(dobj); }
                leaf = value;
                leafName = parts[i];
                // This stub splits the path on dots and resolves each segment only as a dependency
                // property or a public instance property. Indexer steps in brackets and
                // parenthesized attached-property steps therefore fail and yield the fallback or
                // default value, whereas Silverlight resolves both.
                ok = TryGetMember(value, parts[i], out value);
            }
            object result = ok ? value : (Binding.FallbackValue ?? DependencyProperty.UnsetValue);
            if (ok && Binding.Converter != null)
                result = Binding.Converter.Convert(result, property.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (ok && Binding.StringFormat != null) result = string.Format(Binding.StringFormat.StartsWith("{") ? Binding.StringFormat : "{0:" + Binding.StringFormat + "}", result);
            if (result != DependencyProperty.UnsetValue) result = XamlLoader.ConvertValue(result, property.PropertyType);
            Updating = true;
            try
            {
                if (result == DependencyProperty.UnsetValue) target.SetValueCore(property, property.GetDefault());
                else target.SetValueCore(property, result);
            }
            finally { Updating = false; }
        }

        static bool TryGetMember(object obj, string name, out object value)
        {
            value = null;
            if (obj is DependencyObject d && DependencyProperty.Find(obj.GetType(), name) is DependencyProperty dp)
            {
                value = d.GetValue(dp);
                return true;
            }
            var p = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (p == null) return false;
            value = p.GetValue(obj);
            return true;
        }

        internal void OnTargetChanged()
        {
            if (Binding.UpdateSourceTrigger == UpdateSourceTrigger.Explicit) return;
            if (Binding.UpdateSourceTrigger == UpdateSourceTrigger.Default && target is Controls.TextBox && property == Controls.TextBox.TextProperty) return;
            UpdateSource();
        }

        public void UpdateSource()
        {
            if (leaf == null || leafName == null) return;
            object value = target.GetValue(property);
            if (leaf is DependencyObject d && DependencyProperty.Find(leaf.GetType(), leafName) is DependencyProperty dp)
            {
                if (Binding.Converter != null) value = Binding.Converter.ConvertBack(value, dp.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
                if (TryConvert(value, dp.PropertyType, out var v)) d.SetValue(dp, v);
                return;
            }
            var p = leaf.GetType().GetProperty(leafName, BindingFlags.Public | BindingFlags.Instance);
            if (p == null || !p.CanWrite) return;
            if (Binding.Converter != null) value = Binding.Converter.ConvertBack(value, p.PropertyType, Binding.ConverterParameter, CultureInfo.CurrentCulture);
            if (TryConvert(value, p.PropertyType, out var converted)) p.SetValue(leaf, converted);
        }

        static bool TryConvert(object value, Type type, out object result)
        {
            try { result = XamlLoader.ConvertValue(value, type); return true; }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is ArgumentException) { result = null; return false; }
        }
    }
}

namespace System.Windows
{
    public class PropertyPath
    {
        public PropertyPath(string path, params object[] pathParameters) { Path = path; }
        public string Path { get; }
    }
}
