// Stand-in for Silverlight's resources, styles and templates (System.Windows): templates keep their XAML and
// build it on LoadContent() or when a control's template is applied.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public class ResourceDictionary : DependencyObject, IDictionary<object, object>
    {
        readonly Dictionary<object, object> items = new Dictionary<object, object>();
        public object this[object key] { get => items.TryGetValue(key, out var v) ? v : null; set => items[key] = value; }
        public ICollection<object> Keys => items.Keys;
        public ICollection<object> Values => items.Values;
        public int Count => items.Count;
        public bool IsReadOnly => false;
        public void Add(object key, object value) => items.Add(key, value);
        public void Add(KeyValuePair<object, object> item) => items.Add(item.Key, item.Value);
        public void Clear() => items.Clear();
        public bool Contains(object key) => items.ContainsKey(key);
        public bool Contains(KeyValuePair<object, object> item) => items.ContainsKey(item.Key);
        public bool ContainsKey(object key) => items.ContainsKey(key);
        public void CopyTo(KeyValuePair<object, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<object, object>>)items).CopyTo(array, arrayIndex);
        public bool Remove(object key) => items.Remove(key);
        public bool Remove(KeyValuePair<object, object> item) => items.Remove(item.Key);
        public bool TryGetValue(object key, out object value) => items.TryGetValue(key, out value);
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public abstract class SetterBase : DependencyObject { }

    [ContentProperty("Value")]
    public sealed class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        internal string PropertyName { get; set; }
        public object Value { get; set; }
    }

    public sealed class SetterBaseCollection : List<SetterBase> { }

    /// <summary>
    /// Unlike Silverlight, whose Style is sealed once applied and then refuses changes to its
    /// setters, this stub never seals a style.
    /// </summary>
    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();

        internal IEnumerable<Setter> AllSetters() => (BasedOn?.AllSetters() ?? Enumerable.Empty<Setter>()).Concat(Setters.OfType<Setter>());
    }

    public abstract class FrameworkTemplate : DependencyObject
    {
        internal XElement Content;
        internal XamlContext Context;

        internal DependencyObject Build(FrameworkElement templatedParent) =>
            Content == null ? null : XamlLoader.LoadTemplate(Content, Context, templatedParent);
    }

    public class DataTemplate : FrameworkTemplate
    {
        public Type DataType { get; set; }
        public DependencyObject LoadContent() => Build(null);
    }

    public class HierarchicalDataTemplate : DataTemplate
    {
        public Binding ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public Style ItemContainerStyle { get; set; }
    }
}

namespace System.Windows.Controls
{
    public sealed class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}
