using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Garvovex.Windows.Win32.SafeHandles;

namespace Garvovex.Windows.Win32
{
    /// <summary>
    /// The Win32 functions this library calls. Where the library takes a result or failure in
    /// managed form (a string, a byte array, an exception), a wrapper of the same name calls the
    /// native function and throws a Win32Exception when it fails.
    /// </summary>
    public static partial class NativeMethods
    {
        public static partial class Kernel32
        {
            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool AllocConsole();

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool FreeConsole();

            [DllImport("kernel32.dll")]
            public static extern IntPtr GetConsoleWindow();

            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool QueryProcessCycleTime(IntPtr processHandle, out ulong cycleTime);
        }

        public static partial class User32
        {
            public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

            [DllImport("user32.dll")]
            public static extern bool EnumThreadWindows(int dwThreadId, EnumWindowsProc lpfn, IntPtr lParam);
        }

        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "QueryFullProcessImageNameW")]
        public static extern bool QueryFullProcessImageName(IntPtr hProcess, QueryFullProcessImageNameFlags dwFlags, StringBuilder lpExeName, ref int lpdwSize);

        [DllImport("psapi.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetProcessImageFileNameW")]
        public static extern int GetProcessImageFileName(IntPtr hProcess, StringBuilder lpImageFileName, int nSize);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "QueryDosDeviceW")]
        public static extern int QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateFileW")]
        public static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, FileShare dwShareMode, SecurityAttributes lpSecurityAttributes,
            FileMode dwCreationDisposition, FileFlagAndAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool GetFileInformationByHandle(SafeFileHandle hFile, [Out] ByHandleFileInformation lpFileInformation);

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool CreateEnvironmentBlock(out IntPtr lpEnvironment, IntPtr hToken, bool bInherit);

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool DestroyEnvironmentBlock(IntPtr lpEnvironment);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern SafeWindowStationHandle GetProcessWindowStation();

        [DllImport("user32.dll", SetLastError = true)]
        public static extern SafeDesktopHandle GetThreadDesktop(uint dwThreadId);

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenWindowStationW")]
        private static extern SafeWindowStationHandle OpenWindowStationNative(string lpszWinSta, bool fInherit, WindowStationRights dwDesiredAccess);

        public static SafeWindowStationHandle OpenWindowStation(string name, bool inherit, WindowStationRights desiredAccess)
        {
            return ThrowIfInvalid(OpenWindowStationNative(name, inherit, desiredAccess));
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "OpenDesktopW")]
        private static extern SafeDesktopHandle OpenDesktopNative(string lpszDesktop, OpenDesktopFlags dwFlags, bool fInherit, DesktopRights dwDesiredAccess);

        public static SafeDesktopHandle OpenDesktop(string name, OpenDesktopFlags flags, bool inherit, DesktopRights desiredAccess)
        {
            return ThrowIfInvalid(OpenDesktopNative(name, flags, inherit, desiredAccess));
        }

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetThreadDesktop")]
        private static extern bool SetThreadDesktopNative(SafeDesktopHandle hDesktop);

        public static void SetThreadDesktop(SafeDesktopHandle desktop)
        {
            if (!SetThreadDesktopNative(desktop))
                throw new Win32Exception();
        }

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetProcessWindowStation")]
        private static extern bool SetProcessWindowStationNative(SafeWindowStationHandle hWinSta);

        public static void SetProcessWindowStation(SafeWindowStationHandle windowStation)
        {
            if (!SetProcessWindowStationNative(windowStation))
                throw new Win32Exception();
        }

        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "GetUserObjectInformationW")]
        private static extern bool GetUserObjectInformationNative(SafeHandle hObj, UserObjectInformationIndex nIndex, byte[] pvInfo, int nLength, out int lpnLengthNeeded);

        public static string GetUserObjectInformation(SafeHandle userObject, UserObjectInformationIndex index)
        {
            int needed;
            GetUserObjectInformationNative(userObject, index, null, 0, out needed);
            var buffer = new byte[needed];
            if (!GetUserObjectInformationNative(userObject, index, buffer, buffer.Length, out needed))
                throw new Win32Exception();
            return Encoding.Unicode.GetString(buffer).TrimEnd('\0');
        }

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "GetUserObjectSecurity")]
        private static extern bool GetUserObjectSecurityNative(SafeHandle hObj, ref SecurityInformation pSIRequested, byte[] pSID, int nLength, out int lpnLengthNeeded);

        public static byte[] GetUserObjectSecurity(SafeHandle userObject, SecurityInformation requested)
        {
            int needed;
            GetUserObjectSecurityNative(userObject, ref requested, null, 0, out needed);
            var buffer = new byte[needed];
            if (!GetUserObjectSecurityNative(userObject, ref requested, buffer, buffer.Length, out needed))
                throw new Win32Exception();
            return buffer;
        }

        [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetUserObjectSecurity")]
        private static extern bool SetUserObjectSecurityNative(SafeHandle hObj, ref SecurityInformation pSIRequested, byte[] pSID);

        public static void SetUserObjectSecurity(SafeHandle userObject, SecurityInformation requested, byte[] securityDescriptor)
        {
            if (!SetUserObjectSecurityNative(userObject, ref requested, securityDescriptor))
                throw new Win32Exception();
        }

        private static THandle ThrowIfInvalid<THandle>(THandle handle) where THandle : SafeHandle
        {
            if (handle.IsInvalid)
                throw new Win32Exception();
            return handle;
        }
    }
}
