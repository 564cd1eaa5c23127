/*
 * Wraps library rows and cells so callers can keep wrapper objects while the library objects they
 * point to are dropped and fetched again. A WrappedRow keeps its row Index and, after UnlinkRow,
 * reads the library row again through the sheet's cell collection; its owning WrappedRowCollection
 * calls UnlinkRow(int) to move it when rows are inserted or deleted. A WrappedCell keeps its Row
 * and Column, checks them against the sheet's highest formatted row and column on every access to
 * the library cell, and looks the cell up again after RefreshCell.
 */
using System;
using Aspose.Cells;
using Garvovex.Utilities;

namespace Garvovex.Cells.Wrapper
{
    public class WrappedRow : IWrappedRow
    {
        public Aspose.Cells.Row _asposeRow; /* Row can be GCed, then row should be created using method. */
        /* Rows can be created by RowCollection. The RowCollection is an iterator on the cells,
         * each time the same row must return the same instance of WrappedRow */
        public WrappedRowCollection _WrappedRows;

        public WrappedRow(WrappedRowCollection WrappedRows, Aspose.Cells.Row rw)
        {
            this._asposeRow = rw;
            this.Index = AsposeRow.Index;
            this._WrappedRows = WrappedRows;
        }

        private Aspose.Cells.Row AsposeRow
        {
            get
            {
                // After an unlink the row is looked up again by Index, so the wrapper follows
                // whatever library row now sits at that position.
                if (_asposeRow == null)
                    _asposeRow = _WrappedRows._wrappedcells.GetRow(Index).AsposeRow;
                return _asposeRow;
            }
        }

        public int Index { get; private set; }

        public void UnlinkRow()
        {
            _asposeRow = null;
        }

        public void UnlinkRow(int NewIndex)
        {
            UnlinkRow();
            // The library row at the new index is read before Index changes, so if that read
            // throws, the wrapper keeps its old Index with its row reference cleared;
            // IncRowReferences catches this and drops the row from its map.
            Aspose.Cells.Row Test = _WrappedRows.AsposeRowCollection[NewIndex];
            Index = NewIndex;
        }

        public WrappedCell this[int column]
        {
            get
            {
                // The library row gives the cell at this column, and the sheet's cell collection
                // maps that cell to its wrapper.
                return _WrappedRows._wrappedcells[AsposeRow[column]];
            }
        }

        IWrappedCell IWrappedRow.this[int column] => this[column];

        public void ApplyStyle(Style style, StyleFlag flag)
        {
            // The wrapper's StyleFlag is cast to the library's type before the call.
            AsposeRow.ApplyStyle(style, (Aspose.Cells.StyleFlag)flag);

            // Unlink everything, cached cells will be recreated
            _WrappedRows._wrappedcells.UnlinkCells();
        }

        public double Height { get => AsposeRow.Height; set => AsposeRow.Height = value; }
    }

    public class WrappedCell : IWrappedCell
    {
        public WrappedCells _cells;

        #region Wrapped Cell
        public WrappedCell(WrappedCells cells, int row, int column)
        {
            this._cells = cells;
            Row = row;
            Column = column;
        }
        #endregion

        #region Aspose Cell
        /* Must be Synchronized with Row and Column */
        private Aspose.Cells.Cell ___asposeCell;

        /// <summary>
        /// Takes the position from the library cell and caches the cell itself, so the first access
        /// needs no lookup.
        /// </summary>
        public WrappedCell(WrappedCells cells, Aspose.Cells.Cell cell) : this(cells, cell.Row, cell.Column)
        {
            this.___asposeCell = cell;
        }

        private void CheckValid()
        {
            // Rejects positions past the sheet's maximum formatted row or column: with
            // MaxFormatRow 9, a cell on row 10 throws IndexOutOfRangeException.
            if (Row > _cells.MaxFormatRow || Column > _cells.MaxFormatColumn)
                throw new IndexOutOfRangeException();
        }

        public Aspose.Cells.Cell AsposeCell
        {
            get
            {
                CheckValid();
                // The library cell is fetched by Row and Column only when nothing is cached, for
                // example after RefreshCell.
                if (___asposeCell == null)
                    ___asposeCell = _cells.GetAsposeCells()[Row, Column];
                return ___asposeCell;
            }
        }
        #endregion

        public void RefreshCell()
        {
            CheckValid();
            ___asposeCell = null;
        }

        public void RefreshCell(int row, int column)
        {
            // The old position is checked before the move but the new one is not; the new position
            // is first checked on the next access to AsposeCell.
            CheckValid();
            RefreshCell();
            Row = row;
            Column = column;
        }

        public WrappedWorksheet Worksheet => _cells._WrappedWs;

        IWrappedWorksheet IWrappedCell.Worksheet => Worksheet;

        public int Column { get; private set; }
        public int Row { get; private set; }

        /// <summary>
        /// This method and the value, formula and style members below all go through AsposeCell, so
        /// each call can throw when the position is out of range.
        /// </summary>
        public Style GetStyle()
        {
            return AsposeCell.GetStyle();
        }

        public Style GetStyle(bool checkBorders)
        {
            return AsposeCell.GetStyle(checkBorders);
        }

        public void SetStyle(Style style)
        {
            AsposeCell.SetStyle(style);
        }

        public void SetStyle(Style style, bool explicitFlag)
        {
            AsposeCell.SetStyle(style, explicitFlag);
        }

        public void SetStyle(Style style, StyleFlag flag)
        {
            AsposeCell.SetStyle(style, (Aspose.Cells.StyleFlag)flag);
        }

        public Style GetDisplayStyle()
        {
            return AsposeCell.GetDisplayStyle();
        }

        public DateTime DateTimeValue => AsposeCell.DateTimeValue;

        public string DisplayStringValue => AsposeCell.DisplayStringValue;

        public double DoubleValue => AsposeCell.DoubleValue;

        public float FloatValue => AsposeCell.FloatValue;

        public string Formula { get => AsposeCell.Formula; set => AsposeCell.Formula = value; }

        public string HtmlString { get => AsposeCell.HtmlString; set => AsposeCell.HtmlString = value; }

        public bool BoolValue => AsposeCell.BoolValue;

        public string StringValue => AsposeCell.StringValue;

        public CellValueType Type_ => AsposeCell.Type;

        public object Value { get => AsposeCell.Value; set => AsposeCell.Value = value; }

        public bool IsFormula => AsposeCell.IsFormula;

        public string Name => AsposeCell.Name;

        public void PutValue(bool boolValue)
        {
            AsposeCell.PutValue(boolValue);
        }

        public void PutValue(DateTime dateTime)
        {
            AsposeCell.PutValue(dateTime);
        }

        public void PutValue(double doubleValue)
        {
            AsposeCell.PutValue(doubleValue);
        }

        public void PutValue(int intValue)
        {
            AsposeCell.PutValue(intValue);
        }

        public void PutValue(object objectValue)
        {
            AsposeCell.PutValue(objectValue);
        }

        public void PutValue(string stringValue)
        {
            AsposeCell.PutValue(stringValue);
        }

        public void PutValue(string stringValue, bool isConverted)
        {
            AsposeCell.PutValue(stringValue, isConverted);
        }

        public void PutValue(string stringValue, bool isConverted, bool setStyle)
        {
            AsposeCell.PutValue(stringValue, isConverted, setStyle);
        }

        public FormatConditionCollection[] GetFormatConditions()
        {
            return AsposeCell.GetFormatConditions();
        }
    }
}
