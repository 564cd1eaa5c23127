/*
 * Represents a rectangular block of worksheet cells by holding three cell objects: the top-left
 * cell, the cell just below the last row in the first column, and the cell just right of the last
 * column in the first row. Every position, count and end index is derived on demand from those
 * three cells, and nothing else is stored. Conversions to and from CellRect and wrapped ranges,
 * the relative indexers for cells, rows and columns, and the copy and insertion helpers all build
 * on these derived values. Refresh re-reads the three cells from the sheet, and Copy calls it
 * after every paste.
 */
using System;
using Aspose.Cells;
using Aspose.Cells.Drawing;

namespace Garvovex.Cells.Wrapper
{
    public struct AsposeRange
    {
        private IWrappedCell TopLeftCell;
        /// <summary>
        /// BottomCell sits one row past the last row and RightCell one column past the last column.
        /// For Row 2, Column 3, RowCount 4 and ColumnCount 5 the three cells are (2,3), (6,3) and
        /// (2,8), so EndRow is 5 and EndColumn is 7.
        /// </summary>
        private IWrappedCell BottomCell;
        private IWrappedCell RightCell;
        /// <summary>
        /// Copies the current bounds into a separate CellRect through its conversion to CellArea.
        /// An unassigned range gives the empty area from GetCellArea.
        /// </summary>
        public static implicit operator CellRect(AsposeRange R)
        {
            return new CellRect(R.CellArea);
        }

