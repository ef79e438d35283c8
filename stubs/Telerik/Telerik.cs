// Stand-in for the Telerik RadControls that ZendeTia calls: RadButton, RadWindow and the drag and drop manager.
// Written from ZendeTia's callers. A drag from the stand-in host's input raises the manager's query and info
// events on the source and the destination, in the order the program's handlers rely on.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs() { }
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) { RoutedEvent = routedEvent; OriginalSource = source; }
        public RoutedEvent RoutedEvent { get; }
    }
}

namespace Telerik.Windows.Data
{
    public enum SortingState { None, Ascending, Descending }
}

namespace Telerik.Windows.Controls
{
    public enum WindowStartupLocation { Manual, CenterOwner, CenterScreen }

    public class RadButton : Button { }

    public class WindowClosedEventArgs : RoutedEventArgs
    {
        public bool? DialogResult { get; set; }
        public string PromptResult { get; set; }
    }

    /// <summary>A window over the page, shown in a popup like a child window.</summary>
    public class RadWindow : HeaderedContentControl
    {
        readonly Popup popup = new Popup();

        /// <summary>
        /// Stored but not read by Show, so the window opens at the popup's own offsets. Telerik's
        /// RadWindow positions the window from this value, for example centred on the screen.
        /// </summary>
        public WindowStartupLocation WindowStartupLocation { get; set; }
        public bool? DialogResult { get; set; }
        public bool IsOpen => popup.IsOpen;
        public event EventHandler<WindowClosedEventArgs> Closed;

        public void Show()
        {
            if (popup.IsOpen) return;
            if (popup.Child == null) popup.Child = this;
            popup.IsOpen = true;
        }

        /// <summary>
        /// Not modal in this stub: the method returns at once and input to the rest of the page is
        /// not blocked. Telerik's ShowDialog shows the window modally.
        /// </summary>
        public void ShowDialog() => Show();

        public void Close()
        {
            if (!popup.IsOpen) return;
            popup.IsOpen = false;
            Closed?.Invoke(this, new WindowClosedEventArgs { DialogResult = DialogResult, OriginalSource = this });
        }
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    public static class RadWindowInteropHelper
    {
        /// <summary>
        /// Always false, whatever is set on the object. Telerik's helper reads the value that was
        /// set on the window.
        /// </summary>
        public static bool GetAllowTransparency(DependencyObject obj) => false;
    }
}

namespace Telerik.Windows.Controls.DragDrop
{
    public enum DragStatus
    {
        None, DragQuery, DragInProgress, DragComplete, DragCancel,
        DropDestinationQuery, DropSourceQuery, DropPossible, DropImpossible, DropComplete, DropCancel,
    }

    public class DragDropOptions
    {
        public FrameworkElement Source { get; internal set; }
        public FrameworkElement Destination { get; internal set; }
        public DragStatus Status { get; internal set; }
        public object DragCue { get; set; }
        public object ArrowCue { get; set; }
        public object Payload { get; set; }
        public Point CurrentDragPoint { get; internal set; }
        public Point RelativeDragPoint { get; internal set; }
    }

    public class DragDropEventArgs : RadRoutedEventArgs
    {
        public DragDropEventArgs(DragDropOptions options) { Options = options; }
        public DragDropOptions Options { get; }
    }

    public class DragDropQueryEventArgs : DragDropEventArgs
    {
        public DragDropQueryEventArgs(DragDropOptions options) : base(options) { }
        public bool? QueryResult { get; set; }
    }

    public class DragVisualCue : ContentControl { }

