/*
 * Wraps a sheet's Aspose.Cells.Cells so that each (row, column) position has one WrappedCell
 * object for as long as callers hold it, kept in a dictionary of weak references. Lookups by
 * Aspose cell, name, index or coordinates all go through the same cache check and create a wrapper
 * only when no live one exists. Each structural edit calls the Aspose method first and then rekeys
 * the cache. Inserts move wrappers through IncCells*References. Deletes drop the wrappers in the
 * removed band and move the rest through DecCells*References, and whole-row edits also shift the
 * row collection. Edits that change contents or formats without moving cells call UnlinkCells
 * instead, which refreshes every live wrapper and drops collected entries.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Garvovex.Cells.Wrapper
{
    public class WrappedCells : IWrappedCells
    {
        #region Private Members
        /// <summary>
        /// Cache of handed-out wrappers keyed by (row, column). Values hold only weak references,
        /// so a wrapper that no caller keeps can be collected. Its entry then stays until
        /// UnlinkCells, a rekey or a new lookup at that key removes or replaces it.
        /// </summary>
        private Dictionary<Tuple<int, int>, WeakWrappedCell> CellsUpdatedReferences;
        private Aspose.Cells.Cells AsposeCells;
        /// <summary>
        /// Sheet wrapper passed to every WrappedRange this class creates.
        /// </summary>
        public WrappedWorksheet _WrappedWs;
        /// <summary>
        /// Last row index the sheet allows, fixed at construction. IncCellsRowReferences stops
        /// tracking wrappers pushed past it.
        /// </summary>
        readonly int _maxFormatRow;
        readonly int _maxFormatColumn;
        /// <summary>
        /// Built on first use of Rows and then reused, so the row references it holds persist
        /// across calls and can be shifted along with the cells.
        /// </summary>
        private WrappedRowCollection InternalRows;
        #endregion

        #region Constructors

        /// <summary>
        /// CreateRange(0, 1, true) is one whole column starting at column 0, so its RowCount minus
        /// 1 is the last row index. CreateRange(0, 1, false) is one whole row, which gives the last
        /// column index the same way.
        /// </summary>
        public WrappedCells(WrappedWorksheet wrappedWs, Aspose.Cells.Cells AsposeCellsCollection)
        {
            _WrappedWs = wrappedWs;
            AsposeCells = AsposeCellsCollection;
            CellsUpdatedReferences = new Dictionary<Tuple<int, int>, WeakWrappedCell>();

            //Calculating the mix and max on exchange of Aspose.Cells.BaseWorkSheet.MaxDataRow and 
            //Aspose.Cells.BaseWorkSheet.MaxDataColumn's performance cost 
            _maxFormatRow = AsposeCells.CreateRange(0, 1, true).RowCount - 1;
            _maxFormatColumn = AsposeCells.CreateRange(0, 1, false).ColumnCount - 1;
        }

        #endregion

        /// <summary>
        /// Refreshes every live cached wrapper and removes entries whose wrapper has been
        /// collected. The query reads each target once, so a live cell stays strongly held while
        /// RefreshCell runs on it. Refreshes run in parallel across entries. Removals wait until
        /// ToArray has finished enumerating, because the dictionary cannot change during
        /// enumeration.
        /// </summary>
        public void UnlinkCells()
        {
            var WeakReferencesToKill = CellsUpdatedReferences.AsParallel().Select(p =>
            {
                var cell = p.Value.Cell;
                if (cell != null)
                {
                    cell.RefreshCell();
                }
                return new { Key = p.Key, Cell = cell };
            }).Where(c => c.Cell == null).ToArray();
            foreach (var key in WeakReferencesToKill)
            {
                CellsUpdatedReferences.Remove(key.Key);
            }
        }

        public void RelinkCells()
        {
        }

        public void RefreshRange(Aspose.Cells.Range range)
        {
            UnlinkCells();
        }

        private void RefreshCellArea(Aspose.Cells.CellArea range)
        {
            UnlinkCells();
        }

        #region IWrappedCells Members

        /// <summary>
        /// Returns the cached wrapper for the cell's row and column, or a new one if none is alive.
        /// A null cell gives null, which lets Find and the index lookup pass a missing cell
        /// through. For example, two calls for a cell at (3, 4) return the same object while the
        /// first result is still referenced.
        /// </summary>
        public WrappedCell this[Aspose.Cells.Cell AsposeCell]
        {
            get
            {
                if (AsposeCell == null)
                {
                    return null;
                }

                WeakWrappedCell WeakCell;
                WrappedCell NewOrReusedCell;

                var keyCell = new Tuple<int, int>(AsposeCell.Row, AsposeCell.Column);

                // An entry whose wrapper was collected fails TryGetCell and is overwritten below.
                if (CellsUpdatedReferences.TryGetValue(keyCell, out WeakCell) && WeakCell.TryGetCell(out NewOrReusedCell))
                {
                    return NewOrReusedCell;
                }
                else
                {
                    NewOrReusedCell = new WrappedCell(this, AsposeCell.Row, AsposeCell.Column);
                    // The implicit conversion stores only a weak reference. The strong reference
                    // returned to the caller is what keeps the new wrapper alive.
                    CellsUpdatedReferences[keyCell] = NewOrReusedCell;
                    return NewOrReusedCell;
                }

            }
        }

        /// <summary>
        /// Resolves the Aspose cell at this index and then goes through the cell indexer, so a null
        /// cell yields null.
        /// </summary>
        public WrappedCell this[int index]
        {
            get
            {
                var cell = AsposeCells[index];
                return this[cell];
            }
        }

        IWrappedCell IWrappedCells.this[int index]
        {
            get { return this[index]; }
        }

        public WrappedCell this[string cellName]
        {
            get
            {
                var cell = AsposeCells[cellName];
                return this[cell];
            }
        }

        IWrappedCell IWrappedCells.this[string cellName]
        {
            get { return this[cellName]; }
        }

        /// <summary>
        /// Same cache logic as the Aspose-cell indexer, keyed directly by coordinates. It never
        /// reads an Aspose cell and never returns null.
        /// </summary>
        public WrappedCell this[int row, int column]
        {
            get
            {
                WeakWrappedCell WeakCell;
                WrappedCell NewOrReusedCell;
                var keyCell = new Tuple<int, int>(row, column);
                if (CellsUpdatedReferences.TryGetValue(keyCell, out WeakCell) && WeakCell.TryGetCell(out NewOrReusedCell))
                {
                    return NewOrReusedCell;
                }
                else
                {
                    NewOrReusedCell = new WrappedCell(this, row, column);
                    CellsUpdatedReferences[keyCell] = NewOrReusedCell;
                    return NewOrReusedCell;
                }

            }
        }

        IWrappedCell IWrappedCells.this[int row, int column] { get { return this[row, column]; } }

        public int MaxColumn
        {
            get { return AsposeCells.MaxColumn; }
        }

        public int MaxDataColumn
        {
            get { return AsposeCells.MaxDataColumn; }
        }

        public int MaxDataRow
        {
            get { return AsposeCells.MaxDataRow; }
        }

        public WrappedRange MaxDisplayRange
        {
            get
            {
                return new WrappedRange(_WrappedWs, AsposeCells.MaxDisplayRange);
            }
        }

        IWrappedRange IWrappedCells.MaxDisplayRange
        {
            get { return MaxDisplayRange; }
        }

        public int MaxRow
        {
            get { return AsposeCells.MaxRow; }
        }

        public int MinColumn
        {
            get { return AsposeCells.MinColumn; }
        }

        public int MinDataColumn
        {
            get { return AsposeCells.MinDataColumn; }
        }

        public int MinDataRow
        {
            get { return AsposeCells.MinDataRow; }
        }

        public int MinRow
        {
            get { return AsposeCells.MinRow; }
        }

        /// <summary>
        /// Both values come from the constructor and are not re-read from Aspose.
        /// </summary>
        public int MaxFormatRow
        {
            get { return _maxFormatRow; }
        }

        public int MaxFormatColumn
        {
            get { return _maxFormatColumn; }
        }

        /// <summary>
        /// After Aspose moves the cells, every cached wrapper at or right of columnIndex moves one
        /// column right.
        /// </summary>
        public void InsertColumn(int columnIndex)
        {
            AsposeCells.InsertColumn(columnIndex);
            IncCellsColumnReferences(columnIndex, 1, false);
        }

        public void InsertColumn(int columnIndex, bool updateReference)
        {
            AsposeCells.InsertColumn(columnIndex, updateReference);
            IncCellsColumnReferences(columnIndex, 1, false);
        }

        public void InsertColumns(int columnIndex, int totalColumns)
        {
            AsposeCells.InsertColumns(columnIndex, totalColumns);
            IncCellsColumnReferences(columnIndex, totalColumns, false);
        }

        public void InsertColumns(int columnIndex, int totalColumns, bool updateReference)
        {
            AsposeCells.InsertColumns(columnIndex, totalColumns, updateReference);
            IncCellsColumnReferences(columnIndex, totalColumns, false);
        }

        /// <summary>
        /// The shift amount is the area's height for Down and its width for Right. For example, an
        /// area of rows 2 to 4 shifted Down moves wrappers in rows 2 and below by 3, but only
        /// within the area's columns. Only StartRow and EndRow are checked, and other shift types
        /// throw before Aspose is called.
        /// </summary>
        public void InsertRange(Aspose.Cells.CellArea area, Aspose.Cells.ShiftType shiftType)
        {
            if (area.StartRow > area.EndRow)
            {
                throw new System.ArgumentException(nameof(area));
            }

            if (shiftType != Aspose.Cells.ShiftType.Right && shiftType != Aspose.Cells.ShiftType.Down)
            {
                throw new System.ArgumentException(nameof(shiftType));
            }

            AsposeCells.InsertRange(area, shiftType);
            switch (shiftType)
            {
                case ShiftType.Down:
                    IncCellsRowReferences(area.StartRow, area.EndRow - area.StartRow + 1, true, area.StartColumn, area.EndColumn);
                    break;
                case ShiftType.Right:
                    IncCellsColumnReferences(area.StartColumn, area.EndColumn - area.StartColumn + 1, true, area.StartRow, area.EndRow);
                    break;
            }
        }

        /// <summary>
        /// Negative counts throw, and zero returns without calling Aspose. Only Down and Right
        /// reach Aspose. The inner switch then picks whether cached wrappers move by rows or by
        /// columns, by shiftNumber, within the area's band.
        /// </summary>
        public void InsertRange(Aspose.Cells.CellArea area, int shiftNumber, Aspose.Cells.ShiftType shiftType)
        {
            if (shiftNumber < 0)
            {
                throw new System.ArgumentException(nameof(shiftNumber));
            }
            if (shiftNumber == 0)
            {
                return;
            }

            switch (shiftType)
            {
                case Aspose.Cells.ShiftType.Down:
                case Aspose.Cells.ShiftType.Right:
                    AsposeCells.InsertRange(area, shiftNumber, shiftType);
                    switch (shiftType)
                    {
                        case ShiftType.Down:
                            IncCellsRowReferences(area.StartRow, shiftNumber, true, area.StartColumn, area.EndColumn);
                            break;
                        case ShiftType.Right:
                            IncCellsColumnReferences(area.StartColumn, shiftNumber, true, area.StartRow, area.EndRow);
                            break;
                    }
                    break;
                default:
                    throw new System.ArgumentException(nameof(shiftType));
            }
        }

        /// <summary>
        /// Same checks and cache update as the overload without updateReference, which is only
        /// passed on to Aspose.
        /// </summary>
        public void InsertRange(Aspose.Cells.CellArea area, int shiftNumber, Aspose.Cells.ShiftType shiftType, bool updateReference)
        {
            if (shiftNumber < 0)
            {
                throw new System.ArgumentException(nameof(shiftNumber));
            }
            if (shiftNumber == 0)
            {
                return;
            }

            switch (shiftType)
            {
                case Aspose.Cells.ShiftType.Down:
                case Aspose.Cells.ShiftType.Right:
                    AsposeCells.InsertRange(area, shiftNumber, shiftType, updateReference);
                    switch (shiftType)
                    {
                        case ShiftType.Down:
                            IncCellsRowReferences(area.StartRow, shiftNumber, true, area.StartColumn, area.EndColumn);
                            break;
                        case ShiftType.Right:
                            IncCellsColumnReferences(area.StartColumn, shiftNumber, true, area.StartRow, area.EndRow);
                            break;
                    }
                    break;
                default:
                    throw new System.ArgumentException(nameof(shiftType));
            }
        }

        public void InsertRow(int rowIndex)
        {
            AsposeCells.InsertRow(rowIndex);
            IncCellsRowReferences(rowIndex, 1, false);
        }

        /// <summary>
        /// Negative counts throw, and zero returns before anything changes. Otherwise UnlinkCells
        /// purges collected entries and refreshes live wrappers before the insert and the rekey.
        /// </summary>
        public void InsertRows(int rowIndex, int totalRows)
        {
            if (totalRows < 0)
            {
                throw new System.ArgumentException(nameof(totalRows));
            }
            if (totalRows == 0)
            {
                return;
            }

            UnlinkCells();
            AsposeCells.InsertRows(rowIndex, totalRows);
            IncCellsRowReferences(rowIndex, totalRows, false);
        }

        public void InsertRows(int rowIndex, int totalRows, bool updateReference)
        {
            if (totalRows < 0)
            {
                throw new System.ArgumentException(nameof(totalRows));
            }
            if (totalRows == 0)
            {
                return;
            }

            UnlinkCells();
            AsposeCells.InsertRows(rowIndex, totalRows, updateReference);
            IncCellsRowReferences(rowIndex, totalRows, false);
        }

        /// <summary>
        /// Moves cached wrappers at or below row index down by rowCount, limited to columns
        /// startColumn through endColumn when isRange is set. Each snapshot entry's old key is
        /// removed and its live wrapper refreshed at the new row, so key (5, 2) with rowCount 3
        /// becomes (8, 2). Entries are re-added only after all removals, under the row and column
        /// read back from the wrapper. With rowCount 1, the wrapper moved from (5, 2) to (6, 2)
        /// would otherwise be deleted when the old (6, 2) key is removed. Collected wrappers and
        /// ones now beyond MaxFormatRow are not re-added.
        /// </summary>
        private void IncCellsRowReferences(int index, int rowCount, bool isRange, int startColumn = 0, int endColumn = 0)
        {
            //set of updating cell pairs to prevent dictionary modification while enumerating
            var cellPairs = (!isRange 
                    ? CellsUpdatedReferences.Where(x => x.Key.Item1 >= index) 
                    : CellsUpdatedReferences.Where(x =>
                        x.Key.Item1 >= index &&
                        x.Key.Item2 >= startColumn &&
                        x.Key.Item2 <= endColumn))
                .Select(pair => new { Key = pair.Key, Cell = pair.Value.Cell }).ToArray();

            var unhandledAfterMaxDisplay = new System.Collections.Generic.List<WrappedCell>();

            foreach (var pair in cellPairs)
            {
                //remove old reference
                CellsUpdatedReferences.Remove(pair.Key);

                //check if cell alive
                if (pair.Cell != null)
                {                   
                    //trigger updating of data
                    pair.Cell.RefreshCell(pair.Key.Item1 + rowCount, pair.Key.Item2);

                    if (pair.Cell.Row > MaxFormatRow)
                    {
                        unhandledAfterMaxDisplay.Add(pair.Cell);
                    }
                }
            }

            //adding new reference
            foreach (var item in cellPairs.Select(pair => pair.Cell).Except(unhandledAfterMaxDisplay).Where(cell => cell != null))
            {
                CellsUpdatedReferences[new Tuple<int, int>(item.Row, item.Column)] = item;
            }

            // When whole rows are inserted, the row collection's own references must shift by the
            // same amount as the cells.
            if (!isRange) Rows.IncRowReferences(index, rowCount);
        }

        /// <summary>
        /// Column counterpart of IncCellsRowReferences. Wrappers at or right of column index move
        /// right by ColumnCount, limited to rows startRow through endRow when isRange is set. It
        /// uses the same remove-all-then-re-add order and the MaxFormatColumn cut-off, and it does
        /// not touch the row collection.
        /// </summary>
        private void IncCellsColumnReferences(int index, int ColumnCount, bool isRange, int startRow = 0, int endRow = 0)
        {
            //set of updating cell pairs to prevent dictionary modification while enumerating
            var cellPairs = (!isRange 
                    ? CellsUpdatedReferences.Where(x => x.Key.Item2 >= index) 
                    : CellsUpdatedReferences.Where(x => 
                        x.Key.Item2 >= index && 
                        x.Key.Item1 >= startRow && 
                        x.Key.Item1 <= endRow))
                .Select(pair => new { Key = pair.Key, Cell = pair.Value.Cell }).ToArray();

            var unhandledAfterMaxDisplay = new System.Collections.Generic.List<WrappedCell>();

            foreach (var pair in cellPairs)
            {
                //remove old reference
                CellsUpdatedReferences.Remove(pair.Key);

                //check if cell alive
                if (pair.Cell != null)
                {                   
                     //trigger updating of data
                    pair.Cell.RefreshCell(pair.Key.Item1, pair.Key.Item2 + ColumnCount);

                    if (pair.Cell.Column > MaxFormatColumn)
                    {
                        unhandledAfterMaxDisplay.Add(pair.Cell);
                    }
                }
            }

            //adding new reference
            foreach (var item in cellPairs.Select(pair => pair.Cell).Except(unhandledAfterMaxDisplay).Where(cell => cell != null))
            {
                CellsUpdatedReferences[new Tuple<int, int>(item.Row, item.Column)] = item;
            }
        }

        /// <summary>
        /// Cached wrappers in the deleted column are dropped, and those to its right move one
        /// column left.
        /// </summary>
        public void DeleteColumn(int columnIndex)
        {
            AsposeCells.DeleteColumn(columnIndex);
            DecCellsColumnReferences(columnIndex, 1, false);
        }

        public void DeleteColumn(int columnIndex, bool updateReference)
        {
            AsposeCells.DeleteColumn(columnIndex, updateReference);
            DecCellsColumnReferences(columnIndex, 1, false);
        }

        public void DeleteColumns(int columnIndex, int totalColumns, bool updateReference)
        {
            AsposeCells.DeleteColumns(columnIndex, totalColumns, updateReference);
            DecCellsColumnReferences(columnIndex, totalColumns, false);
        }

        /// <summary>
        /// Up moves row keys and Left moves column keys, both within the deleted area's band and by
        /// its height or width. For any other shift type the cache is left unchanged.
        /// </summary>
        public void DeleteRange(int startRow, int startColumn, int endRow, int endColumn, Aspose.Cells.ShiftType shiftType)
        {
            AsposeCells.DeleteRange(startRow, startColumn, endRow, endColumn, shiftType);
            switch (shiftType)
            {
                case ShiftType.Up:
                    DecCellsRowReferences(startRow, endRow - startRow + 1, true, startColumn, endColumn);
                    break;
                case ShiftType.Left:
                    DecCellsColumnReferences(startColumn, endColumn - startColumn + 1, true, startRow, endRow);
                    break;
            }
        }

        public void DeleteRow(int rowIndex)
        {
            AsposeCells.DeleteRow(rowIndex);
            DecCellsRowReferences(rowIndex, 1, false);
        }

        /// <summary>
        /// The cache is rekeyed only when Aspose reports that the rows were deleted. On false it
        /// stays as it was.
        /// </summary>
        public bool DeleteRows(int rowIndex, int totalRows)
        {
            var result = AsposeCells.DeleteRows(rowIndex, totalRows);
            if (result)
            {
                DecCellsRowReferences(rowIndex, totalRows, false);
            }

            return result;
        }

        public bool DeleteRows(int rowIndex, int totalRows, bool updateReference)
        {
            var result = AsposeCells.DeleteRows(rowIndex, totalRows, updateReference);
            if (result)
            {
                DecCellsRowReferences(rowIndex, totalRows, false);
            }

            return result;
        }

        /// <summary>
        /// Drops cache entries in rows index through index + RowCount - 1, then moves later entries
        /// up by RowCount. For example, with index 4 and RowCount 2, rows 4 and 5 are dropped and a
        /// wrapper keyed (7, 1) is refreshed as (5, 1). Dropped wrappers are not refreshed, so
        /// callers still holding them keep their old position. With isRange the work is limited to
        /// columns startColumn through endColumn. Moving up cannot pass the last row, so there is
        /// no MaxFormatRow check.
        /// </summary>
        private void DecCellsRowReferences(int index, int RowCount, bool isRange, int startColumn = 0, int endColumn = 0)
        {
            //deleting references on deleted range
            var deletedReferences = (!isRange 
                    ? CellsUpdatedReferences.Keys.Where(x => x.Item1 >= index && x.Item1 < index + RowCount) 
                    : CellsUpdatedReferences.Keys.Where(x => 
                        x.Item1 >= index && 
                        x.Item1 < index + RowCount && 
                        x.Item2 >= startColumn && 
                        x.Item2 <= endColumn))
                    .ToArray();

            foreach (var key in deletedReferences)
            {
                //remove old reference
                CellsUpdatedReferences.Remove(key);
            }

            //set of updating cell pairs to prevent dictionary modification while enumerating
            var cellPairs = (!isRange 
                    ? CellsUpdatedReferences.Where(x => x.Key.Item1 >= index + RowCount) 
                    : CellsUpdatedReferences.Where(x => 
                        x.Key.Item1 >= index + RowCount && 
                        x.Key.Item2 >= startColumn && 
                        x.Key.Item2 <= endColumn))
                .Select(pair => new { Key = pair.Key, Cell = pair.Value.Cell }).ToArray();

            foreach (var pair in cellPairs)
            {
                //remove old reference
                CellsUpdatedReferences.Remove(pair.Key);

                //check if cell alive
                if (pair.Cell != null)
                {
                    //trigger updating of data
                    pair.Cell.RefreshCell(pair.Key.Item1 - RowCount, pair.Key.Item2);
                }
            }

            //adding new reference
            foreach (var item in cellPairs.Where(pair => pair.Cell != null))
            {
                CellsUpdatedReferences[new Tuple<int, int>(item.Cell.Row, item.Cell.Column)] = item.Cell;
            }

            // When whole rows are deleted, row references held by the row collection move up by
            // the same count.
            if (!isRange) Rows.DecRowReferences(index, RowCount);
        }

        /// <summary>
        /// Column counterpart of DecCellsRowReferences, limited to rows startRow through endRow
        /// when isRange is set. It does not touch the row collection.
        /// </summary>
        private void DecCellsColumnReferences(int index, int ColumnCount, bool isRange, int startRow = 0, int endRow = 0)
        {
            //deleting references on deleted range
            var deletedReferences = (!isRange 
                    ? CellsUpdatedReferences.Keys.Where(x => x.Item2 >= index && x.Item2 < index + ColumnCount) 
                    : CellsUpdatedReferences.Keys.Where(x => 
                        x.Item2 >= index && 
                        x.Item2 < index + ColumnCount && 
                        x.Item1 >= startRow && 
                        x.Item1 <= endRow))
                    .ToArray();

            foreach (var key in deletedReferences)
            {
                //remove old reference
                CellsUpdatedReferences.Remove(key);
            }

            //set of updating cell pairs to prevent dictionary modification while enumerating
            var cellPairs = (!isRange 
                    ? CellsUpdatedReferences.Where(x => x.Key.Item2 >= index + ColumnCount) 
                    : CellsUpdatedReferences.Where(x => 
                        x.Key.Item2 >= index + ColumnCount && 
                        x.Key.Item1 >= startRow && 
                        x.Key.Item1 <= endRow))
                .Select(pair => new { Key = pair.Key, Cell = pair.Value.Cell }).ToArray();

            foreach (var pair in cellPairs)
            {
                //remove old reference
                CellsUpdatedReferences.Remove(pair.Key);

                //check if cell alive
                if (pair.Cell != null)
                {
                    //trigger updating of data
                    pair.Cell.RefreshCell(pair.Key.Item1, pair.Key.Item2 - ColumnCount);
                }
            }

            //adding new reference
            foreach (var item in cellPairs.Where(pair => pair.Cell != null))
            {
                CellsUpdatedReferences[new Tuple<int, int>(item.Cell.Row, item.Cell.Column)] = item.Cell;
            }
        }

        /// <summary>
        /// Imported text can land on any cell, so every live wrapper is refreshed after Aspose has
        /// written it.
        /// </summary>
        public void ImportCSV(Stream stream, TxtLoadOptions options, int firstRow, int firstColumn)
        {
            AsposeCells.ImportCSV(stream, options, firstRow, firstColumn);
            UnlinkCells();
        }

        public void ImportCSV(string fileName, TxtLoadOptions options, int firstRow, int firstColumn)
        {
            AsposeCells.ImportCSV(fileName, options, firstRow, firstColumn);
            UnlinkCells();
        }

        public void ImportCSV(Stream stream, string spliter, bool convertNumericData, int firstRow, int firstColumn)
        {
            AsposeCells.ImportCSV(stream, spliter, convertNumericData, firstRow, firstColumn);
            UnlinkCells();
        }

        public void ImportCSV(string fileName, string spliter, bool convertNumericData, int firstRow, int firstColumn)
        {
            AsposeCells.ImportCSV(fileName, spliter, convertNumericData, firstRow, firstColumn);
            UnlinkCells();
        }

        /// <summary>
        /// A new ColumnCollection is built on each read, unlike Rows.
        /// </summary>
        public IColumnCollection Columns
        {
            get
            {
                return new ColumnCollection(AsposeCells.Columns);
            }
        }

        public WrappedRowCollection Rows
        {
            get
            {
                if (InternalRows == null) InternalRows = new WrappedRowCollection(this, AsposeCells.Rows);
                return InternalRows;
            }
        }

        IWrappedRowCollection IWrappedCells.Rows
        {
            get { return Rows; }
        }

        /// <summary>
        /// Style changes refresh all live wrappers afterwards, as row styles, column styles and
        /// column widths also do.
        /// </summary>
        public void ApplyStyle(Style style, StyleFlag flag)
        {
            AsposeCells.ApplyStyle(style, (Aspose.Cells.StyleFlag)flag);
            UnlinkCells();
        }

        public void ApplyColumnStyle(int column, Style style, StyleFlag flag)
        {
            AsposeCells.ApplyColumnStyle(column, style, (Aspose.Cells.StyleFlag)flag);
            UnlinkCells();
        }

        public Aspose.Cells.Cells GetAsposeCells()
        {
            return AsposeCells;
        }

        public double GetColumnWidth(int column)
        {
            return AsposeCells.GetColumnWidth(column);
        }


        public void SetColumnWidth(int column, double width)
        {
            AsposeCells.SetColumnWidth(column, width);
            UnlinkCells();
        }

        /// <summary>
        /// sourceCells must be a WrappedCells, here and in CopyRows. Any other implementation makes
        /// the as cast give null, and reading its AsposeCells then throws NullReferenceException.
        /// Only this sheet's wrappers are refreshed afterwards.
        /// </summary>
        public void CopyColumns(IWrappedCells sourceCells, int sourceColumnIndex, int destinationColumnIndex, int columnNumber)
        {
            AsposeCells.CopyColumns((sourceCells as WrappedCells).AsposeCells, sourceColumnIndex, destinationColumnIndex, columnNumber);
            UnlinkCells();
        }

        public void CopyRows(IWrappedCells sourceCells, int sourceRowIndex, int destinationRowIndex, int rowNumber)
        {
            AsposeCells.CopyRows((sourceCells as WrappedCells).AsposeCells, sourceRowIndex, destinationRowIndex, rowNumber);
            UnlinkCells();
        }

        /// <summary>
        /// A null previousCell starts the search from the beginning. The Aspose result is mapped
        /// through the cache, so a found cell comes back as the same wrapper other lookups return,
        /// and no match gives null.
        /// </summary>
        public WrappedCell Find(object what, WrappedCell previousCell, FindOptions findOptions)
        {
            var c = AsposeCells.Find(what, previousCell?.AsposeCell, findOptions);
            return this[c];
        }

        /// <summary>
        /// A previousCell that is not a WrappedCell becomes null, which restarts the search.
        /// </summary>
        IWrappedCell IWrappedCells.Find(object what, IWrappedCell previousCell, Aspose.Cells.FindOptions findOptions)
        {
            return Find(what, previousCell as WrappedCell, findOptions);
        }

        public void ClearRange(CellArea range)
        {
            AsposeCells.ClearRange(range);
            // Clearing changes cells that may already be wrapped. RefreshCellArea handles this by
            // refreshing every live wrapper through UnlinkCells.
            RefreshCellArea(range);

        }

        public void ClearContents(CellArea range)
        {
            AsposeCells.ClearContents(range);
            RefreshCellArea(range);
        }

        public bool IsColumnHidden(int columnIndex)
        {
            return AsposeCells.IsColumnHidden(columnIndex);
        }

        /// <summary>
        /// Served from the lazily built Rows collection.
        /// </summary>
        public WrappedRow GetRow(int row)
        {
            return Rows[row];
        }

        IWrappedRow IWrappedCells.GetRow(int row)
        {
            return (IWrappedRow)GetRow(row);
        }

        public WrappedCell GetCell(int row, int column)
        {
            return this[row, column];
        }

        IWrappedCell IWrappedCells.GetCell(int row, int column)
        {
            return (IWrappedCell)GetCell(row, column);
        }

        /// <summary>
        /// Each CreateRange overload wraps a fresh Aspose range in a new WrappedRange on this
        /// sheet, and nothing is cached.
        /// </summary>
        public WrappedRange CreateRange(string address)
        {
            return new WrappedRange(_WrappedWs, AsposeCells.CreateRange(address));
        }

        IWrappedRange IWrappedCells.CreateRange(string address)
        {
            return CreateRange(address);
        }

        public WrappedRange CreateRange(string upperLeftCell, string lowerRightCell)
        {
            return new WrappedRange(_WrappedWs, AsposeCells.CreateRange(upperLeftCell, lowerRightCell));
        }

        IWrappedRange IWrappedCells.CreateRange(string upperLeftCell, string lowerRightCell)
        {
            return CreateRange(upperLeftCell, lowerRightCell);
        }

        public WrappedRange CreateRange(int firstIndex, int number, bool isVertical)
        {
            return new WrappedRange(_WrappedWs, AsposeCells.CreateRange(firstIndex, number, isVertical));
        }

        IWrappedRange IWrappedCells.CreateRange(int firstIndex, int number, bool isVertical)
        {
            return CreateRange(firstIndex, number, isVertical);
        }

        public WrappedRange CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            return new WrappedRange(_WrappedWs, AsposeCells.CreateRange(firstRow, firstColumn, totalRows, totalColumns));
        }

        IWrappedRange IWrappedCells.CreateRange(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            return CreateRange(firstRow, firstColumn, totalRows, totalColumns);
        }

        public void ApplyRowStyle(int row, Style style, StyleFlag flag)
        {
            AsposeCells.ApplyRowStyle(row, style, (Aspose.Cells.StyleFlag)flag);
            UnlinkCells();
        }

        public int GetColumnWidthPixel(int column)
        {
            return AsposeCells.GetColumnWidthPixel(column);
        }

        public int GetRowHeightPixel(int row)
        {
            return AsposeCells.GetRowHeightPixel(row);
        }

        #endregion

        #region WeakWrappedCell Class
        /// <summary>
        /// Weak holder for a cached WrappedCell, so the cache does not keep wrappers alive on its
        /// own.
        /// </summary>
        private class WeakWrappedCell
        {
            WeakReference wr;

            private WeakWrappedCell(WrappedCell cell)
            {
                wr = new WeakReference(cell);
            }

            public WeakWrappedCell(WrappedCells cells, int row, int column)
                : this(new WrappedCell(cells, row, column))
            { }

            public WeakWrappedCell(WrappedCells cells, Aspose.Cells.Cell cell)
                : this(new WrappedCell(cells, cell))
            { }

            /// <summary>
            /// Lets the indexers and rekey methods store a WrappedCell directly into the
            /// dictionary.
            /// </summary>
            public static implicit operator WeakWrappedCell(WrappedCell cell)
            {
                return new WeakWrappedCell(cell);
            }

            public bool IsAlive { get { return wr.IsAlive; } }

            /// <summary>
            /// Null once the wrapper has been collected. The rekey methods read this once per entry
            /// and keep the result.
            /// </summary>
            public WrappedCell Cell { get { return (WrappedCell)wr.Target; } }

            /// <summary>
            /// Reads Target after IsAlive and also checks it for null, since the wrapper can be
            /// collected between the two reads. cell is null whenever false is returned.
            /// </summary>
            public bool TryGetCell(out WrappedCell cell)
            {
                cell = null;
                return wr.IsAlive && (cell = (WrappedCell)wr.Target) != null;
            }
        }
        #endregion
    }
}
