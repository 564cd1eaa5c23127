/*
 * COM contract for a sheet's rows, exposing their count and each row by index as an IWrappedRow.
 */
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper {
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("76567839-E7CB-4ABA-97A7-B4E9ED4D7707")]
    public interface IWrappedRowCollection 
      {
       int Count { get; }
        IWrappedRow this[int rowIndex] { get; }
    }
}
