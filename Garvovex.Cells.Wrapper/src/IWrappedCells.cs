/*
 * Declares the COM-visible contract for a worksheet's cell grid: reading cells, inserting and
 * deleting rows, columns and ranges, CSV import, styling, sizing, copying and range creation.
 * Cells, rows and ranges come back as IWrappedCell, IWrappedRow and IWrappedRange, while option,
 * style and area arguments stay as Aspose.Cells types. The copy methods take another IWrappedCells
 * as their source.
 */
using Aspose.Cells;
using System.Runtime.InteropServices;
using System.IO;
using System;

namespace Garvovex.Cells.Wrapper {
    /// <summary>
    /// The interface is IUnknown-based, so COM clients bind by vtable slot. Members must keep their
    /// declared order and the GUID must stay fixed, or clients that are already compiled break.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("91782a7d-13bb-40b4-9a1e-c3e52cd55d8b")]
    public interface IWrappedCells
    {
        /// <summary>
        /// The three indexers reach one cell by single index, by cell name, or by row and column.
        /// Each takes its own vtable slot, in this order.
        /// </summary>
        IWrappedCell this[int index] { get; }

        IWrappedCell this[string cellName] { get; }

        IWrappedCell this[int row, int column] { get; }

        int MaxColumn { get; }

        int MaxDataColumn { get;  }

        int MaxDataRow { get;  }

        IWrappedRange MaxDisplayRange { get;  }

        int MaxRow { get;  }

        int MinColumn { get;  }

        int MinDataColumn { get;  }

        int MinDataRow { get;  }

        int MinRow { get;  }

        int MaxFormatRow { get; }

        int MaxFormatColumn { get; }

        void InsertColumn(int columnIndex);

        void InsertColumn(int columnIndex, bool updateReference);
        void InsertColumns(int columnIndex, int totalColumns);

        void InsertColumns(int columnIndex, int totalColumns, bool updateReference);

        void InsertRange(CellArea area, ShiftType shiftType);

        void InsertRange(CellArea area, int shiftNumber, ShiftType shiftType);

        void InsertRange(CellArea area, int shiftNumber, ShiftType shiftType, bool updateReference);
        void InsertRow(int rowIndex);

        void InsertRows(int rowIndex, int totalRows);

        void InsertRows(int rowIndex, int totalRows, bool updateReference);

        void DeleteColumn(int columnIndex);

        void DeleteColumn(int columnIndex, bool updateReference);

        void DeleteColumns(int columnIndex, int totalColumns, bool updateReference);

        void DeleteRange(int startRow, int startColumn, int endRow, int endColumn, ShiftType shiftType);

        void DeleteRow(int rowIndex);

        /// <summary>
        /// Both DeleteRows overloads return a bool, unlike DeleteRow and DeleteColumns, which
        /// return nothing.
        /// </summary>
        bool DeleteRows(int rowIndex, int totalRows);

        bool DeleteRows(int rowIndex, int totalRows, bool updateReference);

        void ImportCSV(Stream stream, TxtLoadOptions options, int firstRow, int firstColumn);

        void ImportCSV(string fileName, TxtLoadOptions options, int firstRow, int firstColumn);

        void ImportCSV(Stream stream, string spliter, bool convertNumericData, int firstRow, int firstColumn);
        void ImportCSV(string fileName, string spliter, bool convertNumericData, int firstRow, int firstColumn);

        IColumnCollection Columns { get; }

        IWrappedRowCollection Rows { get; }

        void ApplyStyle(Style style, StyleFlag flag);

        void ApplyColumnStyle(int column, Style style, StyleFlag flag);

        double GetColumnWidth(int column);

        void SetColumnWidth(int column, double width);

        /// <summary>
        /// Sources are typed as IWrappedCells, so rows or columns can come from another wrapped
        /// grid as well as from this one.
        /// </summary>
        void CopyColumns(IWrappedCells sourceCells, int sourceColumnIndex, int destinationColumnIndex, int columnNumber);

        void CopyRows(IWrappedCells sourceCells, int sourceRowIndex, int destinationRowIndex, int rowNumber);

        IWrappedCell Find(object what, IWrappedCell previousCell, FindOptions findOptions);

        void ClearRange(CellArea range);

        void ClearContents(CellArea range);

        bool IsColumnHidden(int columnIndex);

        IWrappedRow GetRow(int row);

        IWrappedCell GetCell(int row, int column);

        /// <summary>
        /// The overloads build a range from an address, from two corner cell names, from a first
        /// index and count with an isVertical flag, or from a start cell with row and column
        /// counts.
        /// </summary>
        IWrappedRange CreateRange(string address);
        IWrappedRange CreateRange(string upperLeftCell, string lowerRightCell);

        IWrappedRange CreateRange(int firstIndex, int number, bool isVertical);

        IWrappedRange CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns);

        void ApplyRowStyle(int row, Style style, StyleFlag flag);

        int GetColumnWidthPixel(int column);

        int GetRowHeightPixel(int row);
    }
}
