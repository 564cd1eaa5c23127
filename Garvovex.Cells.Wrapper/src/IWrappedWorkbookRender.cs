/*
 * COM contract with a single operation that sends the workbook's output to a printer named by the
 * caller.
 */
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper {
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("39B133B0-2BE2-4830-B8E0-72B85403D589")]
    public interface IWrappedWorkbookRender 
      {
       void ToPrinter(string printerName);
    }
}
