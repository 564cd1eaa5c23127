// Stands in for Aspose.Cells.Cells, RowCollection, Row, ColumnCollection and Column (a paid
// spreadsheet library): the cell grid of a sheet, zero-based, over a ClosedXML worksheet.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public partial class Cells
    {
        internal readonly Worksheet Sheet;
        internal IXLWorksheet X => Sheet.X;

        internal Cells(Worksheet sheet) { Sheet = sheet; }

        internal bool IsXls => Sheet.Book.FileFormat == FileFormatType.Excel97To2003;
        internal int RowLimit => IsXls ? 65536 : XLHelper.MaxRowNumber;
        internal int ColumnLimit => IsXls ? 256 : XLHelper.MaxColumnNumber;

        /// <summary>
        /// Only stored in this stub. In Aspose.Cells this setting chooses how cell data is held in
        /// memory, but nothing here reads it.
        /// </summary>
        public MemorySetting MemorySetting { get; set; }

        public Cell this[int row, int column] => new Cell(this, row, column);
        public Cell this[string cellName]
        {
            get { CellsHelper.CellNameToIndex(cellName, out int r, out int c); return this[r, c]; }
        }
        /// <summary>The index-th cell that holds data, counted row by row.</summary>
        public Cell this[int index]
        {
            get
            {
                var c = X.CellsUsed(XLCellsUsedOptions.Contents).OrderBy(x => x.Address.RowNumber).ThenBy(x => x.Address.ColumnNumber).ElementAtOrDefault(index);
                return c == null ? null : this[c.Address.RowNumber - 1, c.Address.ColumnNumber - 1];
            }
        }

        public RowCollection Rows => new RowCollection(this);
        public ColumnCollection Columns => new ColumnCollection(this);

        IXLRange Used(XLCellsUsedOptions o) => X.RangeUsed(o);
        public int MaxDataRow => (Used(XLCellsUsedOptions.Contents)?.RangeAddress.LastAddress.RowNumber ?? 0) - 1;
        public int MaxDataColumn => (Used(XLCellsUsedOptions.Contents)?.RangeAddress.LastAddress.ColumnNumber ?? 0) - 1;
        public int MinDataRow => (Used(XLCellsUsedOptions.Contents)?.RangeAddress.FirstAddress.RowNumber ?? 0) - 1;
        public int MinDataColumn => (Used(XLCellsUsedOptions.Contents)?.RangeAddress.FirstAddress.ColumnNumber ?? 0) - 1;
        public int MaxRow => Math.Max((Used(XLCellsUsedOptions.All)?.RangeAddress.LastAddress.RowNumber ?? 0) - 1, Sheet.Shapes.List.Select(s => s.LowerRightRow).DefaultIfEmpty(-1).Max());
        public int MaxColumn => Math.Max((Used(XLCellsUsedOptions.All)?.RangeAddress.LastAddress.ColumnNumber ?? 0) - 1, Sheet.Shapes.List.Select(s => s.LowerRightColumn).DefaultIfEmpty(-1).Max());
        public int MinRow => Math.Max(0, (Used(XLCellsUsedOptions.All)?.RangeAddress.FirstAddress.RowNumber ?? 1) - 1);
        public int MinColumn => Math.Max(0, (Used(XLCellsUsedOptions.All)?.RangeAddress.FirstAddress.ColumnNumber ?? 1) - 1);

        /// <summary>The range from A1 to the last row and column that hold data or formats.</summary>
        public Range MaxDisplayRange => new Range(this, 0, 0, Math.Max(MaxRow, 0) + 1, Math.Max(MaxColumn, 0) + 1);

        internal IXLRange XRange(int firstRow, int firstColumn, int rowCount, int columnCount)
            => X.Range(firstRow + 1, firstColumn + 1, firstRow + rowCount, firstColumn + columnCount);

        public Range CreateRange(string address)
        {
            var parts = address.Split(':');
            return parts.Length == 1 ? CreateRange(parts[0], parts[0]) : CreateRange(parts[0], parts[1]);
        }

        public Range CreateRange(string upperLeftCell, string lowerRightCell)
        {
            CellsHelper.CellNameToIndex(upperLeftCell, out int r1, out int c1);
            CellsHelper.CellNameToIndex(lowerRightCell, out int r2, out int c2);
            return new Range(this, Math.Min(r1, r2), Math.Min(c1, c2), Math.Abs(r2 - r1) + 1, Math.Abs(c2 - c1) + 1);
        }

        /// <summary>Whole columns (isVertical) or whole rows from firstIndex.</summary>
        public Range CreateRange(int firstIndex, int number, bool isVertical)
            => isVertical ? new Range(this, 0, firstIndex, RowLimit, number) : new Range(this, firstIndex, 0, number, ColumnLimit);

        public Range CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            if (totalRows <= 0 || totalColumns <= 0 || firstRow < 0 || firstColumn < 0)
                throw new CellsException("Invalid range: rows and columns must be positive.");
            return new Range(this, firstRow, firstColumn, totalRows, totalColumns);
        }

        // ---- inserting and deleting ----
        public void InsertRow(int rowIndex) => InsertRows(rowIndex, 1, true);
        public void InsertRows(int rowIndex, int totalRows) => InsertRows(rowIndex, totalRows, true);
        /// <summary>
        /// updateReference is ignored here and by every other insert and delete overload that takes
        /// it. In Aspose.Cells it decides whether references in other worksheets are updated.
        /// </summary>
        public void InsertRows(int rowIndex, int totalRows, bool updateReference)
        {
            if (totalRows <= 0) return;
            X.Row(rowIndex + 1).InsertRowsAbove(totalRows);
            Sheet.Shapes.ShiftRows(rowIndex, totalRows, 0, int.MaxValue);
        }

        public void InsertColumn(int columnIndex) => InsertColumns(columnIndex, 1, true);
        public void InsertColumn(int columnIndex, bool updateReference) => InsertColumns(columnIndex, 1, updateReference);
        public void InsertColumns(int columnIndex, int totalColumns) => InsertColumns(columnIndex, totalColumns, true);
        public void InsertColumns(int columnIndex, int totalColumns, bool updateReference)
        {
            if (totalColumns <= 0) return;
            X.Column(columnIndex + 1).InsertColumnsBefore(totalColumns);
            Sheet.Shapes.ShiftColumns(columnIndex, totalColumns, 0, int.MaxValue);
        }

        public void InsertRange(CellArea area, ShiftType shiftType)
            => InsertRange(area, shiftType == ShiftType.Down ? area.EndRow - area.StartRow + 1 : area.EndColumn - area.StartColumn + 1, shiftType, true);
        public void InsertRange(CellArea area, int shiftNumber, ShiftType shiftType) => InsertRange(area, shiftNumber, shiftType, true);

        /// <summary>Inserts shiftNumber blank rows (Down) or columns (Right) at the area, moving only the cells beside it.</summary>
        public void InsertRange(CellArea area, int shiftNumber, ShiftType shiftType, bool updateReference)
        {
            if (shiftNumber <= 0) return;
            var r = X.Range(area.StartRow + 1, area.StartColumn + 1, area.EndRow + 1, area.EndColumn + 1);
            if (shiftType == ShiftType.Down)
            {
                r.InsertRowsAbove(shiftNumber);
                Sheet.Shapes.ShiftRows(area.StartRow, shiftNumber, area.StartColumn, area.EndColumn);
            }
            else if (shiftType == ShiftType.Right)
            {
                r.InsertColumnsBefore(shiftNumber);
                Sheet.Shapes.ShiftColumns(area.StartColumn, shiftNumber, area.StartRow, area.EndRow);
            }
            else throw new ArgumentException(nameof(shiftType));
        }

        public void DeleteRow(int rowIndex) => DeleteRows(rowIndex, 1, true);
        public bool DeleteRows(int rowIndex, int totalRows) => DeleteRows(rowIndex, totalRows, true);
        /// <summary>
        /// Returns true for any positive count and never reports a failed deletion. Aspose.Cells
        /// instead returns whether the rows were actually deleted.
        /// </summary>
        public bool DeleteRows(int rowIndex, int totalRows, bool updateReference)
        {
            if (totalRows <= 0) return false;
            X.Rows(rowIndex + 1, rowIndex + totalRows).Delete();
            Sheet.Shapes.ShiftRows(rowIndex + totalRows, -totalRows, 0, int.MaxValue);
            return true;
        }

        public void DeleteColumn(int columnIndex) => DeleteColumns(columnIndex, 1, true);
        public void DeleteColumn(int columnIndex, bool updateReference) => DeleteColumns(columnIndex, 1, updateReference);
        public void DeleteColumns(int columnIndex, int totalColumns, bool updateReference)
        {
            if (totalColumns <= 0) return;
            X.Columns(columnIndex + 1, columnIndex + totalColumns).Delete();
            Sheet.Shapes.ShiftColumns(columnIndex + totalColumns, -totalColumns, 0, int.MaxValue);
        }

        public void DeleteRange(int startRow, int startColumn, int endRow, int endColumn, ShiftType shiftType)
        {
            var r = X.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1);
            if (shiftType == ShiftType.Up)
            {
                r.Delete(XLShiftDeletedCells.ShiftCellsUp);
                Sheet.Shapes.ShiftRows(endRow + 1, -(endRow - startRow + 1), startColumn, endColumn);
            }
            else if (shiftType == ShiftType.Left)
            {
                r.Delete(XLShiftDeletedCells.ShiftCellsLeft);
                Sheet.Shapes.ShiftColumns(endColumn + 1, -(endColumn - startColumn + 1), startRow, endRow);
            }
            else
                r.Clear();
        }

        public void ClearRange(CellArea range) => X.Range(range.StartRow + 1, range.StartColumn + 1, range.EndRow + 1, range.EndColumn + 1).Clear(XLClearOptions.All);
        public void ClearContents(CellArea range) => X.Range(range.StartRow + 1, range.StartColumn + 1, range.EndRow + 1, range.EndColumn + 1).Clear(XLClearOptions.Contents);
        public void ClearFormats(CellArea range) => X.Range(range.StartRow + 1, range.StartColumn + 1, range.EndRow + 1, range.EndColumn + 1).Clear(XLClearOptions.AllFormats);

        // ---- copying ----
        /// <summary>Copies whole rows (values, formats, merged areas, heights and pictures) from another sheet or this one.</summary>
        public void CopyRows(Cells source, int sourceRowIndex, int destinationRowIndex, int rowNumber)
        {
            if (rowNumber <= 0) return;
            int lastCol = Math.Max(source.MaxColumn, 0) + 1;
            var src = source.X.Range(sourceRowIndex + 1, 1, sourceRowIndex + rowNumber, lastCol);
            Copying.CopyRange(src, X.Cell(destinationRowIndex + 1, 1), PasteType.All);
            for (int i = 0; i < rowNumber; i++)
            {
                var sr = source.X.Row(sourceRowIndex + 1 + i);
                var dr = X.Row(destinationRowIndex + 1 + i);
                dr.Height = sr.Height;
                if (sr.IsHidden) dr.Hide(); else dr.Unhide();
            }
            Sheet.Shapes.CopyFrom(source.Sheet.Shapes, sourceRowIndex, 0, sourceRowIndex + rowNumber - 1, int.MaxValue, destinationRowIndex - sourceRowIndex, 0);
        }

        public void CopyColumns(Cells source, int sourceColumnIndex, int destinationColumnIndex, int columnNumber)
        {
            if (columnNumber <= 0) return;
            int lastRow = Math.Max(source.MaxRow, 0) + 1;
            var src = source.X.Range(1, sourceColumnIndex + 1, lastRow, sourceColumnIndex + columnNumber);
            Copying.CopyRange(src, X.Cell(1, destinationColumnIndex + 1), PasteType.All);
            for (int i = 0; i < columnNumber; i++)
                X.Column(destinationColumnIndex + 1 + i).Width = source.X.Column(sourceColumnIndex + 1 + i).Width;
            Sheet.Shapes.CopyFrom(source.Sheet.Shapes, 0, sourceColumnIndex, int.MaxValue, sourceColumnIndex + columnNumber - 1, 0, destinationColumnIndex - sourceColumnIndex);
        }

        // ---- widths, heights, styles ----
        public double GetColumnWidth(int column) => X.Column(column + 1).Width;
        public void SetColumnWidth(int column, double width) => X.Column(column + 1).Width = width;
        /// <summary>Width in pixels at 96 dpi with the default font (7 px per character plus 5 px padding).</summary>
        public int GetColumnWidthPixel(int column) => X.Column(column + 1).IsHidden ? 0 : (int)Math.Round(GetColumnWidth(column) * 7 + 5);
        public double GetRowHeight(int row) => X.Row(row + 1).Height;
        public void SetRowHeight(int row, double height) => X.Row(row + 1).Height = height;
        public int GetRowHeightPixel(int row) => X.Row(row + 1).IsHidden ? 0 : (int)Math.Round(X.Row(row + 1).Height * 96 / 72);
        public bool IsColumnHidden(int columnIndex) => X.Column(columnIndex + 1).IsHidden;
        public bool IsRowHidden(int rowIndex) => X.Row(rowIndex + 1).IsHidden;

        public void ApplyStyle(Style style, StyleFlag flag)
        {
            var used = X.RangeUsed(XLCellsUsedOptions.All);
            if (used != null) style.ApplyTo(used.Style, flag);
        }
        public void ApplyRowStyle(int row, Style style, StyleFlag flag) => style.ApplyTo(X.Row(row + 1).Style, flag);
        public void ApplyColumnStyle(int column, Style style, StyleFlag flag) => style.ApplyTo(X.Column(column + 1).Style, flag);

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns) => XRange(firstRow, firstColumn, totalRows, totalColumns).Merge();
        public void UnMerge(int firstRow, int firstColumn, int totalRows, int totalColumns) => XRange(firstRow, firstColumn, totalRows, totalColumns).Unmerge();

        // ---- text import ----
        public void ImportCSV(string fileName, string spliter, bool convertNumericData, int firstRow, int firstColumn)
        {
            using (var fs = File.OpenRead(fileName)) ImportCSV(fs, spliter, convertNumericData, firstRow, firstColumn);
        }
        public void ImportCSV(Stream stream, string spliter, bool convertNumericData, int firstRow, int firstColumn)
            => Csv.Import(X, stream, string.IsNullOrEmpty(spliter) ? ',' : spliter[0], convertNumericData, firstRow, firstColumn, null);
        public void ImportCSV(string fileName, TxtLoadOptions options, int firstRow, int firstColumn)
        {
            using (var fs = File.OpenRead(fileName)) ImportCSV(fs, options, firstRow, firstColumn);
        }
        public void ImportCSV(Stream stream, TxtLoadOptions options, int firstRow, int firstColumn)
            => Csv.Import(X, stream, options?.Separator ?? ',', options?.ConvertNumericData ?? true, firstRow, firstColumn, options?.Encoding);

        // ---- search ----
        /// <summary>
        /// Finds the next cell after previousCell (or the first one) whose value matches what, in
        /// the area and order the options give; null when none is left.
        /// </summary>
        public Cell Find(object what, Cell previousCell, FindOptions findOptions)
        {
            findOptions = findOptions ?? new FindOptions();
            var text = what?.ToString() ?? "";
            Regex rx;
            var ro = findOptions.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase;
            if (findOptions.RegexKey)
                rx = new Regex(text, ro);
            else
            {
                var pattern = Regex.Escape(text).Replace("\\*", ".*").Replace("\\?", ".");
                switch (findOptions.LookAtType)
                {
                    case LookAtType.EntireContent: pattern = "^" + pattern + "$"; break;
                    case LookAtType.StartWith: pattern = "^" + pattern; break;
                    case LookAtType.EndWith: pattern = pattern + "$"; break;
                }
                rx = new Regex(pattern, ro | RegexOptions.Singleline);
            }
            var area = findOptions.Range;
            var cells = X.CellsUsed(XLCellsUsedOptions.Contents).Select(c => new { R = c.Address.RowNumber - 1, C = c.Address.ColumnNumber - 1, X = c });
            if (area.HasValue)
            {
                var a = area.Value;
                cells = cells.Where(c => c.R >= a.StartRow && c.R <= a.EndRow && c.C >= a.StartColumn && c.C <= a.EndColumn);
            }
            var ordered = findOptions.SeachOrderByRows ? cells.OrderBy(c => c.R).ThenBy(c => c.C) : cells.OrderBy(c => c.C).ThenBy(c => c.R);
            if (previousCell != null)
            {
                int pr = previousCell.Row, pc = previousCell.Column;
                ordered = findOptions.SeachOrderByRows
                    ? ordered.Where(c => c.R > pr || (c.R == pr && c.C > pc)).OrderBy(c => c.R).ThenBy(c => c.C)
                    : ordered.Where(c => c.C > pc || (c.C == pc && c.R > pr)).OrderBy(c => c.C).ThenBy(c => c.R);
            }
            foreach (var c in ordered)
            {
                string value = findOptions.LookInType == LookInType.Formulas && c.X.HasFormula ? "=" + c.X.FormulaA1 : Cell.Text(c.X);
                if (rx.IsMatch(value))
                    return this[c.R, c.C];
            }
            return null;
        }
    }

    public class RowCollection : CollectionBase<Row>
    {
        readonly Cells _cells;
        internal RowCollection(Cells cells) { _cells = cells; }
        public new Row this[int rowIndex] => new Row(_cells, rowIndex);
        public new int Count => _cells.MaxRow + 1;
        public Row GetRowByIndex(int index) => this[index];
    }

    public class Row
    {
        readonly Cells _cells;
        internal Row(Cells cells, int index) { _cells = cells; Index = index; }
        IXLRow X => _cells.X.Row(Index + 1);
        public int Index { get; }
        public Cell this[int column] => _cells[Index, column];
        public double Height { get => X.Height; set => X.Height = value; }
        public bool IsHidden { get => X.IsHidden; set { if (value) X.Hide(); else X.Unhide(); } }
        public void ApplyStyle(Style style, StyleFlag flag) => style.ApplyTo(X.Style, flag);
        public Style Style => Style.From(X.Style);
    }

    public class ColumnCollection : CollectionBase<Column>
    {
        readonly Cells _cells;
        internal ColumnCollection(Cells cells)
        {
            _cells = cells;
            foreach (var c in cells.X.ColumnsUsed(XLCellsUsedOptions.All))
                InnerList.Add(new Column(cells, c.ColumnNumber() - 1));
        }
        public new Column this[int index] => GetColumnByIndex(index);
        public Column GetColumnByIndex(int index) => new Column(_cells, index);
    }

    public class Column
    {
        readonly Cells _cells;
        internal Column(Cells cells, int index) { _cells = cells; Index = index; }
        IXLColumn X => _cells.X.Column(Index + 1);
        public int Index { get; }
        public double Width { get => X.Width; set => X.Width = value; }
        public bool IsHidden { get => X.IsHidden; set { if (value) X.Hide(); else X.Unhide(); } }
        public void ApplyStyle(Style style, StyleFlag flag) => style.ApplyTo(X.Style, flag);
        public Style Style => Style.From(X.Style);
        public override bool Equals(object obj) => obj is Column c && c._cells == _cells && c.Index == Index;
        public override int GetHashCode() => Index;
    }
}
