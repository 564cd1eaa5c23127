/*
 * COM contract for a rectangular block of cells: its first row and column, its row and column
 * counts, cell access, intersection with another range, and data or paste-option copying between
 * ranges.
 */
using Aspose.Cells;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper {
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("27ED3B51-4788-4F68-BD7D-1C5F54A733A4")]
    public interface IWrappedRange 
      {
        IWrappedCell this[int rowIndex, int columnIndex] { get; }

        IWrappedWorksheet Worksheet { get; }
        int ColumnCount { get;  }
        int FirstColumn { get;  }
        int FirstRow { get;  }
        int RowCount { get;  }
        void Copy(IWrappedRange range, PasteOptions options);
        IWrappedRange Intersect(IWrappedRange range);
        void CopyData(IWrappedRange range);
    }
}
