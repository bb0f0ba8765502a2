// Stand-in for the Silverlight 1.1 plug-in's System.Windows.Input types: the keys and the mouse
// and key events that BrowserHost delivers.
using System;

namespace System.Windows.Input
{
    public enum Key
    {
        Ctrl,
        Shift
    }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Key aKey)
        {
            Key = aKey;
        }

        public Key Key { get; private set; }
    }

    public class MouseEventArgs : EventArgs
    {
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
