// Stands in for Aspose.Cells.Pivot and Aspose.Cells.Tables (a paid spreadsheet library): the pivot
// tables and list objects (Excel tables) of a sheet, over ClosedXML's. A refreshed pivot table is
// marked to refresh on open, so LibreOffice lays it out anew when it converts the file (pdf, html).
using System;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells.Pivot
{
    public class PivotPageFields
    {
        readonly System.Collections.Generic.List<string> _fields = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Each item is added as an entry of its own, so PageFieldCount counts page items, whereas
        /// Aspose.Cells counts one page field per AddPageField call.
        /// </summary>
        public void AddPageField(string[] pageItems) => _fields.AddRange(pageItems);
        public int PageFieldCount => _fields.Count;
    }

    public class PivotTable
    {
        internal readonly IXLPivotTable X;
        readonly Worksheet _sheet;
        internal PivotTable(Worksheet sheet, IXLPivotTable x) { _sheet = sheet; X = x; }

        public string Name { get => X.Name; set => X.Name = value; }

        /// <summary>Reads the source data again into the pivot cache and marks it to be refreshed when the file is opened.</summary>
        public void RefreshData()
        {
            X.PivotCache.Refresh();
            X.PivotCache.SetRefreshDataOnOpen(true);
        }

        /// <summary>The table's cells are laid out by the application that opens the file (refresh-on-open is set by RefreshData).</summary>
        public void CalculateData() => X.PivotCache.SetRefreshDataOnOpen(true);

        /// <summary>The area the table occupies (page fields included): the block of filled cells around its target cell.</summary>
        public CellArea TableRange2
        {
            get
            {
                var t = X.TargetCell;
                var region = t.IsEmpty() ? null : t.CurrentRegion;
                int pages = X.ReportFilters.Count();
                int r0 = t.Address.RowNumber - 1 - (pages > 0 ? pages + 1 : 0);
                if (region == null)
                    return CellArea.CreateCellArea(Math.Max(0, r0), t.Address.ColumnNumber - 1, t.Address.RowNumber - 1, t.Address.ColumnNumber - 1);
                var a = region.RangeAddress;
                return CellArea.CreateCellArea(Math.Max(0, Math.Min(r0, a.FirstAddress.RowNumber - 1)), a.FirstAddress.ColumnNumber - 1, a.LastAddress.RowNumber - 1, a.LastAddress.ColumnNumber - 1);
            }
        }
        /// <summary>
        /// The page-field rows are included here as well, unlike Aspose.Cells, whose TableRange1
        /// leaves them out and only TableRange2 takes them in.
        /// </summary>
        public CellArea TableRange1 => TableRange2;
    }

    public class PivotTableCollection : CollectionBase<PivotTable>
    {
        readonly Worksheet _sheet;
        internal PivotTableCollection(Worksheet sheet)
        {
            _sheet = sheet;
            InnerList.AddRange(sheet.X.PivotTables.Select(p => new PivotTable(sheet, p)));
        }

        public PivotTable this[string name] => InnerList.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        public PivotTable this[int row, int column] => InnerList.FirstOrDefault(p =>
        {
            var a = p.TableRange2;
            return row >= a.StartRow && row <= a.EndRow && column >= a.StartColumn && column <= a.EndColumn;
        });

        int AddTable(IXLRange source, IXLCell target, string tableName)
        {
            var pt = _sheet.X.PivotTables.Add(tableName, target, source);
            InnerList.Add(new PivotTable(_sheet, pt));
            return InnerList.Count - 1;
        }

        IXLRange Source(string sourceData)
        {
            var s = sourceData.TrimStart('=');
            var bang = s.LastIndexOf('!');
            if (bang < 0) return _sheet.X.Range(s);
            var sheet = s.Substring(0, bang).Trim('\'');
            return _sheet.Book.X.Worksheet(sheet).Range(s.Substring(bang + 1));
        }

        public int Add(string sourceData, string destCellName, string tableName) => AddTable(Source(sourceData), _sheet.X.Cell(destCellName), tableName);
        public int Add(string sourceData, int row, int column, string tableName) => AddTable(Source(sourceData), _sheet.X.Cell(row + 1, column + 1), tableName);
        /// <summary>
        /// useSameSource is ignored in this overload and the next, so each new table gets its own
        /// cache, whereas Aspose.Cells lets a table built from the same source share the existing
        /// cache.
        /// </summary>
        public int Add(string sourceData, string destCellName, string tableName, bool useSameSource) => Add(sourceData, destCellName, tableName);
        public int Add(string sourceData, int row, int column, string tableName, bool useSameSource) => Add(sourceData, row, column, tableName);
        public int Add(PivotTable pivotTable, string destCellName, string tableName)
        {
            var copy = pivotTable.X.CopyTo(_sheet.X.Cell(destCellName));
            copy.Name = tableName;
            InnerList.Add(new PivotTable(_sheet, copy));
            return InnerList.Count - 1;
        }
        public int Add(PivotTable pivotTable, int row, int column, string tableName) => Add(pivotTable, CellsHelper.CellIndexToName(row, column), tableName);
        /// <summary>
        /// Only the first source range is used and isAutoPage and pageFields are ignored, here and
        /// in the next overload, whereas Aspose.Cells builds one table over all the ranges with
        /// page fields to choose between them.
        /// </summary>
        public int Add(string[] sourceData, bool isAutoPage, PivotPageFields pageFields, string destCellName, string tableName) => Add(sourceData[0], destCellName, tableName);
        public int Add(string[] sourceData, bool isAutoPage, PivotPageFields pageFields, int row, int column, string tableName) => Add(sourceData[0], row, column, tableName);

        public override void RemoveAt(int index)
        {
            _sheet.X.PivotTables.Delete(InnerList[index].Name);
            InnerList.RemoveAt(index);
        }

        public override void Clear()
        {
            foreach (var p in InnerList) _sheet.X.PivotTables.Delete(p.Name);
            InnerList.Clear();
        }
    }
}

