using System.Runtime.InteropServices;

namespace Garvovex.Windows.Win32
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// Print spooler functions.
        /// </summary>
        public static class WinSpool
        {
            [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "SetDefaultPrinterW")]
            public static extern bool SetDefaultPrinter(string pszPrinter);
        }
    }
}
