// Stand-in for Silverlight's input types (System.Windows.Input) and drop data (System.Windows).
using System.Collections.Generic;

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 56, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Unknown = 255,
    }

    [Flags]
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8, Apple = 8 }

    public static class Keyboard
    {
        public static ModifierKeys Modifiers { get; internal set; }
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; }
        /// <summary>
        /// This stub returns the Key enum value, whereas Silverlight gives the operating system's
        /// own key code, which differs from the Key value.
        /// </summary>
        public int PlatformKeyCode => (int)Key;
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs
    {
        readonly Point rootPoint;
        public MouseEventArgs(Point rootPoint) { this.rootPoint = rootPoint; }

        /// <summary>The position relative to the element (null: the root of the tree).</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return rootPoint;
            var o = relativeTo.RootOffset();
            return new Point(rootPoint.X - o.X, rootPoint.Y - o.Y);
        }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point rootPoint) : base(rootPoint) { }
        public int ClickCount { get; set; } = 1;
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class Cursor
    {
        internal Cursor(string name) { Name = name; }
        internal string Name { get; }
        public override string ToString() => Name;
    }

    public static class Cursors
    {
        public static Cursor Arrow { get; } = new Cursor("Arrow");
        public static Cursor Hand { get; } = new Cursor("Hand");
        public static Cursor IBeam { get; } = new Cursor("IBeam");
        public static Cursor Wait { get; } = new Cursor("Wait");
        public static Cursor SizeNS { get; } = new Cursor("SizeNS");
        public static Cursor SizeWE { get; } = new Cursor("SizeWE");
        public static Cursor SizeNESW { get; } = new Cursor("SizeNESW");
        public static Cursor SizeNWSE { get; } = new Cursor("SizeNWSE");
        public static Cursor None { get; } = new Cursor("None");
    }

    public static class FocusManager
    {
        internal static Controls.Control Focused;
        public static object GetFocusedElement() => Focused;
    }
}

namespace System.Windows
{
    public interface IDataObject
    {
        object GetData(string format);
        bool GetDataPresent(string format);
        void SetData(string format, object data);
    }

    public sealed class DataObject : IDataObject
    {
        readonly Dictionary<string, object> data = new Dictionary<string, object>();
        public object GetData(string format) => data.TryGetValue(format, out var d) ? d : null;
        public bool GetDataPresent(string format) => data.ContainsKey(format);
        public void SetData(string format, object value) => data[format] = value;
    }

    public static class DataFormats
    {
        public static readonly string FileDrop = "FileDrop";
    }

    public sealed class DragEventArgs : Input.MouseEventArgs
    {
        internal DragEventArgs(IDataObject data, Point rootPoint) : base(rootPoint) { Data = data; }
        public IDataObject Data { get; }
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);
}