        public static implicit operator AsposeRange(WrappedRange R)
        {
            return new AsposeRange(R);
        }
        private bool GetAssigned()
        {
            return TopLeftCell != null && BottomCell != null && RightCell != null;
        }
        /// <summary>
        /// Unlike the stored sentinel cells, this is the last cell inside the range, at (EndRow,
        /// EndColumn).
        /// </summary>
        private IWrappedCell GetBottomRight()
        {
            return Worksheet.Cells[EndRow, EndColumn];
        }
        /// <summary>
        /// Turns the exclusive sentinel positions into inclusive ends. When any cell is missing it
        /// returns start (0,0) and end (-1,-1), whose row and column counts are both zero.
        /// </summary>
        private CellRect GetCellArea()
        {
            if (Assigned)
                return new CellRect(true, TopLeftCell.Row, TopLeftCell.Column, BottomCell.Row - 1, RightCell.Column - 1);
            return new CellRect(true, 0, 0, -1, -1);
        }
        private int GetColumn()
        {
            return TopLeftCell.Column;
        }
        private int GetColumnCount()
        {
            return (RightCell.Column - Column);
        }
        private int GetEndColumn()
        {
            return RightCell.Column - 1;
        }
        private int GetEndRow()
        {
            return BottomCell.Row - 1;
        }
        /// <summary>
        /// Builds a new wrapped range from the derived bounds on each call, so it matches the
        /// sentinel cells as they stand at that moment.
        /// </summary>
        private IWrappedRange GetRange()
        {
            return TopLeftCell.Worksheet.Cells.CreateRange(Row, Column, RowCount, ColumnCount);
        }
        private int GetRow()
        {
            return TopLeftCell.Row;
        }
        private int GetRowCount()
        {
            return BottomCell.Row - Row;
        }
        private IWrappedWorksheet GetWorksheet()
        {
            return TopLeftCell.Worksheet;
        }
        /// <summary>
        /// Row and Column are offsets from the top-left corner, so (0,0) is the top-left cell. The
        /// offsets are not limited to the range's size.
        /// </summary>
        private IWrappedCell GetCell(int Row, int Column)
        {
            return Worksheet.Cells[this.Row + Row, this.Column + Column];
        }
        /// <summary>
        /// Column is an offset. The result is one column wide and spans Row through EndRow, so
        /// offset 1 on a range starting at column 3 covers column 4.
        /// </summary>
        private AsposeRange GetColumn(int Column)
        {
            Column = this.Column + Column;
            return new AsposeRange(Worksheet, true, Row, Column, EndRow, Column);
        }
        private AsposeRange GetRow(int Row)
        {
            Row = this.Row + Row;
            return new AsposeRange(Worksheet, true, Row, Column, Row, EndColumn);
        }
        /// <summary>
        /// Stores the top-left cell plus the sentinel cells one count past each end. With RowCount
        /// 0, BottomCell lands on the top-left row and the range has no rows.
        /// </summary>
        private void internalCreate(IWrappedWorksheet Sheet, int Row, int Column, int RowCount, int ColumnCount)
        {
            TopLeftCell = Sheet.Cells[Row, Column];
            RightCell = Sheet.Cells[Row, Column + ColumnCount];
            BottomCell = Sheet.Cells[Row + RowCount, Column];
        }
        /// <summary>
        /// With absolute values, the last two arguments are inclusive end positions and are turned
        /// into counts: rows 2..5 and columns 3..7 give counts 4 and 5. Otherwise they are already
        /// counts.
        /// </summary>
        private void internalCreate(IWrappedWorksheet Sheet, bool AbsoluteValues, int Row, int Column, int RowIndex, int ColumnIndex)
        {
            if (AbsoluteValues)
            {
                internalCreate(Sheet, Row, Column, RowIndex - Row + 1, ColumnIndex - Column + 1);
            }
            else
            {
                internalCreate(Sheet, Row, Column, RowIndex, ColumnIndex);
            }
        }
        public AsposeRange(IWrappedWorksheet Sheet, int Row, int Column, int RowCount, int ColumnCount)
        {
            TopLeftCell = Sheet.Cells[Row, Column];
            RightCell = Sheet.Cells[Row, Column + ColumnCount];
            BottomCell = Sheet.Cells[Row + RowCount, Column];
        }
        public AsposeRange(IWrappedWorksheet Sheet, bool AbsoluteValues, int Row, int Column, int RowIndex, int ColumnIndex)
        {
            // A struct constructor must assign every field before it may call an instance method,
            // so each constructor that uses internalCreate first sets all three cells to null.
            TopLeftCell = null;
            BottomCell = null;
            RightCell = null;
            internalCreate(Sheet, AbsoluteValues, Row, Column, RowIndex, ColumnIndex);
        }
        public AsposeRange(IWrappedWorksheet Sheet, CellRect cellArea)
        {
            TopLeftCell = null;
            BottomCell = null;
            RightCell = null;
            // CellRect ends are inclusive, so they go through the absolute path.
            internalCreate(Sheet, true, cellArea.StartRow, cellArea.StartColumn, cellArea.EndRow, cellArea.EndColumn);
        }
        public AsposeRange(IWrappedRange range)
        {
            TopLeftCell = null;
            BottomCell = null;
            RightCell = null;
            internalCreate(range.Worksheet, range.FirstRow, range.FirstColumn, range.RowCount, range.ColumnCount);
        }
        public AsposeRange(IWrappedWorksheet Sheet, Shape shape)
        {
            TopLeftCell = null;
            BottomCell = null;
            RightCell = null;
            internalCreate(Sheet, true, shape.UpperLeftRow, shape.UpperLeftColumn, shape.LowerRightRow, shape.LowerRightColumn);
        }
        public AsposeRange(IWrappedListObject listObject)
        {
            TopLeftCell = null;
            BottomCell = null;
            RightCell = null;
            // The sheet comes from the list object's data range, while the bounds come from the
            // list object itself.
            internalCreate(listObject.DataRange.Worksheet, true, listObject.StartRow, listObject.StartColumn, listObject.EndRow, listObject.EndColumn);
        }
        /// <summary>
        /// Clears all three cells, so Assigned becomes false and CellArea reports the empty area.
        /// Row, Worksheet, TopLeft and the other derived members read the cleared fields and cannot
        /// be used afterwards.
        /// </summary>
        public void Free()
        {
            TopLeftCell = null;
            BottomCell = null;
            RightCell = null;
        }
        /// <summary>
        /// Re-fetches the three cells from the sheet at their current coordinates. The bottom
        /// sentinel is re-aligned to the top-left column and the right sentinel to the top-left
        /// row, which is the layout the derived properties rely on.
        /// </summary>
        public void Refresh()
        {
            TopLeftCell = Worksheet.Cells[Row, Column];
            BottomCell = Worksheet.Cells[BottomCell.Row, Column];
            RightCell = Worksheet.Cells[Row, RightCell.Column];
        }
        /// <summary>
        /// Works on a CellRect snapshot of the bounds, inserting rows or shifting cells down at the
        /// range's first row and moving shapes as CellRect.PushDownBy does. The three cells held
        /// here are not re-fetched by this call.
        /// </summary>
        public void PushDownBy(int RowCount, bool UseRowInsertion)
        {
            CellArea.PushDownBy(Worksheet, RowCount, UseRowInsertion);
        }
        public void PushRightBy(int ColCount, bool UseColumnInsertion)
        {
            CellArea.PushRightBy(Worksheet, ColCount, UseColumnInsertion);
        }
        /// <summary>
        /// RelRow and RelCol offset the new top-left from this one, and the counts give the new
        /// size. (1,1,2,2) on a range at (2,3) covers rows 3-4 and columns 4-5.
        /// </summary>
        public AsposeRange GetRelativeRange(int RelRow, int RelCol, int RowCount, int ColumnCount)
        {
            return new AsposeRange(Worksheet, Row + RelRow, Column + RelCol, RowCount, ColumnCount);
        }
        /// <summary>
        /// Both sides are built as new wrapped ranges, and a null from Intersect is taken as no
        /// overlap.
        /// </summary>
        public bool IsIntersecting(AsposeRange Range)
        {
            return this.Range.Intersect(Range.Range) != null;
        }
        /// <summary>
        /// A negative argument keeps the current value, which is why -1 is the default, and zero is
        /// a valid new count. Clone(NewRow: 10) on a 4x5 range at (2,3) gives a 4x5 range at (10,3)
        /// on the same sheet.
        /// </summary>
        public AsposeRange Clone(IWrappedWorksheet NewWorksheet = null, int NewRow = -1, int NewColumn = -1, int NewRowCount = -1, int NewColumnCount = -1)
        {
            if (NewWorksheet == null)
                NewWorksheet = Worksheet;
            if (NewRow < 0)
                NewRow = Row;
            if (NewColumn < 0)
                NewColumn = Column;
            if (NewRowCount < 0)
                NewRowCount = RowCount;
            if (NewColumnCount < 0)
                NewColumnCount = ColumnCount;
            return new AsposeRange(NewWorksheet, NewRow, NewColumn, NewRowCount, NewColumnCount);
        }
        public void Copy(AsposeRange SourceRange, AsposeRangeCopyMethod Method = AsposeRangeCopyMethod.Range)
        {
            IWrappedCells Cells = Worksheet.Cells;
            double[] ColWidths;
            int i;
            int Index;
            int j;

            switch (Method)
            {
                case AsposeRangeCopyMethod.Range:
                    PasteOptions PO = new PasteOptions();
                    PO.PasteType = PasteType.All;
                    // Saves widths only for as many destination columns as both ranges have,
                    // starting at this range's first column, and writes them back after the paste
                    // so the destination keeps its widths. Pasting 3 source columns into a
                    // 5-column destination saves and restores 3 widths.
                    ColWidths = new double[Math.Min(Range.ColumnCount, SourceRange.ColumnCount)];
                    Index = Column;
                    for (i = 0; i < ColWidths.Length; i++)
                        ColWidths[i] = Cells.GetColumnWidth(Index + i);
                    Range.Copy(SourceRange.Range, PO);
                    for (j = 0; j < ColWidths.Length; j++)
                        Cells.SetColumnWidth(Index + j, ColWidths[j]);
                    break;
                case AsposeRangeCopyMethod.Rows:
                    // Copies SourceRange.RowCount whole rows from the source sheet, starting at
                    // the source's first row, to this range's first row. The column bounds of both
                    // ranges are not used.
                    Cells.CopyRows(SourceRange.Worksheet.Cells, SourceRange.Row, Row, SourceRange.RowCount);
                    break;
                case AsposeRangeCopyMethod.Columns:
                    // Copies SourceRange.ColumnCount whole columns in the same way, with row
                    // bounds unused.
                    Cells.CopyColumns(SourceRange.Worksheet.Cells, SourceRange.Column, Column, SourceRange.ColumnCount);
                    break;
                // Both cases use one paste, choosing values only or formats only from Method.
                case AsposeRangeCopyMethod.Values:
                case AsposeRangeCopyMethod.NpfAsposeRangeCopyMethodFormattingOnly:
                    Range.Copy(SourceRange.Range, new PasteOptions { PasteType = Method == AsposeRangeCopyMethod.Values ? PasteType.Values : PasteType.Formats });
                    break;
            }
            // Runs for every Method, including values matched by no case above, re-fetching the
            // cells after the sheet has changed.
            Refresh();
        }

