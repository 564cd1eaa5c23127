/*
 * COM contract for one worksheet row: cells by column, style application under a StyleFlag, and a
 * readable and settable height.
 */
using Aspose.Cells;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper {
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3FDA95DC-745C-44C8-9F5E-2218FE38CAA1")]
    public interface IWrappedRow 
      {
        IWrappedCell this[int column] { get; }
        void ApplyStyle(Style style, StyleFlag flag);
        double Height { get; set; }
    }
}
