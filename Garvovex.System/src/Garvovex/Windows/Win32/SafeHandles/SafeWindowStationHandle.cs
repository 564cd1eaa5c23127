using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Garvovex.Windows.Win32.SafeHandles
{
    /// <summary>
    /// A window station handle (HWINSTA), closed with CloseWindowStation.
    /// </summary>
    public sealed class SafeWindowStationHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeWindowStationHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return CloseWindowStation(handle);
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseWindowStation(IntPtr hWinsta);
    }
}
