using System;
using System.Collections.Generic;
using System.Diagnostics;
using Garvovex.Windows.Win32;

namespace Garvovex.Windows
{
    /// <summary>
    /// A top-level window, by its handle.
    /// </summary>
    public sealed partial class Window
    {
        public Window(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; }

        public static Window GetProcessMainWindow(Process process)
        {
            var handle = process.MainWindowHandle;
            return handle == IntPtr.Zero ? null : new Window(handle);
        }

        /// <summary>
        /// The windows of the thread that the predicate selects (all with a null predicate). The
        /// enumeration stops once stopEnumeration, given each window and whether it was selected,
        /// returns true.
        /// </summary>
        public static ICollection<Window> GetProcessThreadWindows(ProcessThread thread, Func<Window, bool> predicate, Func<Window, bool, bool> stopEnumeration)
        {
            var windows = new List<Window>();
            NativeMethods.User32.EnumThreadWindows(thread.Id, (hWnd, lParam) =>
            {
                var window = new Window(hWnd);
                var selected = predicate == null || predicate(window);
                if (selected)
                    windows.Add(window);
                return stopEnumeration == null || !stopEnumeration(window, selected);
            }, IntPtr.Zero);
            return windows;
        }
    }
}
