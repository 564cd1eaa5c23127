using System;
using Garvovex.Windows.Win32;

namespace Garvovex.Windows
{
    public sealed partial class Window
    {
        /// <summary>
        /// The first child window of the given window class, or null when there is none.
        /// </summary>
        public Window FindChildWindowByClassName(string className)
        {
            var child = NativeMethods.FindWindowEx(Handle, IntPtr.Zero, className, null);
            return child == IntPtr.Zero ? null : new Window(child);
        }
    }
}
