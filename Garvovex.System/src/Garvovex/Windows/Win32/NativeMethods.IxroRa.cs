using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Garvovex.Windows.Win32
{
    /// <summary>
    /// Flags of SetErrorMode / GetErrorMode.
    /// </summary>
    [Flags]
    public enum SystemErrorMode : uint
    {
        SEM_NONE = 0,
        SEM_FAILCRITICALERRORS = 0x0001,
        SEM_NOGPFAULTERRORBOX = 0x0002,
        SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
        SEM_NOOPENFILEERRORBOX = 0x8000
    }

    /// <summary>
    /// How LoadTypeLibEx registers the type library it loads.
    /// </summary>
    public enum REGKIND
    {
        REGKIND_DEFAULT = 0,
        REGKIND_REGISTER = 1,
        REGKIND_NONE = 2
    }

    public static partial class NativeMethods
    {
        [DllImport("kernel32.dll")]
        public static extern SystemErrorMode SetErrorMode(SystemErrorMode uMode);

        [DllImport("kernel32.dll")]
        public static extern SystemErrorMode GetErrorMode();

        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        public static extern int LoadTypeLibEx(string szFile, REGKIND regKind, out ITypeLib pptlib);

        /// <summary>
        /// True for a success HRESULT (not negative).
        /// </summary>
        public static bool Succeeded(int hresult)
        {
            return hresult >= 0;
        }

        public static partial class User32
        {
            public const uint GW_OWNER = 4;

            [DllImport("user32.dll")]
            public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

            [DllImport("user32.dll")]
            public static extern IntPtr GetWindow(IntPtr hWnd, uint uCmd);

            [DllImport("user32.dll")]
            public static extern bool IsWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern bool IsWindowVisible(IntPtr hWnd);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextLengthW")]
            public static extern int GetWindowTextLength(IntPtr hWnd);

            [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "GetWindowTextW")]
            public static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder lpString, int nMaxCount);

            [DllImport("user32.dll")]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out int lpdwProcessId);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
        }

        public static partial class Ole32
        {
            [DllImport("ole32.dll", PreserveSig = false)]
            public static extern IRunningObjectTable GetRunningObjectTable(int reserved);

            [DllImport("oleaut32.dll", PreserveSig = false)]
            public static extern void GetActiveObject(ref Guid rclsid, IntPtr pvReserved, [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);
        }
    }
}
