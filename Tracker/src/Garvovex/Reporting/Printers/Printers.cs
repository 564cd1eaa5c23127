/*
 * Reads the default printer and the installed printer names through .NET printing settings, and
 * changes the default through a native spooler call.
 */
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using Garvovex.Windows.Win32;

namespace Garvovex.Reporting.Printers
{
    public static class Printers
    {
        public static string DefaultPrinterName
        {
            get
            {
                try
                {
                    PrinterSettings ps = new PrinterSettings();

                    return ps.PrinterName;
                }
                catch //Started by service and user is winXP or higher
                {
                    // A null result means no default printer could be read, because building
                    // PrinterSettings threw.
                    return null;
                }
            }
        }

        public static IEnumerable<string> InstalledPrinterNames
        {
            get { return PrinterSettings.InstalledPrinters.OfType<string>(); }
        }

        public static void SetDefaultPrinter(string printerName)
        {
            NativeMethods.WinSpool.SetDefaultPrinter(printerName);
            // The last Win32 error is read right after the native call, and any nonzero code is
            // thrown as a Win32Exception.
            int error = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
            if (error != 0)
                throw new System.ComponentModel.Win32Exception(error);
        }
    }
}
