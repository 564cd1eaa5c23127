using System;
using System.Runtime.InteropServices;

namespace Garvovex.Windows.Win32
{
    public enum UserObjectInformationIndex
    {
        Name = 2
    }

    [Flags]
    public enum WindowStationRights : uint
    {
        ReadControl = 0x20000,
        WriteDac = 0x40000,
        All = 0xF037F
    }

    [Flags]
    public enum DesktopRights : uint
    {
        ReadObjects = 0x1,
        WriteObjects = 0x80,
        ReadControl = 0x20000,
        WriteDac = 0x40000,
        All = 0xF01FF
    }

    [Flags]
    public enum OpenDesktopFlags : uint
    {
        None = 0,
        AllowOtherAccountHook = 1
    }

    [Flags]
    public enum SecurityInformation : uint
    {
        Dacl = 4
    }

    public enum QueryFullProcessImageNameFlags : uint
    {
        ProcessNameWin32 = 0
    }

    [Flags]
    public enum FileFlagAndAttributes : uint
    {
        FileAttributeNormal = 0x80,
        FileFlagBackupSemantics = 0x02000000
    }

    [StructLayout(LayoutKind.Sequential)]
    public class SecurityAttributes
    {
        public int Length;
        public IntPtr SecurityDescriptor;
        public bool InheritHandle;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class ByHandleFileInformation
    {
        public uint FileAttributes;
        public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
        public int VolumeSerialNumber;
        public int FileSizeHigh;
        public int FileSizeLow;
        public int NumberOfLinks;
        public int FileIndexHigh;
        public int FileIndexLow;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MEMORYSTATUSEX
    {
        public uint dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;

        public void Init()
        {
            dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX));
        }
    }
}
