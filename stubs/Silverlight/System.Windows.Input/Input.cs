// Stand-in for Silverlight 5: keyboard and mouse event data, cursors and focus, written from this
// project's callers. There is no input device: event data carries what the raiser gives it.
using System;

namespace System.Windows.Input
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public enum Key
    {
        None = 0,
        Back = 1,
        Tab = 2,
        Enter = 3,
        Shift = 4,
        Ctrl = 5,
        Alt = 6,
        CapsLock = 7,
        Escape = 8,
        Space = 9,
        PageUp = 10,
        PageDown = 11,
        End = 12,
        Home = 13,
        Left = 14,
        Up = 15,
        Right = 16,
        Down = 17,
        Insert = 18,
        Delete = 19,
        Unknown = 255
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8,
        Apple = 8
    }

    public static class Keyboard
    {
        /// <summary>No keyboard here: the modifiers are what the host last set.</summary>
        public static ModifierKeys Modifiers { get; internal set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        readonly Point position;
        readonly UIElement source;

        internal MouseEventArgs(UIElement source, Point position)
        {
            this.source = source;
            this.position = position;
            this.OriginalSource = source;
        }

        /// <summary>The position relative to the element the event was raised on; no layout offsets others.</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            return this.position;
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs
    {
        internal MouseButtonEventArgs(UIElement source, Point position) : base(source, position)
        {
            this.ClickCount = 1;
        }

        public bool Handled { get; set; }

        public int ClickCount { get; internal set; }
    }

    public sealed class MouseWheelEventArgs : MouseEventArgs
    {
        internal MouseWheelEventArgs(UIElement source, Point position, int delta) : base(source, position)
        {
            this.Delta = delta;
        }

        public int Delta { get; private set; }

        public bool Handled { get; set; }
    }

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            this.Key = key;
        }

        public Key Key { get; private set; }

        public bool Handled { get; set; }
    }

    public sealed class Cursor
    {
        internal Cursor(string name)
        {
            this.Name = name;
        }

        internal string Name { get; private set; }
    }

    public static class Cursors
    {
        public static Cursor Hand { get { return new Cursor("Hand"); } }
    }

    public static class FocusManager
    {
        internal static object Focused;

        public static object GetFocusedElement()
        {
            return Focused;
        }
    }
}