namespace Aspose.Cells.Tables
{
    public class ListObject
    {
        internal IXLTable X;
        readonly Worksheet _sheet;
        internal ListObject(Worksheet sheet, IXLTable x) { _sheet = sheet; X = x; }

        public string DisplayName { get => X.Name; set => X.Name = value; }
        public int StartRow => X.RangeAddress.FirstAddress.RowNumber - 1;
        public int StartColumn => X.RangeAddress.FirstAddress.ColumnNumber - 1;
        public int EndRow => X.RangeAddress.LastAddress.RowNumber - 1;
        public int EndColumn => X.RangeAddress.LastAddress.ColumnNumber - 1;
        public bool ShowHeaderRow { get => X.ShowHeaderRow; set => X.ShowHeaderRow = value; }
        public bool ShowTotals { get => X.ShowTotalsRow; set => X.ShowTotalsRow = value; }

        /// <summary>The rows under the header (and above the totals row).</summary>
        public Range DataRange
        {
            get
            {
                int r1 = StartRow + (ShowHeaderRow ? 1 : 0), r2 = EndRow - (ShowTotals ? 1 : 0);
                return new Range(_sheet.Cells, r1, StartColumn, Math.Max(r2 - r1 + 1, 1), EndColumn - StartColumn + 1);
            }
        }

        public void Resize(int startRow, int startColumn, int endRow, int endColumn, bool hasHeaders)
        {
            X.ShowHeaderRow = hasHeaders;
            X.Resize(_sheet.X.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1));
        }
    }

    public class ListObjectCollection : CollectionBase<ListObject>
    {
        readonly Worksheet _sheet;
        internal ListObjectCollection(Worksheet sheet)
        {
            _sheet = sheet;
            InnerList.AddRange(sheet.X.Tables.Select(t => new ListObject(sheet, t)));
        }

        public int Add(int startRow, int startColumn, int endRow, int endColumn, bool hasHeaders)
        {
            var t = _sheet.X.Range(startRow + 1, startColumn + 1, endRow + 1, endColumn + 1).CreateTable();
            t.ShowHeaderRow = hasHeaders;
            InnerList.Add(new ListObject(_sheet, t));
            return InnerList.Count - 1;
        }
    }
}