        public bool Assigned
        {
            get
            {
                return GetAssigned();
            }
        }
        public int Row
        {
            get
            {
                return GetRow();
            }
        }
        
        public int Column
        {
            get
            {
                return GetColumn();
            }
        }
        
        public int RowCount
        {
            get
            {
                return GetRowCount();
            }
        }

        public int ColumnCount
        {
            get
            {
                return GetColumnCount();
            }
        }

        public int StartRow
        {
            get
            {
                return GetRow();
            }
        }

        public int StartColumn
        {
            get
            {
                return GetColumn();
            }
        }

        public int EndRow
        {
            get
            {
                return GetEndRow();
            }
        }

        public int EndColumn
        {
            get
            {
                return GetEndColumn();
            }
        }

        public IWrappedCell BottomRight
        {
            get
            {
                return GetBottomRight();
            }
        }

        /// <summary>
        /// Returns the stored cell itself, which is null after Free.
        /// </summary>
        public IWrappedCell TopLeft
        {
            get
            {
                return TopLeftCell;
            }
        }

        public CellRect CellArea
        {
            get
            {
                return GetCellArea();
            }
        }

        public IWrappedRange Range
        {
            get
            {
                return GetRange();
            }
        }

        public IWrappedWorksheet Worksheet
        {
            get
            {
                return GetWorksheet();
            }
        }

