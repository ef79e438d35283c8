// The stand-in host's input: what a user's mouse, keyboard and dialogs would hand the program. Each action
// raises the events the plug-in raises for it and then runs the dispatcher.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace StandIn
{
    public static class Input
    {
        static readonly Queue<MessageBoxResult> answers = new Queue<MessageBoxResult>();
        static readonly Queue<string> files = new Queue<string>();
        static UIElement pressed;

        internal static void Reset()
        {
            answers.Clear();
            files.Clear();
            pressed = null;
            Keyboard.Modifiers = ModifierKeys.None;
        }

        /// <summary>The answer the user gives the next MessageBox (OK when none is set).</summary>
        public static void AnswerMessageBox(params MessageBoxResult[] results) { foreach (var r in results) answers.Enqueue(r); }
        internal static MessageBoxResult NextMessageBoxAnswer() => answers.Count > 0 ? answers.Dequeue() : MessageBoxResult.OK;

        /// <summary>The file the user picks in the next OpenFileDialog (cancelled when none is set).</summary>
        public static void PickFile(string path) => files.Enqueue(path);
        internal static string NextFile() => files.Count > 0 ? files.Dequeue() : null;

        /// <summary>Runs an action of the user: an exception from the program's handlers goes to Application.UnhandledException.</summary>
        static void Act(Action action)
        {
            System.Windows.Threading.Dispatcher.Run(action);
            Host.DoEvents();
        }

        static void Check(UIElement e)
        {
            if (!Host.IsVisible(e)) throw new InvalidOperationException(e.GetType().Name + " " + (e as FrameworkElement)?.Name + " is not on screen.");
        }

        /// <summary>A left click on the element (a button's Click, a list item's selection, a mouse handler).</summary>
        public static void Click(UIElement e, ModifierKeys modifiers = ModifierKeys.None)
        {
            Check(e);
            if (e is Control c && !c.IsEnabled) throw new InvalidOperationException((c.Name ?? c.GetType().Name) + " is disabled.");
            Keyboard.Modifiers = modifiers;
            try
            {
                var p = e.RootOffset();
                Act(() => { if (e is Control focusable && focusable.IsTabStop) focusable.Focus(); });
                MouseDown(e, p);
                MouseUp(p);
            }
            finally { Keyboard.Modifiers = ModifierKeys.None; }
        }

        /// <summary>Two clicks in quick succession.</summary>
        public static void DoubleClick(UIElement e) { Click(e); Click(e); }

        public static void RightClick(UIElement e)
        {
            Check(e);
            var p = e.RootOffset();
            Act(() => e.RaiseEvent(UIElement.MouseRightButtonDownEvent, new MouseButtonEventArgs(p)));
            Act(() => e.RaiseEvent(UIElement.MouseRightButtonUpEvent, new MouseButtonEventArgs(p)));
        }

        public static void MouseDown(UIElement e, Point rootPoint)
        {
            Check(e);
            pressed = e;
            Act(() => e.RaiseEvent(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventArgs(rootPoint)));
        }

        public static void MouseMove(Point rootPoint)
        {
            var target = UIElement.Captured ?? pressed;
            Act(() => target?.RaiseEvent(UIElement.MouseMoveEvent, new MouseEventArgs(rootPoint)));
        }

        public static void MouseUp(Point rootPoint)
        {
            var target = UIElement.Captured ?? pressed;
            pressed = null;
            Act(() => target?.RaiseEvent(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventArgs(rootPoint)));
        }

        /// <summary>Typing: the text replaces the selection (a text box's, a rich text box's) and the caret goes after it.</summary>
        public static void Type(Control e, string text)
        {
            Check(e);
            Act(() =>
            {
                e.Focus();
                switch (e)
                {
                    case TextBox t when !t.IsReadOnly: t.SelectedText = text; break;
                    case AutoCompleteBox a: a.Text += text; break;
                    case RichTextBox r when !r.IsReadOnly: r.Selection.Text = text; break;
                    default: throw new InvalidOperationException("Cannot type into " + e.GetType().Name);
                }
            });
        }

        /// <summary>A key pressed and released on the element (or the focused element).</summary>
        public static void PressKey(UIElement e, Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            e ??= FocusManager.GetFocusedElement() as UIElement;
            Check(e);
            Keyboard.Modifiers = modifiers;
            try
            {
                Act(() => e.RaiseEvent(UIElement.KeyDownEvent, new KeyEventArgs(key)));
                Act(() => e.RaiseEvent(UIElement.KeyUpEvent, new KeyEventArgs(key)));
            }
            finally { Keyboard.Modifiers = ModifierKeys.None; }
        }

        /// <summary>The close button of a child window.</summary>
        public static void CloseWindow(ChildWindow window) => Act(window.Close);

        /// <summary>Files dropped from the desktop onto the element.</summary>
        public static void DropFiles(UIElement e, params string[] paths)
        {
            Check(e);
            bool allowed = false;
            for (var x = e; x != null; x = VisualTreeHelperParent(x)) allowed |= x.AllowDrop;
            if (!allowed) throw new InvalidOperationException("The element does not accept drops.");
            var data = new DataObject();
            data.SetData(DataFormats.FileDrop, paths.Select(p => new FileInfo(p)).ToArray());
            Act(() => e.RaiseEvent(UIElement.DropEvent, new DragEventArgs(data, e.RootOffset())));
        }

        static UIElement VisualTreeHelperParent(UIElement e) => e.parent;

        /// <summary>A drag with the mouse from one element onto another (Telerik's drag and drop manager).</summary>
        public static void Drag(UIElement from, UIElement to, Point dropPointOffset = default)
        {
            Check(from);
            Check(to);
            var manager = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Telerik.Windows.Controls.DragDrop.RadDragAndDropManager")).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("No drag and drop manager is loaded.");
            var p = to.RootOffset();
            var perform = manager.GetMethod("PerformDrag", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            Act(() => perform.Invoke(null, new object[] { from, to, new Point(p.X + dropPointOffset.X, p.Y + dropPointOffset.Y) }));
        }
    }
}