    public static class RadDragAndDropManager
    {
        public static readonly DependencyProperty AllowDragProperty = DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(RadDragAndDropManager), null);
        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.RegisterAttached("AllowDrop", typeof(bool), typeof(RadDragAndDropManager), null);
        public static readonly RoutedEvent DragQueryEvent = EventManager.RegisterRoutedEvent("DragQuery", RoutingStrategy.Bubble, typeof(EventHandler<DragDropQueryEventArgs>), typeof(RadDragAndDropManager));
        public static readonly RoutedEvent DragInfoEvent = EventManager.RegisterRoutedEvent("DragInfo", RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(RadDragAndDropManager));
        public static readonly RoutedEvent DropQueryEvent = EventManager.RegisterRoutedEvent("DropQuery", RoutingStrategy.Bubble, typeof(EventHandler<DragDropQueryEventArgs>), typeof(RadDragAndDropManager));
        public static readonly RoutedEvent DropInfoEvent = EventManager.RegisterRoutedEvent("DropInfo", RoutingStrategy.Bubble, typeof(EventHandler<DragDropEventArgs>), typeof(RadDragAndDropManager));

        public static bool GetAllowDrag(DependencyObject obj) => (bool)obj.GetValue(AllowDragProperty);
        public static void SetAllowDrag(DependencyObject obj, bool value) => obj.SetValue(AllowDragProperty, value);
        public static bool GetAllowDrop(DependencyObject obj) => (bool)obj.GetValue(AllowDropProperty);
        public static void SetAllowDrop(DependencyObject obj, bool value) => obj.SetValue(AllowDropProperty, value);

        public static void AddDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler) => ((UIElement)target).AddHandler(DragQueryEvent, handler, false);
        public static void AddDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler) => ((UIElement)target).AddHandler(DragInfoEvent, handler, false);
        public static void AddDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler) => ((UIElement)target).AddHandler(DropQueryEvent, handler, false);
        public static void AddDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler) => ((UIElement)target).AddHandler(DropInfoEvent, handler, false);

        public static DragVisualCue GenerateVisualCue(FrameworkElement source) => new DragVisualCue();

        static FrameworkElement Up(UIElement e, DependencyProperty allow)
        {
            for (var x = e; x != null; x = VisualTreeHelper(x))
                if (x is FrameworkElement fe && (bool)fe.GetValue(allow)) return fe;
            return null;
        }

        static UIElement VisualTreeHelper(UIElement e) => System.Windows.Media.VisualTreeHelper.GetParent(e) as UIElement;

        /// <summary>The host's drag from one element to another: queries, then the info events of a drop or a cancel.</summary>
        public static void PerformDrag(UIElement from, UIElement to, Point dropPoint)
        {
            var source = Up(from, AllowDragProperty);
            if (source == null) return;
            var options = new DragDropOptions { Source = source, Status = DragStatus.DragQuery, CurrentDragPoint = dropPoint };
            var query = new DragDropQueryEventArgs(options);
            source.RaiseEvent(DragQueryEvent, query);
            if (query.QueryResult != true) return;

            var destination = Up(to, AllowDropProperty);
            options.Destination = destination;
            bool possible = false;
            if (destination != null)
            {
                options.Status = DragStatus.DropDestinationQuery;
                var dropQuery = new DragDropQueryEventArgs(options);
                destination.RaiseEvent(DropQueryEvent, dropQuery);
                possible = dropQuery.QueryResult == true;
                if (possible)
                {
                    options.Status = DragStatus.DropSourceQuery;
                    var sourceQuery = new DragDropQueryEventArgs(options);
                    source.RaiseEvent(DragQueryEvent, sourceQuery);
                    possible = sourceQuery.QueryResult == true;
                }
                options.Status = possible ? DragStatus.DropPossible : DragStatus.DropImpossible;
                destination.RaiseEvent(DropInfoEvent, new DragDropEventArgs(options));
            }

            options.Status = possible ? DragStatus.DragComplete : DragStatus.DragCancel;
            source.RaiseEvent(DragInfoEvent, new DragDropEventArgs(options));
            if (destination == null) return;
            options.Status = possible ? DragStatus.DropComplete : DragStatus.DropCancel;
            destination.RaiseEvent(DropInfoEvent, new DragDropEventArgs(options));
        }
    }
}
