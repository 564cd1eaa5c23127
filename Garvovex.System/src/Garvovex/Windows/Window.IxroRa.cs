using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Garvovex.Windows.Win32;

namespace Garvovex.Windows
{
    /// <summary>
    /// Window members used by the IxroRa window monitor. Two Window instances for the same handle
    /// are equal, so windows can be keys and set members.
    /// </summary>
    public sealed partial class Window : IDisposable, IEquatable<Window>
    {
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private const uint SWP_NOSIZE = 0x0001, SWP_NOMOVE = 0x0002, SWP_NOACTIVATE = 0x0010;

        public string Title
        {
            get
            {
                var length = NativeMethods.User32.GetWindowTextLength(Handle);
                var text = new StringBuilder(length + 1);
                NativeMethods.User32.GetWindowText(Handle, text, text.Capacity);
                return text.ToString();
            }
        }

        public bool IsValid => NativeMethods.User32.IsWindow(Handle);

        public bool Visible => NativeMethods.User32.IsWindowVisible(Handle);

        /// <summary>
        /// The process that owns the window; the caller disposes it.
        /// </summary>
        public Process Process
        {
            get
            {
                int processId;
                NativeMethods.User32.GetWindowThreadProcessId(Handle, out processId);
                return Process.GetProcessById(processId);
            }
        }

        /// <summary>
        /// The top-level windows whose owner is this window (its dialogs and message boxes).
        /// </summary>
        public ICollection<Window> GetOwnedWindows()
        {
            return GetWindows(w => NativeMethods.User32.GetWindow(w.Handle, NativeMethods.User32.GW_OWNER) == Handle);
        }

        /// <summary>
        /// The top-level windows that the predicate selects.
        /// </summary>
        public static ICollection<Window> GetWindows(Func<Window, bool> predicate)
        {
            var windows = new List<Window>();
            NativeMethods.User32.EnumWindows((hWnd, lParam) =>
            {
                var window = new Window(hWnd);
                if (predicate == null || predicate(window))
                    windows.Add(window);
                return true;
            }, IntPtr.Zero);
            return windows;
        }

        /// <summary>
        /// Puts the window above all non-topmost windows without moving, sizing or activating it.
        /// </summary>
        public void ForceTopMost()
        {
            NativeMethods.User32.SetWindowPos(Handle, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE | SWP_NOACTIVATE);
        }

        /// <summary>
        /// A window handle is not owned, so there is nothing to free.
        /// </summary>
        public void Dispose()
        {
        }

        public bool Equals(Window other)
        {
            return other != null && other.Handle == Handle;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Window);
        }

        public override int GetHashCode()
        {
            return Handle.GetHashCode();
        }
    }
}
