// Stand-in for Silverlight's dependency property system (System.Windows): values with defaults, change
// callbacks, inherited DataContext and bindings. Written from ZendeTia's callers.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; HasDefault = false; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback) { DefaultValue = defaultValue; PropertyChangedCallback = propertyChangedCallback; }
        public object DefaultValue { get; private set; }
        internal bool HasDefault = true;
        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public struct DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(DependencyProperty p, object o, object n) { Property = p; OldValue = o; NewValue = n; }
        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        static readonly Dictionary<(Type, string), DependencyProperty> registry = new Dictionary<(Type, string), DependencyProperty>();

        internal string Name;
        internal Type PropertyType, OwnerType;
        internal PropertyMetadata Metadata;
        internal bool IsAttached, Inherits;

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            var dp = new DependencyProperty { Name = name, PropertyType = propertyType, OwnerType = ownerType, Metadata = typeMetadata };
            lock (registry) registry[(ownerType, name)] = dp;
            return dp;
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            var dp = Register(name, propertyType, ownerType, defaultMetadata);
            dp.IsAttached = true;
            return dp;
        }

        internal static DependencyProperty RegisterInherited(string name, Type propertyType, Type ownerType, object defaultValue)
        {
            var dp = Register(name, propertyType, ownerType, new PropertyMetadata(defaultValue));
            dp.Inherits = true;
            return dp;
        }

        /// <summary>Finds the property registered under this name by the type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                    if (registry.TryGetValue((t, name), out var dp)) return dp;
                var field = t.GetField(name + "Property", Reflection.BindingFlags.Public | Reflection.BindingFlags.Static | Reflection.BindingFlags.FlattenHierarchy);
                if (field != null && field.GetValue(null) is DependencyProperty f) return f;
            }
            return null;
        }

        internal object GetDefault()
        {
            if (Metadata != null && Metadata.HasDefault && Metadata.DefaultValue != null) return Metadata.DefaultValue;
            return PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null ? Activator.CreateInstance(PropertyType) : null;
        }

        public override string ToString() => OwnerType.Name + "." + Name;
    }

    public abstract class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        internal readonly Dictionary<DependencyProperty, object> styleValues = new Dictionary<DependencyProperty, object>();
        internal Dictionary<DependencyProperty, BindingExpression> bindings;

        public Dispatcher Dispatcher => Dispatcher.Current;

        public bool CheckAccess() => Dispatcher.CheckAccess();

        /// <summary>
        /// Neither reading nor writing checks the calling thread here, whereas Silverlight throws
        /// UnauthorizedAccessException for access from a thread other than the UI thread. Only the
        /// local value, the style value, the inherited value and the default are consulted, with no
        /// animated or template values.
        /// </summary>
        public object GetValue(DependencyProperty dp)
        {
            if (values.TryGetValue(dp, out var v)) return v;
            if (styleValues.TryGetValue(dp, out v)) return v;
            if (dp.Inherits && InheritanceParent is DependencyObject parent) return parent.GetValue(dp);
            return dp.GetDefault();
        }

        public object ReadLocalValue(DependencyProperty dp) => values.TryGetValue(dp, out var v) ? v : DependencyProperty.UnsetValue;

        internal bool HasLocalValue(DependencyProperty dp) => values.ContainsKey(dp);

        /// <summary>The object inherited values come from (the element's parent).</summary>
        internal virtual DependencyObject InheritanceParent => null;

        public void SetValue(DependencyProperty dp, object value)
        {
            if (bindings != null && bindings.TryGetValue(dp, out var be) && !be.Updating)
            {
                if (be.Binding.Mode == BindingMode.TwoWay) { SetValueCore(dp, value); be.OnTargetChanged(); return; }
                ClearBinding(dp);
            }
            SetValueCore(dp, value);
        }

        internal void SetValueCore(DependencyProperty dp, object value)
        {
            if (value == DependencyProperty.UnsetValue) { ClearValue(dp); return; }
            var old = GetValue(dp);
            values[dp] = value;
            Changed(dp, old);
        }

        internal void SetStyleValue(DependencyProperty dp, object value)
        {
            var old = GetValue(dp);
            styleValues[dp] = value;
            Changed(dp, old);
        }

        public void ClearValue(DependencyProperty dp)
        {
            var old = GetValue(dp);
            values.Remove(dp);
            ClearBinding(dp);
            Changed(dp, old);
        }

        void ClearBinding(DependencyProperty dp)
        {
            if (bindings != null && bindings.TryGetValue(dp, out var be)) { be.Detach(); bindings.Remove(dp); }
        }

        void Changed(DependencyProperty dp, object old)
        {
            var now = GetValue(dp);
            if (Equals(old, now)) return;
            OnPropertyChanged(new DependencyPropertyChangedEventArgs(dp, old, now));
        }

        /// <summary>Raised after any dependency property of this object changed (bindings listen to it).</summary>
        internal event Action<DependencyProperty> AnyPropertyChanged;

        internal virtual void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            e.Property.Metadata?.PropertyChangedCallback?.Invoke(this, e);
            AnyPropertyChanged?.Invoke(e.Property);
        }

        internal BindingExpression SetBindingCore(DependencyProperty dp, Binding binding)
        {
            bindings ??= new Dictionary<DependencyProperty, BindingExpression>();
            ClearBinding(dp);
            var be = new BindingExpression(this, dp, binding);
            bindings[dp] = be;
            be.Refresh();
            return be;
        }

        internal BindingExpression GetBindingExpressionCore(DependencyProperty dp) =>
            bindings != null && bindings.TryGetValue(dp, out var be) ? be : null;

        /// <summary>Re-evaluates the bindings that depend on the inherited context (DataContext, names, templated parent).</summary>
        internal void RefreshBindings()
        {
            if (bindings == null) return;
            foreach (var be in bindings.Values.ToList()) be.Refresh();
        }
    }
}
