// Stand-in for Silverlight's element tree (System.Windows): UIElement and FrameworkElement with their parent,
// name scopes, resources, routed mouse/keyboard/drop events, the live tree that raises Loaded, and the
// plain sizing rules of a host without a layout engine (sizes come from Width/Height).
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previous, Size now) { PreviousSize = previous; NewSize = now; }
        public Size PreviousSize { get; }
        public Size NewSize { get; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public enum RoutingStrategy { Bubble, Direct }

    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name, Type handlerType) { Name = name; HandlerType = handlerType; }
        internal string Name { get; }
        internal Type HandlerType { get; }
        public override string ToString() => Name;
    }

    public static class EventManager
    {
        public static RoutedEvent RegisterRoutedEvent(string name, RoutingStrategy routingStrategy, Type handlerType, Type ownerType) =>
            new RoutedEvent(name, handlerType);
    }

    public abstract class UIElement : DependencyObject
    {
        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent("MouseLeftButtonDown", typeof(MouseButtonEventHandler));
        public static readonly RoutedEvent MouseLeftButtonUpEvent = new RoutedEvent("MouseLeftButtonUp", typeof(MouseButtonEventHandler));
        public static readonly RoutedEvent MouseRightButtonDownEvent = new RoutedEvent("MouseRightButtonDown", typeof(MouseButtonEventHandler));
        public static readonly RoutedEvent MouseRightButtonUpEvent = new RoutedEvent("MouseRightButtonUp", typeof(MouseButtonEventHandler));
        public static readonly RoutedEvent MouseMoveEvent = new RoutedEvent("MouseMove", typeof(MouseEventHandler));
        public static readonly RoutedEvent KeyDownEvent = new RoutedEvent("KeyDown", typeof(KeyEventHandler));
        public static readonly RoutedEvent KeyUpEvent = new RoutedEvent("KeyUp", typeof(KeyEventHandler));
        public static readonly RoutedEvent GotFocusEvent = new RoutedEvent("GotFocus", typeof(RoutedEventHandler));
        public static readonly RoutedEvent LostFocusEvent = new RoutedEvent("LostFocus", typeof(RoutedEventHandler));
        public static readonly RoutedEvent DropEvent = new RoutedEvent("Drop", typeof(DragEventHandler));

        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), null);
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), null);
        public static readonly DependencyProperty ProjectionProperty = DependencyProperty.Register("Projection", typeof(Projection), typeof(UIElement), null);
        public static readonly DependencyProperty EffectProperty = DependencyProperty.Register("Effect", typeof(Media.Effects.Effect), typeof(UIElement), null);
        public static readonly DependencyProperty ClipProperty = DependencyProperty.Register("Clip", typeof(Geometry), typeof(UIElement), null);
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.Register("AllowDrop", typeof(bool), typeof(UIElement), null);

        internal UIElement parent;
        internal bool IsLive;
        readonly Dictionary<RoutedEvent, List<(Delegate handler, bool handledToo)>> handlers = new Dictionary<RoutedEvent, List<(Delegate, bool)>>();
        internal static UIElement Captured;

        public Visibility Visibility { get => (Visibility)GetValue(VisibilityProperty); set => SetValue(VisibilityProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Transform RenderTransform { get => (Transform)GetValue(RenderTransformProperty); set => SetValue(RenderTransformProperty, value); }
        public Point RenderTransformOrigin { get => (Point)GetValue(RenderTransformOriginProperty); set => SetValue(RenderTransformOriginProperty, value); }
        public Projection Projection { get => (Projection)GetValue(ProjectionProperty); set => SetValue(ProjectionProperty, value); }
        public Media.Effects.Effect Effect { get => (Media.Effects.Effect)GetValue(EffectProperty); set => SetValue(EffectProperty, value); }
        public Geometry Clip { get => (Geometry)GetValue(ClipProperty); set => SetValue(ClipProperty, value); }
        public bool IsHitTestVisible { get => (bool)GetValue(IsHitTestVisibleProperty); set => SetValue(IsHitTestVisibleProperty, value); }
        public bool AllowDrop { get => (bool)GetValue(AllowDropProperty); set => SetValue(AllowDropProperty, value); }
        public Size DesiredSize { get; private set; }
        public Size RenderSize => this is FrameworkElement fe ? new Size(fe.ActualWidth, fe.ActualHeight) : new Size();

        public event MouseButtonEventHandler MouseLeftButtonDown { add => AddHandler(MouseLeftButtonDownEvent, value, false); remove => RemoveHandler(MouseLeftButtonDownEvent, value); }
        public event MouseButtonEventHandler MouseLeftButtonUp { add => AddHandler(MouseLeftButtonUpEvent, value, false); remove => RemoveHandler(MouseLeftButtonUpEvent, value); }
        public event MouseButtonEventHandler MouseRightButtonDown { add => AddHandler(MouseRightButtonDownEvent, value, false); remove => RemoveHandler(MouseRightButtonDownEvent, value); }
        public event MouseButtonEventHandler MouseRightButtonUp { add => AddHandler(MouseRightButtonUpEvent, value, false); remove => RemoveHandler(MouseRightButtonUpEvent, value); }
        public event MouseEventHandler MouseMove { add => AddHandler(MouseMoveEvent, value, false); remove => RemoveHandler(MouseMoveEvent, value); }
        public event KeyEventHandler KeyDown { add => AddHandler(KeyDownEvent, value, false); remove => RemoveHandler(KeyDownEvent, value); }
        public event KeyEventHandler KeyUp { add => AddHandler(KeyUpEvent, value, false); remove => RemoveHandler(KeyUpEvent, value); }
        public event RoutedEventHandler GotFocus { add => AddHandler(GotFocusEvent, value, false); remove => RemoveHandler(GotFocusEvent, value); }
        public event RoutedEventHandler LostFocus { add => AddHandler(LostFocusEvent, value, false); remove => RemoveHandler(LostFocusEvent, value); }
        public event DragEventHandler Drop { add => AddHandler(DropEvent, value, false); remove => RemoveHandler(DropEvent, value); }
        public event MouseEventHandler MouseEnter;
        public event MouseEventHandler MouseLeave;

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            if (handler == null) return;
            if (!handlers.TryGetValue(routedEvent, out var list)) handlers[routedEvent] = list = new List<(Delegate, bool)>();
            list.Add((handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            if (handlers.TryGetValue(routedEvent, out var list))
            {
                int i = list.FindLastIndex(h => Equals(h.handler, handler));
                if (i >= 0) list.RemoveAt(i);
            }
        }

        /// <summary>Raises a routed event here and bubbles it to the parents, as the plug-in's input does.</summary>
        public void RaiseEvent(RoutedEvent routedEvent, RoutedEventArgs args)
        {
            if (args.OriginalSource == null) args.OriginalSource = this;
            for (UIElement e = this; e != null; e = e.parent)
            {
                if (!args.Handled) e.OnRoutedEvent(routedEvent, args);
                if (e.handlers.TryGetValue(routedEvent, out var list))
                    foreach (var (h, handledToo) in list.ToList())
                        if (!args.Handled || handledToo) h.DynamicInvoke(e, args);
                if (e is Popup) break;
            }
        }

        /// <summary>Class handling before the instance handlers (the Control's OnXxx methods).</summary>
        internal virtual void OnRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs args) { }

        /// <summary>
        /// Capture always succeeds here and replaces any current holder. In Silverlight,
        /// CaptureMouse returns false when the left button is not pressed or when another element
        /// already holds the capture.
        /// </summary>
        public bool CaptureMouse() { Captured = this; return true; }
        public void ReleaseMouseCapture() { if (Captured == this) Captured = null; }

        internal virtual IEnumerable<UIElement> VisualChildren => Enumerable.Empty<UIElement>();

        internal override DependencyObject InheritanceParent => parent;

        /// <summary>Makes this element the tree parent of the child (or detaches it when parent is null).</summary>
        internal static void SetParent(UIElement child, UIElement newParent)
        {
            if (child == null) return;
            if (newParent != null && child.parent != null && child.parent != newParent)
                throw new InvalidOperationException("Element is already the child of another element.");
            child.parent = newParent;
            child.OnTreeChanged();
        }

        internal void OnTreeChanged()
        {
            bool live = parent == null ? Application.IsLiveRoot(this) : parent is Popup p ? p.IsOpen : parent.IsLive;
            if (live && !IsLive) EnterLive();
            else if (!live && IsLive) LeaveLive();
            OnInheritedContextChanged();
        }

        internal void EnterLive()
        {
            IsLive = true;
            (this as Control)?.ApplyTemplate();
            if (this is FrameworkElement fe) Dispatcher.BeginInvoke(() => { if (IsLive) fe.RaiseLoaded(); });
            foreach (var c in VisualChildren.ToList()) if (!c.IsLive) c.EnterLive();
        }

        internal void LeaveLive()
        {
            IsLive = false;
            foreach (var c in VisualChildren.ToList()) if (c.IsLive) c.LeaveLive();
            if (FocusManager.Focused == this) FocusManager.Focused = null;
            if (this is FrameworkElement fe) Dispatcher.BeginInvoke(() => fe.RaiseUnloaded());
        }

        /// <summary>Re-evaluates bindings in this subtree after its DataContext or parent changed.</summary>
        internal void OnInheritedContextChanged()
        {
            RefreshBindings();
            foreach (var c in VisualChildren.ToList())
                if (!c.HasLocalValue(FrameworkElement.DataContextProperty) || c.GetBindingExpressionCore(FrameworkElement.DataContextProperty) != null)
                    c.OnInheritedContextChanged();
                else c.RefreshBindings();
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == FrameworkElement.DataContextProperty && bindings != null)
                foreach (var own in bindings.Where(b => b.Key != e.Property).Select(b => b.Value).ToList()) own.Refresh();
            if (e.Property == FrameworkElement.DataContextProperty)
                foreach (var c in VisualChildren.ToList())
                    if (!c.HasLocalValue(FrameworkElement.DataContextProperty) || c.GetBindingExpressionCore(FrameworkElement.DataContextProperty) != null) c.OnInheritedContextChanged();
        }

        /// <summary>
        /// Uses only Width/Height, or the content's estimate, capped by the available size. A real
        /// FrameworkElement's measure also adds Margin and clamps to MinWidth/MaxWidth and
        /// MinHeight/MaxHeight. With Width 100, Margin 10 and 500 available, this gives 100 where
        /// Silverlight gives 120.
        /// </summary>
        public void Measure(Size availableSize)
        {
            var fe = this as FrameworkElement;
            var content = MeasureOverrideCore(availableSize);
            double w = fe != null && !double.IsNaN(fe.Width) ? fe.Width : content.Width;
            double h = fe != null && !double.IsNaN(fe.Height) ? fe.Height : content.Height;
            DesiredSize = new Size(Math.Min(w, availableSize.Width), Math.Min(h, availableSize.Height));
        }

        /// <summary>The size the content asks for; text elements estimate it from their text and font size.</summary>
        internal virtual Size MeasureOverrideCore(Size availableSize) => new Size(0, 0);

        /// <summary>
        /// Arrange, UpdateLayout and the two Invalidate calls do nothing in this stub. In
        /// Silverlight they run or schedule layout passes that set the actual size and position.
        /// </summary>
        public void Arrange(Rect finalRect) { }
        public void UpdateLayout() { }
        public void InvalidateMeasure() { }
        public void InvalidateArrange() { }

        /// <summary>The element's offset from the root of its tree: Canvas.Left/Top, margins and popup offsets.</summary>
        internal Point RootOffset()
        {
            double x = 0, y = 0;
            for (UIElement e = this; e != null; e = e.parent)
            {
                if (e.parent is Canvas)
                {
                    var l = Canvas.GetLeft(e); var t = Canvas.GetTop(e);
                    if (!double.IsNaN(l)) x += l;
                    if (!double.IsNaN(t)) y += t;
                }
                if (e is FrameworkElement f) { x += f.Margin.Left; y += f.Margin.Top; }
                if (e.RenderTransform is TranslateTransform tt) { x += tt.X; y += tt.Y; }
                if (e is Popup p) { x += p.HorizontalOffset; y += p.VerticalOffset; }
            }
            return new Point(x, y);
        }

        /// <summary>
        /// Returns only a translation, built from Canvas.Left/Top, margins, TranslateTransforms and
        /// popup offsets. In Silverlight, TransformToVisual comes from the arranged layout and
        /// includes every render transform, such as scale or rotation.
        /// </summary>
        public GeneralTransform TransformToVisual(UIElement visual)
        {
            var a = RootOffset();
            var b = visual?.RootOffset() ?? new Point();
            return new TranslateTransform { X = a.X - b.X, Y = a.Y - b.Y };
        }

        internal void RaiseMouseEnter(MouseEventArgs e) => MouseEnter?.Invoke(this, e);
        internal void RaiseMouseLeave(MouseEventArgs e) => MouseLeave?.Invoke(this, e);
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), null);
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch));
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.RegisterInherited("DataContext", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ApplyStyle((Style)e.NewValue)));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), null);

        ResourceDictionary resources;
        Style appliedStyle;
        internal Dictionary<string, object> NameScope;
        internal FrameworkElement templatedParent;
        Size lastSize;

        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
        public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
        public double MinWidth { get => (double)GetValue(MinWidthProperty); set => SetValue(MinWidthProperty, value); }
        public double MinHeight { get => (double)GetValue(MinHeightProperty); set => SetValue(MinHeightProperty, value); }
        public double MaxWidth { get => (double)GetValue(MaxWidthProperty); set => SetValue(MaxWidthProperty, value); }
        public double MaxHeight { get => (double)GetValue(MaxHeightProperty); set => SetValue(MaxHeightProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public HorizontalAlignment HorizontalAlignment { get => (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); set => SetValue(HorizontalAlignmentProperty, value); }
        public VerticalAlignment VerticalAlignment { get => (VerticalAlignment)GetValue(VerticalAlignmentProperty); set => SetValue(VerticalAlignmentProperty, value); }
        public object DataContext { get => GetValue(DataContextProperty); set => SetValue(DataContextProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }
        public string Name { get => (string)GetValue(NameProperty); set => SetValue(NameProperty, value); }
        public Cursor Cursor { get => (Cursor)GetValue(CursorProperty); set => SetValue(CursorProperty, value); }
        public DependencyObject Parent => parent;

        /// <summary>Width where set; the host's content size for the root visual; else what layout would not give here: 0.</summary>
        public double ActualWidth => !double.IsNaN(Width) ? Width : Application.Current != null && Application.Current.RootVisual == this ? Application.Current.Host.Content.ActualWidth : 0;
        public double ActualHeight => !double.IsNaN(Height) ? Height : Application.Current != null && Application.Current.RootVisual == this ? Application.Current.Host.Content.ActualHeight : 0;

        public ResourceDictionary Resources
        {
            get => resources ??= new ResourceDictionary();
            set => resources = value;
        }

        internal bool HasResources => resources != null;

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        /// <summary>
        /// Nothing in this stub raises LayoutUpdated, because it runs no layout pass. Silverlight
        /// raises it after each layout update.
        /// </summary>
        public event EventHandler LayoutUpdated;

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            RaiseSizeChangedIfNeeded();
        }

        internal void RaiseUnloaded() => Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });

        void RaiseSizeChangedIfNeeded()
        {
            var now = new Size(ActualWidth, ActualHeight);
            if (now.Width == lastSize.Width && now.Height == lastSize.Height) return;
            var before = lastSize;
            lastSize = now;
            SizeChanged?.Invoke(this, new SizeChangedEventArgs(before, now));
        }

        internal override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if ((e.Property == WidthProperty || e.Property == HeightProperty) && IsLive)
                Dispatcher.BeginInvoke(RaiseSizeChangedIfNeeded);
        }

        /// <summary>The control whose template created this element.</summary>
        internal FrameworkElement TemplatedParent => templatedParent;

        public virtual void OnApplyTemplate() { }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.parent as FrameworkElement)
                if (e.NameScope != null) return e.NameScope.TryGetValue(name, out var found) ? found : null;
            return null;
        }

        internal void RegisterName(string name, object element)
        {
            NameScope ??= new Dictionary<string, object>();
            NameScope[name] = element;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding) => SetBindingCore(dp, binding);
        public BindingExpression GetBindingExpression(DependencyProperty dp) => GetBindingExpressionCore(dp);

        internal void ApplyStyle(Style style)
        {
            if (style == null || style == appliedStyle) return;
            appliedStyle = style;
            foreach (var setter in style.AllSetters())
            {
                var dp = setter.Property ?? DependencyProperty.Find(GetType(), setter.PropertyName);
                if (dp == null) continue;
                if (setter.Value is Binding b) SetBindingCore(dp, b);
                else SetStyleValue(dp, Markup.XamlLoader.ConvertValue(setter.Value, dp.PropertyType));
            }
        }

        internal bool StyleApplied => appliedStyle != null;

        /// <summary>Looks a resource up from this element through its parents to the application.</summary>
        internal object FindResource(object key)
        {
            for (UIElement e = this; e != null; e = e.parent)
                if (e is FrameworkElement f && f.HasResources && f.Resources.Contains(key)) return f.Resources[key];
            var app = Application.Current;
            return app != null && app.Resources.Contains(key) ? app.Resources[key] : null;
        }
    }
}
