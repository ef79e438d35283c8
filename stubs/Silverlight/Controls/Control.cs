// Stand-in for Silverlight's control base classes and layout containers (System.Windows.Controls): Control with
// templates and default styles, content controls, panels, Border, Viewbox, Popup, ChildWindow and Page. There
// is no layout pass: children are kept in order and sizes come from Width/Height.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical = 0, Horizontal = 1 }
    public enum ScrollBarVisibility { Disabled = 0, Auto = 1, Hidden = 2, Visible = 3 }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public abstract class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.Register("Template", typeof(ControlTemplate), typeof(Control), null);
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(Control),
            new PropertyMetadata(true, (d, e) => ((Control)d).IsEnabledChanged?.Invoke(d, e)));
        public static readonly DependencyProperty IsTabStopProperty = DependencyProperty.Register("IsTabStop", typeof(bool), typeof(Control), new PropertyMetadata(true));
        public static readonly DependencyProperty TabIndexProperty = DependencyProperty.Register("TabIndex", typeof(int), typeof(Control), null);
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(Brush), typeof(Control), new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Control), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Control), null);
        public static readonly DependencyProperty FontFamilyProperty = DependencyProperty.Register("FontFamily", typeof(FontFamily), typeof(Control), new PropertyMetadata(new FontFamily("Portable User Interface")));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register("FontSize", typeof(double), typeof(Control), new PropertyMetadata(11.0));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register("FontWeight", typeof(FontWeight), typeof(Control), new PropertyMetadata(FontWeights.Normal));
        public static readonly DependencyProperty FontStyleProperty = DependencyProperty.Register("FontStyle", typeof(FontStyle), typeof(Control), new PropertyMetadata(FontStyles.Normal));
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = DependencyProperty.Register("HorizontalContentAlignment", typeof(HorizontalAlignment), typeof(Control), null);
        public static readonly DependencyProperty VerticalContentAlignmentProperty = DependencyProperty.Register("VerticalContentAlignment", typeof(VerticalAlignment), typeof(Control), null);

        internal FrameworkElement templateRoot;
        internal string VisualState;

        public ControlTemplate Template { get => (ControlTemplate)GetValue(TemplateProperty); set => SetValue(TemplateProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public bool IsTabStop { get => (bool)GetValue(IsTabStopProperty); set => SetValue(IsTabStopProperty, value); }
        public int TabIndex { get => (int)GetValue(TabIndexProperty); set => SetValue(TabIndexProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public FontFamily FontFamily { get => (FontFamily)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
        public FontStyle FontStyle { get => (FontStyle)GetValue(FontStyleProperty); set => SetValue(FontStyleProperty, value); }
        public HorizontalAlignment HorizontalContentAlignment { get => (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); set => SetValue(HorizontalContentAlignmentProperty, value); }
        public VerticalAlignment VerticalContentAlignment { get => (VerticalAlignment)GetValue(VerticalContentAlignmentProperty); set => SetValue(VerticalContentAlignmentProperty, value); }
        protected object DefaultStyleKey { get; set; }

        public event DependencyPropertyChangedEventHandler IsEnabledChanged;

        /// <summary>Applies the default style (Themes/generic.xaml) and builds the template; true when it was built now.</summary>
        public bool ApplyTemplate()
        {
            if (!StyleApplied && Style == null && DefaultStyleKey is Type key && Application.ThemeStyle(key) is Style s) ApplyStyle(s);
            if (templateRoot != null || Template == null) return false;
            DetachImplicitChildren();
            var root = Template.Build(this) as FrameworkElement;
            if (root == null) return false;
            templateRoot = root;
            SetParent(root, this);
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName) => templateRoot?.FindName(childName) as DependencyObject;

        public bool Focus()
        {
            if (!IsEnabled || !IsLive) return false;
            var old = FocusManager.Focused;
            if (old == this) return true;
            FocusManager.Focused = this;
            old?.RaiseEvent(LostFocusEvent, new RoutedEventArgs { OriginalSource = old });
            RaiseEvent(GotFocusEvent, new RoutedEventArgs { OriginalSource = this });
            return true;
        }

        internal override IEnumerable<UIElement> VisualChildren => templateRoot != null ? new UIElement[] { templateRoot } : ImplicitChildren;

        internal virtual void DetachImplicitChildren() { }

        /// <summary>The children of a control shown without a template.</summary>
        internal virtual IEnumerable<UIElement> ImplicitChildren => Enumerable.Empty<UIElement>();

        internal override void OnRoutedEvent(RoutedEvent e, RoutedEventArgs args)
        {
            if (e == MouseLeftButtonDownEvent) OnMouseLeftButtonDown((MouseButtonEventArgs)args);
            else if (e == MouseLeftButtonUpEvent) OnMouseLeftButtonUp((MouseButtonEventArgs)args);
            else if (e == MouseRightButtonDownEvent) OnMouseRightButtonDown((MouseButtonEventArgs)args);
            else if (e == MouseRightButtonUpEvent) OnMouseRightButtonUp((MouseButtonEventArgs)args);
            else if (e == MouseMoveEvent) OnMouseMove((MouseEventArgs)args);
            else if (e == KeyDownEvent) OnKeyDown((KeyEventArgs)args);
            else if (e == KeyUpEvent) OnKeyUp((KeyEventArgs)args);
            else if (e == GotFocusEvent) OnGotFocus(args);
            else if (e == LostFocusEvent) OnLostFocus(args);
            else if (e == DropEvent) OnDrop((DragEventArgs)args);
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseRightButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }
        protected virtual void OnDrop(DragEventArgs e) { }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentControl),
            new PropertyMetadata(null, (d, e) => ((ContentControl)d).ContentChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentControl),
            new PropertyMetadata(null, (d, e) => ((ContentControl)d).UpdateContentElement()));

        UIElement contentElement;

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        void ContentChanged(object oldContent, object newContent)
        {
            UpdateContentElement();
            OnContentChanged(oldContent, newContent);
        }

        protected virtual void OnContentChanged(object oldContent, object newContent) { }

        internal void UpdateContentElement()
        {
            var next = ContentPresenter.ElementFor(Content, ContentTemplate);
            if (next == contentElement) return;
            var old = contentElement;
            contentElement = null;
            SetParent(old, null);
            if (templateRoot != null) return;
            contentElement = next;
            SetParent(next, this);
        }

        internal override void DetachImplicitChildren()
        {
            var old = contentElement;
            contentElement = null;
            SetParent(old, null);
        }

        internal override IEnumerable<UIElement> ImplicitChildren => contentElement != null ? new[] { contentElement } : Enumerable.Empty<UIElement>();
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(ContentPresenter),
            new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Update()));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(ContentPresenter),
            new PropertyMetadata(null, (d, e) => ((ContentPresenter)d).Update()));

        UIElement element;
        bool bound;

        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

        /// <summary>The element that shows a content: the content itself, or its template's content bound to it.</summary>
        internal static UIElement ElementFor(object content, DataTemplate template)
        {
            if (content is UIElement u) return u;
            // Content that is neither a UIElement nor paired with a template gives no element
            // here, so a string or number shows nothing, unlike Silverlight, which shows such
            // content as text in a TextBlock.
            if (content == null || template == null) return null;
            var built = template.LoadContent() as FrameworkElement;
            if (built != null) built.DataContext = content;
            return built;
        }

        void Update()
        {
            if (!bound && TemplatedParent is ContentControl)
            {
                bound = true;
                if (!HasLocalValue(ContentProperty)) SetBinding(ContentProperty, new Binding("Content") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
                if (!HasLocalValue(ContentTemplateProperty)) SetBinding(ContentTemplateProperty, new Binding("ContentTemplate") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
            }
            var next = ElementFor(Content, ContentTemplate);
            if (next == element) return;
            SetParent(element, null);
            element = next;
            SetParent(next, this);
        }

        internal void BindToTemplatedParent() { if (!bound) Update(); }

        internal override IEnumerable<UIElement> VisualChildren => element != null ? new[] { element } : Enumerable.Empty<UIElement>();
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(UIElement), typeof(UserControl),
            new PropertyMetadata(null, (d, e) => { SetParent((UIElement)e.OldValue, null); SetParent((UIElement)e.NewValue, (UIElement)d); }));

        public UIElement Content { get => (UIElement)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        internal override IEnumerable<UIElement> ImplicitChildren => Content != null ? new[] { Content } : Enumerable.Empty<UIElement>();
    }

    public class PresentationFrameworkCollection<T> : Collection<T>
    {
        internal Action<T> Added, Removed;
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Added?.Invoke(item); }
        protected override void RemoveItem(int index) { var item = this[index]; base.RemoveItem(index); Removed?.Invoke(item); }
        protected override void SetItem(int index, T item) { var old = this[index]; base.SetItem(index, item); Removed?.Invoke(old); Added?.Invoke(item); }
        protected override void ClearItems() { var items = this.ToList(); base.ClearItems(); foreach (var i in items) Removed?.Invoke(i); }
    }

    public sealed class UIElementCollection : PresentationFrameworkCollection<UIElement>
    {
        internal UIElementCollection(UIElement owner)
        {
            Added = e => UIElement.SetParent(e, owner);
            Removed = e => UIElement.SetParent(e, null);
        }
    }

    [ContentProperty("Children")]
    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), null);

        protected Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }

        internal override IEnumerable<UIElement> VisualChildren => Children;
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// This returns Height.Value only for an absolute height and 0 for Auto or star rows, since
        /// the stub has no layout pass; Silverlight reports the height the row actually got after
        /// layout.
        /// </summary>
        public double ActualHeight => Height.IsAbsolute ? Height.Value : 0;
    }

    public class ColumnDefinition : DependencyObject
    {
        public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// This returns Width.Value only for an absolute width and 0 for Auto or star columns,
        /// since the stub has no layout pass; Silverlight reports the width the column actually got
        /// after layout.
        /// </summary>
        public double ActualWidth => Width.IsAbsolute ? Width.Value : 0;
    }

    public sealed class RowDefinitionCollection : PresentationFrameworkCollection<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : PresentationFrameworkCollection<ColumnDefinition> { }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), null);
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1));

        public RowDefinitionCollection RowDefinitions { get; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; } = new ColumnDefinitionCollection();
        /// <summary>
        /// This is only stored and nothing draws from it, unlike Silverlight, which draws dotted
        /// lines between cells when it is true.
        /// </summary>
        public bool ShowGridLines { get; set; }

        public static int GetRow(FrameworkElement element) => (int)element.GetValue(RowProperty);
        public static void SetRow(FrameworkElement element, int value) => element.SetValue(RowProperty, value);
        public static int GetColumn(FrameworkElement element) => (int)element.GetValue(ColumnProperty);
        public static void SetColumn(FrameworkElement element, int value) => element.SetValue(ColumnProperty, value);
        public static int GetRowSpan(FrameworkElement element) => (int)element.GetValue(RowSpanProperty);
        public static void SetRowSpan(FrameworkElement element, int value) => element.SetValue(RowSpanProperty, value);
        public static int GetColumnSpan(FrameworkElement element) => (int)element.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(FrameworkElement element, int value) => element.SetValue(ColumnSpanProperty, value);
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), null);
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), null);

        public static double GetLeft(UIElement element) => (double)element.GetValue(LeftProperty);
        public static void SetLeft(UIElement element, double length) => element.SetValue(LeftProperty, length);
        public static double GetTop(UIElement element) => (double)element.GetValue(TopProperty);
        public static void SetTop(UIElement element, double length) => element.SetValue(TopProperty, length);
        public static int GetZIndex(UIElement element) => (int)element.GetValue(ZIndexProperty);
        public static void SetZIndex(UIElement element, int value) => element.SetValue(ZIndexProperty, value);
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border),
            new PropertyMetadata(null, (d, e) => { SetParent((UIElement)e.OldValue, null); SetParent((UIElement)e.NewValue, (UIElement)d); }));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), null);
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), null);
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), null);
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), null);

        public UIElement Child { get => (UIElement)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush BorderBrush { get => (Brush)GetValue(BorderBrushProperty); set => SetValue(BorderBrushProperty, value); }
        public Thickness BorderThickness { get => (Thickness)GetValue(BorderThicknessProperty); set => SetValue(BorderThicknessProperty, value); }
        public CornerRadius CornerRadius { get => (CornerRadius)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal override IEnumerable<UIElement> VisualChildren => Child != null ? new[] { Child } : Enumerable.Empty<UIElement>();
    }

    /// <summary>Scales its child to its size; like Silverlight's, its one visual child is a Border with a ScaleTransform.</summary>
    [ContentProperty("Child")]
    public sealed class Viewbox : FrameworkElement
    {
        readonly Border scaler = new Border { RenderTransform = new ScaleTransform() };

        public Viewbox() { SetParent(scaler, this); }

        public UIElement Child { get => scaler.Child; set => scaler.Child = value; }
        /// <summary>
        /// Nothing here reads Stretch or changes the ScaleTransform, so the child keeps the
        /// transform's default scale, unlike Silverlight's Viewbox, which scales its child to fill
        /// its own size.
        /// </summary>
        public Stretch Stretch { get; set; } = Stretch.Uniform;

        internal override IEnumerable<UIElement> VisualChildren => new[] { scaler };
    }

    public class ScrollViewer : ContentControl
    {
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), null);
        public static readonly DependencyProperty HorizontalScrollBarVisibilityProperty = DependencyProperty.RegisterAttached("HorizontalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(ScrollViewer), null);
        public ScrollBarVisibility VerticalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty); set => SetValue(VerticalScrollBarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollBarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty); set => SetValue(HorizontalScrollBarVisibilityProperty, value); }
        public static void SetVerticalScrollBarVisibility(DependencyObject element, ScrollBarVisibility v) => element.SetValue(VerticalScrollBarVisibilityProperty, v);
        public static void SetHorizontalScrollBarVisibility(DependencyObject element, ScrollBarVisibility v) => element.SetValue(HorizontalScrollBarVisibilityProperty, v);
        /// <summary>
        /// The body is empty, so the offset is ignored and nothing scrolls, unlike Silverlight,
        /// which scrolls the content to the given vertical offset.
        /// </summary>
        public void ScrollToVerticalOffset(double offset) { }
    }

    /// <summary>
    /// The body is empty, so it adds nothing to Control, unlike Silverlight's GridSplitter, which
    /// lets the user resize grid rows or columns by dragging.
    /// </summary>
    public class GridSplitter : Control { }

    public class Page : UserControl
    {
        public string Title { get; set; }
        public Navigation.NavigationService NavigationService { get; internal set; }
        protected virtual void OnNavigatedTo(Navigation.NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(Navigation.NavigationEventArgs e) { }
    }

    /// <summary>A modal window over the page, shown in a popup; setting DialogResult closes it.</summary>
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(object), typeof(ChildWindow), null);
        public static readonly DependencyProperty HasCloseButtonProperty = DependencyProperty.Register("HasCloseButton", typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty OverlayBrushProperty = DependencyProperty.Register("OverlayBrush", typeof(Brush), typeof(ChildWindow), null);
        public static readonly DependencyProperty OverlayOpacityProperty = DependencyProperty.Register("OverlayOpacity", typeof(double), typeof(ChildWindow), null);

        readonly Popup popup = new Popup();
        bool? dialogResult;

        public object Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public bool HasCloseButton { get => (bool)GetValue(HasCloseButtonProperty); set => SetValue(HasCloseButtonProperty, value); }
        public Brush OverlayBrush { get => (Brush)GetValue(OverlayBrushProperty); set => SetValue(OverlayBrushProperty, value); }
        public double OverlayOpacity { get => (double)GetValue(OverlayOpacityProperty); set => SetValue(OverlayOpacityProperty, value); }
        public bool IsOpen => popup.IsOpen;

        public bool? DialogResult
        {
            get => dialogResult;
            set { dialogResult = value; Close(); }
        }

        public event EventHandler Closed;
        public event EventHandler<CancelEventArgs> Closing;

        public void Show()
        {
            if (popup.IsOpen) return;
            if (popup.Child == null) popup.Child = this;
            popup.IsOpen = true;
            OnOpened();
        }

        public void Close()
        {
            if (!popup.IsOpen) return;
            var args = new CancelEventArgs();
            OnClosing(args);
            if (args.Cancel) return;
            popup.IsOpen = false;
            OnClosed(EventArgs.Empty);
        }

        protected virtual void OnOpened() { }
        protected virtual void OnClosing(CancelEventArgs e) => Closing?.Invoke(this, e);
        protected virtual void OnClosed(EventArgs e) => Closed?.Invoke(this, e);
    }
}

namespace System.Windows.Controls.Primitives
{
    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Popup),
            new PropertyMetadata(null, (d, e) => { SetParent((UIElement)e.OldValue, null); SetParent((UIElement)e.NewValue, (UIElement)d); }));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(Popup),
            new PropertyMetadata(false, (d, e) => ((Popup)d).OpenChanged((bool)e.NewValue)));
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(Popup), null);
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(Popup), null);

        public UIElement Child { get => (UIElement)GetValue(ChildProperty); set => SetValue(ChildProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public double HorizontalOffset { get => (double)GetValue(HorizontalOffsetProperty); set => SetValue(HorizontalOffsetProperty, value); }
        public double VerticalOffset { get => (double)GetValue(VerticalOffsetProperty); set => SetValue(VerticalOffsetProperty, value); }

        public event EventHandler Opened;
        public event EventHandler Closed;

        void OpenChanged(bool open)
        {
            if (open) StandIn.Host.OpenPopups.Add(this); else StandIn.Host.OpenPopups.Remove(this);
            Child?.OnTreeChanged();
            if (open) Opened?.Invoke(this, EventArgs.Empty); else Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