        /// <summary>
        /// Each indexer keeps its own copy of the struct, because AsposeRange is a value type. A
        /// later Free or Refresh on the original does not change an indexer already obtained.
        /// </summary>
        class InternalCells : ReadOnlyIndexer<IWrappedCell, int, int>
        {
            private AsposeRange owner;

            public InternalCells(AsposeRange rct)
            {
                owner = rct;
            }

            public override IWrappedCell this[int row, int Column]
            {
                get
                {
                    return owner.GetCell(row, Column);
                }
            }
        }

        /// <summary>
        /// A new indexer is made on each access, so it copies the range as it is at that time.
        /// </summary>
        private InternalCells cells
        {
            get
            {
                return new InternalCells(this);
            }
        }

        public ReadOnlyIndexer<IWrappedCell, int, int> Cells
        {
            get
            {
                return cells;
            }
        }

        class InternalRows : ReadOnlyIndexer<CellRect, int>
        {
            private AsposeRange owner;

            public InternalRows(AsposeRange rct)
            {
                owner = rct;
            }

            /// <summary>
            /// GetRow returns an AsposeRange, and the implicit conversion turns it into a CellRect
            /// covering one row from Column to EndColumn.
            /// </summary>
            public override CellRect this[int index]
            {
                get
                {
                    return owner.GetRow(index);
                }
            }
        }

        private InternalRows rows
        {
            get
            {
                return new InternalRows(this);
            }
        }

        public ReadOnlyIndexer<CellRect, int> Rows
        {
            get
            {
                return rows;
            }
        }

        class InternalColumns : ReadOnlyIndexer<CellRect, int>
        {
            private AsposeRange owner;

            public InternalColumns(AsposeRange rct)
            {
                owner = rct;
            }

            public override CellRect this[int index]
            {
                get
                {
                    // Same as Rows, but gives a one-column CellRect from Row to EndRow.
                    return owner.GetColumn(index);
                }
            }
        }

        private InternalColumns columns
        {
            get
            {
                return new InternalColumns(this);
            }
        }

        public ReadOnlyIndexer<CellRect, int> Columns
        {
            get
            {
                return columns;
            }
        }
    }
}
