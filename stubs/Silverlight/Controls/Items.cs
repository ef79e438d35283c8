// Stand-in for Silverlight's item controls (System.Windows.Controls, with the SDK's TreeView and DataGrid and the
// Toolkit's container extensions): ItemsControl with Items/ItemsSource and generated containers, selection
// (ListBox single/multiple, ComboBox, TreeView through TreeViewItem.IsSelected, DataGrid rows).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public enum SelectionMode { Single = 0, Multiple = 1, Extended = 2 }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public sealed class ItemCollection : ObservableCollection<object> { }

    /// <summary>The panel that holds an items control's containers.</summary>
    internal sealed class ItemsHostPanel : StackPanel
    {
        internal ItemsControl Owner;
    }

    public sealed class ItemContainerGenerator
    {
        readonly ItemsControl owner;
        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }
        public DependencyObject ContainerFromItem(object item) => owner.containers.FirstOrDefault(c => Equals(c.item, item)).container;
        public DependencyObject ContainerFromIndex(int index) => index >= 0 && index < owner.containers.Count ? owner.containers[index].container : null;
        public object ItemFromContainer(DependencyObject container) => owner.containers.FirstOrDefault(c => c.container == container).item;
        public int IndexFromContainer(DependencyObject container) => owner.containers.FindIndex(c => c.container == container);
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).ItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue)));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl),
            new PropertyMetadata(null, (d, e) => ((ItemsControl)d).Regenerate(true)));
        public static readonly DependencyProperty ItemContainerStyleProperty = DependencyProperty.Register("ItemContainerStyle", typeof(Style), typeof(ItemsControl), null);
        public static readonly DependencyProperty DisplayMemberPathProperty = DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(ItemsControl), null);

        internal readonly List<(object item, DependencyObject container)> containers = new List<(object, DependencyObject)>();
        internal readonly ItemsHostPanel ItemsHost = new ItemsHostPanel();

        public ItemsControl()
        {
            ItemsHost.Owner = this;
            SetParent(ItemsHost, this);
            Items = new ItemCollection();
            // While ItemsSource is set, changes to Items are ignored here; Silverlight throws an
            // InvalidOperationException when Items is changed in that state.
            Items.CollectionChanged += (s, e) => { if (ItemsSource == null) { Regenerate(false); OnItemsChanged(e); } };
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items { get; }
        public ItemContainerGenerator ItemContainerGenerator { get; }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public Style ItemContainerStyle { get => (Style)GetValue(ItemContainerStyleProperty); set => SetValue(ItemContainerStyleProperty, value); }
        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }

        void ItemsSourceChanged(IEnumerable old, IEnumerable now)
        {
            if (old is INotifyCollectionChanged o) o.CollectionChanged -= SourceCollectionChanged;
            if (now is INotifyCollectionChanged n) n.CollectionChanged += SourceCollectionChanged;
            Regenerate(false);
            OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Regenerate(false);
            OnItemsChanged(e);
        }

        internal List<object> CurrentItems => ItemsSource != null ? ItemsSource.Cast<object>().ToList() : Items.ToList();

        /// <summary>Makes the containers match the items, keeping the containers of items that stay.</summary>
        internal void Regenerate(bool all)
        {
            var items = CurrentItems;
            var old = all ? new List<(object item, DependencyObject container)>() : containers.ToList();
            var next = new List<(object, DependencyObject)>();
            foreach (var item in items)
            {
                int i = old.FindIndex(c => ReferenceEquals(c.item, item) || (item is ValueType && Equals(c.item, item)));
                if (i >= 0) { next.Add(old[i]); old.RemoveAt(i); continue; }
                var container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
                PrepareContainerForItemOverride(container, item);
                next.Add((item, container));
            }
            foreach (var (item, container) in all ? containers : old)
            {
                ItemsHost.Children.Remove((UIElement)container);
                ClearContainerForItemOverride(container, item);
            }
            containers.Clear();
            containers.AddRange(next);
            for (int i = 0; i < next.Count; i++)
            {
                var c = (UIElement)next[i].Item2;
                if (i < ItemsHost.Children.Count && ItemsHost.Children[i] == c) continue;
                ItemsHost.Children.Remove(c);
                ItemsHost.Children.Insert(i, c);
                (c as TreeViewItem)?.Joined();
            }
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item) => item is UIElement;
        protected virtual DependencyObject GetContainerForItemOverride() => new ContentPresenter();

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element is FrameworkElement fe && ItemContainerStyle != null && fe.Style == null) fe.Style = ItemContainerStyle;
            if (element == item) return;
            if (element is FrameworkElement f) f.DataContext = item;
            var template = ItemTemplate ?? (DisplayMemberPath != null ? null : null);
            if (element is ContentControl cc) { cc.ContentTemplate = template; cc.Content = DisplayMemberPath != null ? ValueOf(item, DisplayMemberPath) : item; }
            else if (element is ContentPresenter cp) { cp.ContentTemplate = template; cp.Content = item; }
        }

        static object ValueOf(object item, string path) => item?.GetType().GetProperty(path)?.GetValue(item);

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item) { }
        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        public static ItemsControl ItemsControlFromItemContainer(DependencyObject container) =>
            (container as UIElement)?.parent is ItemsHostPanel host && host.Owner.containers.Any(c => c.container == container) ? host.Owner : null;

        internal override void DetachImplicitChildren() => SetParent(ItemsHost, null);

        internal override IEnumerable<UIElement> ImplicitChildren => new UIElement[] { ItemsHost };
    }

    public sealed class ItemsPresenter : FrameworkElement
    {
        ItemsControl owner;

        internal void Attach()
        {
            owner = TemplatedParent as ItemsControl;
            if (owner != null) SetParent(owner.ItemsHost, this);
        }

        internal override IEnumerable<UIElement> VisualChildren => owner != null ? new UIElement[] { owner.ItemsHost } : Enumerable.Empty<UIElement>();
    }

    /// <summary>Selection shared by the list controls: every change goes through SetSelection and raises SelectionChanged once.</summary>
    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(Selector),
            new PropertyMetadata(null, (d, e) => ((Selector)d).FromProperty(e.NewValue == null ? new List<object>() : new List<object> { e.NewValue })));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(Selector),
            new PropertyMetadata(-1, (d, e) => { var s = (Selector)d; var items = s.CurrentItems; int i = (int)e.NewValue; s.FromProperty(i >= 0 && i < items.Count ? new List<object> { items[i] } : new List<object>()); }));
        /// <summary>
        /// Registered without a callback, so setting SelectedValue does not change the selection in
        /// this stub, whereas Silverlight's Selector selects the item whose value matches.
        /// </summary>
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(Selector), null);

        internal readonly List<object> selection = new List<object>();
        internal readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();
        bool updating;

        protected Selector()
        {
            selectedItems.CollectionChanged += (s, e) => { if (!updating) SetSelection(selectedItems.ToList()); };
        }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public object SelectedValue { get => GetValue(SelectedValueProperty); set => SetValue(SelectedValueProperty, value); }
        public string SelectedValuePath { get; set; }
        public event SelectionChangedEventHandler SelectionChanged;

        internal virtual SelectionMode Mode => SelectionMode.Single;

        void FromProperty(List<object> items) { if (!updating) SetSelection(items); }

        internal void SetSelection(List<object> wanted)
        {
            var items = CurrentItems;
            wanted = wanted.Where(w => items.Contains(w)).Distinct().ToList();
            if (Mode == SelectionMode.Single && wanted.Count > 1) wanted = wanted.Take(1).ToList();
            var removed = selection.Where(s => !wanted.Contains(s)).ToList();
            var added = wanted.Where(w => !selection.Contains(w)).ToList();
            updating = true;
            try
            {
                selection.Clear();
                selection.AddRange(wanted);
                if (!selectedItems.SequenceEqual(wanted)) { selectedItems.Clear(); foreach (var w in wanted) selectedItems.Add(w); }
                var first = wanted.FirstOrDefault();
                SetValueCore(SelectedItemProperty, first);
                SetValueCore(SelectedIndexProperty, first == null ? -1 : items.IndexOf(first));
                SetValueCore(SelectedValueProperty, first == null || SelectedValuePath == null ? first : first.GetType().GetProperty(SelectedValuePath)?.GetValue(first));
                foreach (var (item, container) in containers)
                    if (container is ListBoxItem li) li.SetValueCore(ListBoxItem.IsSelectedProperty, wanted.Contains(item));
            }
            finally { updating = false; }
            if (removed.Count > 0 || added.Count > 0)
                OnSelectionChanged(new SelectionChangedEventArgs(removed, added) { OriginalSource = this });
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) => SelectionChanged?.Invoke(this, e);

        /// <summary>A click on an item's container.</summary>
        internal virtual void OnItemClicked(object item)
        {
            // Only Ctrl is read, so in Extended mode Shift does not select a range here as it does
            // in Silverlight's ListBox.
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            if (Mode == SelectionMode.Multiple || Mode == SelectionMode.Extended && ctrl)
                SetSelection(selection.Contains(item) ? selection.Where(s => s != item).ToList() : selection.Concat(new[] { item }).ToList());
            else SetSelection(new List<object> { item });
        }

        internal void OnContainerSelected(ListBoxItem container, bool selected)
        {
            if (updating) return;
            var item = ItemContainerGenerator.ItemFromContainer(container);
            if (selected) SetSelection(Mode == SelectionMode.Single ? new List<object> { item } : selection.Concat(new[] { item }).ToList());
            else SetSelection(selection.Where(s => s != item).ToList());
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            var items = CurrentItems;
            if (selection.Any(s => !items.Contains(s))) SetSelection(selection.Where(items.Contains).ToList());
            else if (SelectedItem != null) SetValueCore(SelectedIndexProperty, items.IndexOf(SelectedItem));
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is ListBoxItem li) li.SetValueCore(ListBoxItem.IsSelectedProperty, selection.Contains(item));
        }
    }

    public class ListBox : Selector
    {
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register("SelectionMode", typeof(SelectionMode), typeof(ListBox), null);
        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public IList SelectedItems => selectedItems;
        internal override SelectionMode Mode => SelectionMode;
        /// <summary>
        /// Empty body: nothing scrolls here, while Silverlight's ListBox scrolls so that the item
        /// comes into view.
        /// </summary>
        public void ScrollIntoView(object item) { }
        protected override bool IsItemItsOwnContainerOverride(object item) => item is ListBoxItem;
        protected override DependencyObject GetContainerForItemOverride() => new ListBoxItem();
    }

    public class ListBoxItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(ListBoxItem),
            new PropertyMetadata(false, (d, e) => (ItemsControl.ItemsControlFromItemContainer(d) as Selector)?.OnContainerSelected((ListBoxItem)d, (bool)e.NewValue)));

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (ItemsControl.ItemsControlFromItemContainer(this) is Selector s)
            {
                e.Handled = true;
                Focus();
                s.OnItemClicked(s.ItemContainerGenerator.ItemFromContainer(this));
            }
        }
    }

    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(ComboBox),
            new PropertyMetadata(false, (d, e) => { var c = (ComboBox)d; if ((bool)e.NewValue) c.DropDownOpened?.Invoke(c, EventArgs.Empty); else c.DropDownClosed?.Invoke(c, EventArgs.Empty); }));

        public bool IsDropDownOpen { get => (bool)GetValue(IsDropDownOpenProperty); set => SetValue(IsDropDownOpenProperty, value); }
        public double MaxDropDownHeight { get; set; } = double.PositiveInfinity;
        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        protected override bool IsItemItsOwnContainerOverride(object item) => item is ComboBoxItem;
        protected override DependencyObject GetContainerForItemOverride() => new ComboBoxItem();

        internal override void OnItemClicked(object item)
        {
            base.OnItemClicked(item);
            IsDropDownOpen = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            IsDropDownOpen = !IsDropDownOpen;
        }
    }

    public class ComboBoxItem : ListBoxItem { }

    public class HeaderedContentControl : ContentControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedContentControl), null);
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedContentControl), null);
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
    }

    public class HeaderedItemsControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(HeaderedItemsControl),
            new PropertyMetadata(null, (d, e) => ((HeaderedItemsControl)d).UpdateHeader()));
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register("HeaderTemplate", typeof(DataTemplate), typeof(HeaderedItemsControl),
            new PropertyMetadata(null, (d, e) => ((HeaderedItemsControl)d).UpdateHeader()));

        UIElement headerElement;

        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }

        void UpdateHeader()
        {
            var next = ContentPresenter.ElementFor(Header, HeaderTemplate);
            if (next == headerElement) return;
            SetParent(headerElement, null);
            headerElement = next;
            SetParent(next, this);
        }

        internal override IEnumerable<UIElement> ImplicitChildren => (headerElement != null ? new[] { headerElement } : new UIElement[0]).Concat(base.ImplicitChildren);
    }

    public class TreeView : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(TreeView), null);
        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(object), typeof(TreeView), null);

        internal TreeViewItem selectedContainer;

        public object SelectedItem { get => GetValue(SelectedItemProperty); private set => SetValue(SelectedItemProperty, value); }
        public object SelectedValue { get => GetValue(SelectedValueProperty); private set => SetValue(SelectedValueProperty, value); }
        public string SelectedValuePath { get; set; }
        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        protected virtual void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e) => SelectedItemChanged?.Invoke(this, e);

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewItem;
        protected override DependencyObject GetContainerForItemOverride() => new TreeViewItem();

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item) => TreeViewItem.Prepare(this, (TreeViewItem)element, item, ItemTemplate, ItemContainerStyle);

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            if (selectedContainer != null && (selectedContainer == element || Ancestors(selectedContainer).Contains(element))) Select(null);
        }

        static IEnumerable<UIElement> Ancestors(UIElement e) { for (var p = e.parent; p != null; p = p.parent) yield return p; }

        internal void Select(TreeViewItem container)
        {
            if (selectedContainer == container) return;
            var old = SelectedItem;
            var previous = selectedContainer;
            selectedContainer = container;
            if (previous != null && previous.IsSelected) previous.IsSelected = false;
            SelectedItem = container == null ? null : ItemsControlFromItemContainer(container).ItemContainerGenerator.ItemFromContainer(container);
            // SelectedValuePath is not read here, so SelectedValue is always the selected item;
            // the toolkit's TreeView reads the value from the property named by that path.
            SelectedValue = SelectedItem;
            OnSelectedItemChanged(new RoutedPropertyChangedEventArgs<object>(old, SelectedItem) { OriginalSource = this });
        }
    }

    public class TreeViewItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(TreeViewItem),
            new PropertyMetadata(false, (d, e) => ((TreeViewItem)d).SelectedChanged((bool)e.NewValue)));
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(TreeViewItem), null);

        public bool IsSelected { get => (bool)GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }
        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        internal TreeView ParentTreeView
        {
            get { for (var p = parent; p != null; p = p.parent) if (p is TreeView t) return t; return null; }
        }

        void SelectedChanged(bool selected)
        {
            var tree = ParentTreeView;
            if (tree == null) return;
            if (selected) tree.Select(this);
            else if (tree.selectedContainer == this) tree.Select(null);
        }

        /// <summary>An item already selected when it joins a tree becomes the tree's selection, and so do its items.</summary>
        internal void Joined()
        {
            if (IsSelected) SelectedChanged(true);
            foreach (var item in this.GetContainers<TreeViewItem>()) item.Joined();
        }

        internal static void Prepare(ItemsControl owner, TreeViewItem container, object item, DataTemplate template, Style style)
        {
            if (container == item) return;
            if (style != null && container.Style == null) container.Style = style;
            container.DataContext = item;
            container.HeaderTemplate = template;
            container.Header = item;
            if (template is HierarchicalDataTemplate h)
            {
                container.ItemTemplate = h.ItemTemplate ?? h;
                container.ItemContainerStyle = h.ItemContainerStyle ?? style;
                if (h.ItemsSource != null) container.SetBinding(ItemsSourceProperty, h.ItemsSource);
            }
            else container.ItemContainerStyle = style;
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewItem;
        protected override DependencyObject GetContainerForItemOverride() => new TreeViewItem();
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item) => Prepare(this, (TreeViewItem)element, item, ItemTemplate, ItemContainerStyle);

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = true;
            IsSelected = true;
            ParentTreeView?.Focus();
        }
    }

    public static class ItemsControlExtensions
    {
        public static IEnumerable<DependencyObject> GetContainers(this ItemsControl control) => control.containers.Select(c => c.container).ToList();
        public static IEnumerable<TContainer> GetContainers<TContainer>(this ItemsControl control) where TContainer : DependencyObject => control.GetContainers().OfType<TContainer>();
    }

    public static class TreeViewExtensions
    {
        /// <summary>The container of an item anywhere in the tree.</summary>
        public static TreeViewItem GetContainerFromItem(this TreeView view, object item) => Find(view, item);

        static TreeViewItem Find(ItemsControl control, object item)
        {
            foreach (var (i, c) in control.containers)
            {
                if (Equals(i, item)) return c as TreeViewItem;
                if (c is ItemsControl ic && Find(ic, item) is TreeViewItem found) return found;
            }
            return null;
        }
    }

    // ------------------------------------------------------------------------- DataGrid

    public enum DataGridLengthUnitType { Auto, Pixel, SizeToCells, SizeToHeader, Star }

    public struct DataGridLength
    {
        public DataGridLength(double value) : this(value, DataGridLengthUnitType.Pixel) { }
        public DataGridLength(double value, DataGridLengthUnitType type) { Value = value; UnitType = type; }
        public double Value { get; }
        public DataGridLengthUnitType UnitType { get; }
    }

    public abstract class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }
        public DataGridLength Width { get; set; }
        public bool IsReadOnly { get; set; }
        internal abstract FrameworkElement CreateCell(object item);
    }

    public class DataGridTextColumn : DataGridColumn
    {
        public Binding Binding { get; set; }

        internal override FrameworkElement CreateCell(object item)
        {
            var t = new TextBlock { DataContext = item };
            if (Binding != null) t.SetBinding(TextBlock.TextProperty, new Binding { Path = Binding.Path, Converter = Binding.Converter, ConverterParameter = Binding.ConverterParameter });
            return t;
        }
    }

    public class DataGridRow : ListBoxItem
    {
        /// <summary>The row that holds the element (the element itself or one of its parents).</summary>
        public static DataGridRow GetRowContainingElement(FrameworkElement element)
        {
            for (UIElement e = element; e != null; e = e.parent) if (e is DataGridRow r) return r;
            return null;
        }

        public int GetIndex() => ItemsControl.ItemsControlFromItemContainer(this)?.ItemContainerGenerator.IndexFromContainer(this) ?? -1;
    }

    public class DataGrid : Selector
    {
        public DataGrid()
        {
            Columns.CollectionChanged += (s, e) => Regenerate(true);
        }

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        /// <summary>
        /// The flag is only stored: no columns are generated from the items here, unlike the SDK's
        /// DataGrid, which creates a column for each public property of the items when this is
        /// true.
        /// </summary>
        public bool AutoGenerateColumns { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public IList SelectedItems => selectedItems;

        /// <summary>
        /// Empty body: nothing scrolls here, while the SDK's DataGrid brings the item's row and the
        /// column into view.
        /// </summary>
        public void ScrollIntoView(object item, DataGridColumn column) { }

        protected override bool IsItemItsOwnContainerOverride(object item) => false;
        protected override DependencyObject GetContainerForItemOverride() => new DataGridRow();

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var row = (DataGridRow)element;
            row.DataContext = item;
            var cells = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var c in Columns) cells.Children.Add(c.CreateCell(item));
            row.Content = cells;
            row.SetValueCore(ListBoxItem.IsSelectedProperty, selection.Contains(item));
        }
    }
}
