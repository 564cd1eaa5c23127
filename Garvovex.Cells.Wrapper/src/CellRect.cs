#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells;
using Aspose.Cells.Drawing;

#endregion

namespace Garvovex.Cells.Wrapper
{
    /// <summary>
    ///     Basic object expressing an orthogonal area in Excel spreadsheet
    /// </summary>
    public class CellRect
    {
        /// <summary>
        /// All bounds are inclusive, zero-based indexes. The counts are End-Start+1, so an area
        /// with End = Start-1 is empty.
        /// </summary>
        public int EndColumn;
        /// <summary>
        ///     The end row
        /// </summary>
        public int EndRow;
        public int StartColumn;
        /// <summary>
        ///     The start row
        /// </summary>
        public int StartRow;
        readonly private InternalRows rows;

        /// <summary>
        ///     Performs an implicit conversion from <see cref="CellRect" /> to <see cref="CellArea" />.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator CellArea(CellRect area)
        {
            return new CellArea
            {
                StartRow = area.StartRow,
                StartColumn = area.StartColumn,
                EndRow = area.EndRow,
                EndColumn = area.EndColumn
            };
        }

        /// <summary>
        ///     Performs an implicit conversion from <see cref="CellArea" /> to <see cref="CellRect" />.
        /// </summary>
        /// <param name="area">The area.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator CellRect(CellArea area)
        {
            return new CellRect(area);
        }

        /// <summary>
        ///     Gets the bottom right.
        /// </summary>
        /// <returns></returns>
        private CellCoordinate GetBottomRight()
        {
            // The bottom-right is given as a 1x1 area, using the count-based constructor.
            return new CellCoordinate(new CellRect(EndRow, EndColumn, 1, 1));
        }

        /// <summary>
        ///     Gets the row.
        /// </summary>
        /// <param name="Row">The row.</param>
        /// <returns></returns>
        private CellRect GetRow(int Row)
        {
            Row = StartRow + Row;
            // The offset is relative to StartRow, and the result is one row wide and spans all
            // columns.
            return new CellRect(true, Row, StartColumn, Row, EndColumn);
        }

        /// <summary>
        ///     Gets the column.
        /// </summary>
        /// <param name="Column">The column.</param>
        /// <returns></returns>
        private CellRect GetColumn(int Column)
        {
            Column = StartColumn + Column;
            return new CellRect(true, StartRow, Column, EndRow, Column);
        }

        /// <summary>
        ///     Gets the column count.
        /// </summary>
        /// <returns></returns>
        private int GetColumnCount()
        {
            return EndColumn - StartColumn + 1;
        }

        /// <summary>
        ///     Gets the row count.
        /// </summary>
        /// <returns></returns>
        private int GetRowCount()
        {
            return EndRow - StartRow + 1;
        }

        /// <summary>
        ///     Gets the top left.
        /// </summary>
        /// <returns></returns>
        private CellCoordinate GetTopLeft()
        {
            return new CellCoordinate(new CellRect(StartRow, StartColumn, 1, 1));
        }

        /// <summary>
        ///     Sets the number of column spanned by the cellarea.
        /// </summary>
        /// <param name="Value">The value.</param>
        private void SetColumnCount(int Value)
        {
            // This moves the end and keeps the start. A value of 0 makes the area empty.
            EndColumn = StartColumn + Value - 1;
        }

        /// <summary>
        ///     Sets the number of rows spanned by the cellareas.
        /// </summary>
        /// <param name="Value">The value.</param>
        private void SetRowCount(int Value)
        {
            EndRow = StartRow + Value - 1;
        }

        /// <summary>
        ///     Copies the content of a CellArea to the current instance.
        /// </summary>
        /// <param name="area">The area.</param>
        public void CopyFrom(CellRect area)
        {
            StartRow = area.StartRow;
            StartColumn = area.StartColumn;
            EndRow = area.EndRow;
            EndColumn = area.EndColumn;
        }

        private CellRect()
        {
            // The rows indexer is created once per instance and reads live field values, so it
            // follows later changes.
            rows = new InternalRows(this);
        }
       internal CellRect(CellArea area)
            : this(true, area.StartRow, area.StartColumn, area.EndRow, area.EndColumn)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CellRect" /> class.
        /// </summary>
        /// <param name="AbsoluteValues">if set to <c>true</c> [absolute values].</param>
        /// <param name="Row">The row.</param>
        /// <param name="Column">The column.</param>
        /// <param name="RowIndex">Index of the row.</param>
        /// <param name="ColumnIndex">Index of the column.</param>
        public CellRect(bool AbsoluteValues, int Row, int Column, int RowIndex, int ColumnIndex)
            : this()
        {
            if (AbsoluteValues)
            {
                StartRow = Row;
                StartColumn = Column;
                EndRow = RowIndex;
                EndColumn = ColumnIndex;
            }
            else
            {
                StartRow = Row;
                StartColumn = Column;
                // When not absolute, the last two arguments are counts. For example, start 2 with
                // 3 rows gives EndRow 4.
                EndRow = StartRow + RowIndex - 1;
                EndColumn = StartColumn + ColumnIndex - 1;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CellRect" /> class.
        /// </summary>
        /// <param name="StartRow">The start row.</param>
        /// <param name="StartColumn">The start column.</param>
        /// <param name="RowCount">The row count.</param>
        /// <param name="ColumnCount">The column count.</param>
        public CellRect(int StartRow, int StartColumn, int RowCount, int ColumnCount)
            : this(false, StartRow, StartColumn, RowCount, ColumnCount)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CellRect" /> class.
        /// </summary>
        /// <param name="range">The range.</param>
        public CellRect(IWrappedRange range)
            : this(range.FirstRow, range.FirstColumn, range.RowCount, range.ColumnCount)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="CellRect" /> class.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public CellRect(Shape shape)
            : this(true, shape.UpperLeftRow, shape.UpperLeftColumn, shape.LowerRightRow, shape.LowerRightColumn)
        {
        }

        public CellRect(IWrappedListObject listObject)
            : this(true, listObject.StartRow, listObject.StartColumn, listObject.EndRow, listObject.EndColumn)
        {
        }

        private bool InnerIsIntersecting(CellArea Area)
        {
            // This is true when Area's column span overlaps this area's column span and its row
            // span overlaps this area's row span.
            return ((Area.StartColumn <= EndColumn) && (Area.EndColumn >= StartColumn)) &&
                   ((Area.StartRow <= EndRow) && (Area.EndRow >= StartRow));
        }

        internal void InnerPushDownBy(IWrappedWorksheet Sheet, int RowCount, Dictionary<Aspose.Cells.Drawing.Shape, AsposeShapeInfo> ShapesToMove, bool TotalRow)
        {
            // Nothing is done for a missing sheet, a negative start, or an empty area.
            if (Sheet == null || StartRow < 0 || this.RowCount <= 0 || ColumnCount <= 0)
                return;
            // Only the first row's column span is used. Cells in that span from StartRow down are
            // shifted.
            var rg = Rows[0];
            // Shapes are frozen while rows are inserted and restored when this block is disposed.
            // Shapes below are collected into ShapesToMove for later repositioning.
            using (new AsposeCellsLockShapeList(Sheet, rg, RowCount, 0, ShapesToMove))
            {
                if (TotalRow)
                    Sheet.Cells.InsertRows(rg.StartRow, RowCount, true);
                else
                    Sheet.Cells.InsertRange(rg, RowCount, ShiftType.Down, true);
            }
        }

        internal void InnerPushRightBy(IWrappedWorksheet Sheet, int ColCount, Dictionary<Shape, AsposeShapeInfo> ShapesToMove, bool TotalColumn)
        {
            if (Sheet == null || StartColumn < 0 || RowCount <= 0 || ColumnCount <= 0)
                return;
            // The first column of the area, with all rows of the area.
            var rg = GetColumn(0);
            using (new AsposeCellsLockShapeList(Sheet, rg, 0, ColCount, ShapesToMove))
            {
                if (TotalColumn)
                    Sheet.Cells.InsertColumns(rg.StartColumn, ColCount, true);
                else
                    Sheet.Cells.InsertRange(rg, ColCount, ShiftType.Right, true);
            }
        }

        /// <summary>
        /// The lock receives the area's full row count as its expansion even though this is a
        /// deletion. FinalizeShapesToMove is not called here.
        /// </summary>
        internal void InnerDeleteRows(IWrappedWorksheet Sheet, Dictionary<Aspose.Cells.Drawing.Shape, AsposeShapeInfo> ShapesToMove, bool DeleteRows)
        {
            int RC = RowCount;
            if (Sheet == null || StartRow < 0 || RC <= 0 || ColumnCount <= 0)
                return;
            var rg = Rows[0];
            using (new AsposeCellsLockShapeList(Sheet, rg, RC, 0, ShapesToMove))
            {
                if (DeleteRows)
                    Sheet.Cells.DeleteRows(StartRow, RC, true);
                else
                    Sheet.Cells.DeleteRange(rg.StartRow, rg.StartColumn, EndRow, rg.EndColumn, ShiftType.Up);
            }
        }
        /// <summary>
        ///     Finalizes the shapes to move.
        /// </summary>
        /// <param name="ShapesToMove">The shapes to move.</param>
        /// <param name="ExpandigRows">The expandig rows.</param>
        /// <param name="ExpandingColumns">The expanding columns.</param>
        internal static void FinalizeShapesToMove(Dictionary<Shape, AsposeShapeInfo> ShapesToMove, int ExpandigRows, int ExpandingColumns)
        {
            int R;
            int C;
            foreach (var kvp in ShapesToMove)
            {
                // A shape is moved only along a positive axis. Its anchor becomes the saved
                // original start plus the shift, so shapes the sheet already moved are not moved
                // twice.
                if (ExpandigRows > 0)
                {
                    R = kvp.Value.CellArea.StartRow + ExpandigRows;
                    kvp.Key.UpperLeftRow = R;
                }
                if (ExpandingColumns > 0)
                {
                    C = kvp.Value.CellArea.StartColumn + ExpandingColumns;
                    kvp.Key.UpperLeftColumn = C;
                }
                // The placement is restored last, after the anchor is set, so a shape is never
                // re-anchored while it can still follow cells.
                kvp.Key.Placement = kvp.Value.PlacementType;
            }
        }
        /// <summary>
        ///     Gets the range.
        /// </summary>
        /// <param name="Sheet">The sheet.</param>
        /// <returns></returns>
        public AsposeRange GetRange(IWrappedWorksheet Sheet)
        {
            return new AsposeRange(Sheet, this);
        }

        /// <summary>
        ///     Gets the relative area.
        /// </summary>
        /// <param name="RelRow">The rel row.</param>
        /// <param name="RelCol">The rel col.</param>
        /// <param name="RowCount">The row count.</param>
        /// <param name="ColumnCount">The column count.</param>
        /// <returns></returns>
        public CellRect GetRelativeArea(int RelRow, int RelCol, int RowCount, int ColumnCount)
        {
            return new CellRect(StartRow + RelRow, StartColumn + RelCol, RowCount, ColumnCount);
        }

        /// <summary>
        ///     Gets the relative area.
        /// </summary>
        /// <param name="RelRow">The rel row.</param>
        /// <param name="RelCol">The rel col.</param>
        /// <param name="RelativeEndToStart">if set to <c>true</c> [relative end to start].</param>
        /// <param name="RowIndex">Index of the row.</param>
        /// <param name="ColumnIndex">Index of the column.</param>
        /// <returns></returns>
        public CellRect GetRelativeArea(int RelRow, int RelCol, bool RelativeEndToStart, int RowIndex, int ColumnIndex)
        {
            // When not relative, the last two arguments are deltas added to the current end. They
            // are used as absolute end positions.
            if (!RelativeEndToStart)
                return new CellRect(true, StartRow + RelRow, StartColumn + RelCol, EndRow + RowIndex, EndColumn + ColumnIndex);
            return GetRelativeArea(RelRow, RelCol, RowIndex, ColumnIndex);
        }

        /// <summary>
        ///     Pushes the down by.
        /// </summary>
        /// <param name="Sheet">The sheet.</param>
        /// <param name="RowCount">The row count.</param>
        public void PushDownBy(IWrappedWorksheet Sheet, int RowCount, bool TotalRow)
        {
            // The dictionary collects the shapes the lock made free-floating. Finalizing must
            // follow the insert so those shapes move by the inserted row count.
            Dictionary<Shape, AsposeShapeInfo> ShapesToMove = new Dictionary<Shape, AsposeShapeInfo>();
            InnerPushDownBy(Sheet, RowCount, ShapesToMove, TotalRow);
            FinalizeShapesToMove(ShapesToMove, RowCount, 0);
        }

        /// <summary>
        ///     Pushes the right by.
        /// </summary>
        /// <param name="Sheet">The sheet.</param>
        /// <param name="ColCount">The col count.</param>
        public void PushRightBy(IWrappedWorksheet Sheet, int ColCount, bool TotalColumn)
        {
            Dictionary<Shape, AsposeShapeInfo> ShapesToMove = new Dictionary<Shape, AsposeShapeInfo>();
            InnerPushRightBy(Sheet, ColCount, ShapesToMove, TotalColumn);
            FinalizeShapesToMove(ShapesToMove, 0, ColCount);
        }

        /// <summary>
        ///     Determines whether [is intersecting] [the specified area].
        /// </summary>
        /// <param name="Area">The area.</param>
        /// <returns>
        ///     <c>true</c> if [is intersecting] [the specified area]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsIntersecting(CellRect Area)
        {
            // This checks both directions so that an area containing the other one still counts as
            // intersecting.
            return InnerIsIntersecting(Area) || Area.InnerIsIntersecting(this);
        }

        private CellRect UnionWith(CellRect Area)
        {
            return new CellRect(true, Math.Min(StartRow, Area.StartRow), Math.Min(StartColumn, Area.StartColumn), Math.Max(EndRow, Area.EndRow), Math.Max(EndColumn, Area.EndColumn));
        }

        public bool IsEqual(CellRect Area)
        {
            return (StartRow == Area.StartRow && StartColumn == Area.StartColumn && EndRow == Area.EndRow && EndColumn == Area.EndColumn);
        }

        /// <summary>
        /// This is contained when the bounding union equals Area. An empty or inverted rect can
        /// give odd results.
        /// </summary>
        public bool IsContainedIn(CellRect Area)
        {
            CellRect UW = UnionWith(Area);
            return UW.IsEqual(Area);
        }

        /// <summary>
        ///     Gets the number of rows spanned by the cellarea.
        /// </summary>
        /// <returns></returns>
        /// <summary>
        ///     Sets the number of rows spanned by the cellareas.
        /// </summary>
        /// <param name="Value">The value.</param>
        public int RowCount
        {
            get { return GetRowCount(); }
            set { SetRowCount(value); }
        }

        /// <summary>
        ///     Gets the number of column spanned by the cellarea.
        /// </summary>
        /// <returns></returns>
        /// <summary>
        ///     Sets the number of column spanned by the cellarea.
        /// </summary>
        /// <param name="Value">The value.</param>
        public int ColumnCount
        {
            get { return GetColumnCount(); }
            set { SetColumnCount(value); }
        }

        /// <summary>
        ///     Gets the top left.
        /// </summary>
        /// <returns></returns>
        public CellCoordinate TopLeftCell
        {
            get { return GetTopLeft(); }
        }

        /// <summary>
        ///     Gets the bottom right.
        /// </summary>
        /// <returns></returns>
        public CellCoordinate BottomRightCell
        {
            get { return GetBottomRight(); }
        }

        class InternalRows : ReadOnlyIndexer<CellRect, int>
        {
            private CellRect owner;

            public InternalRows(CellRect rct)
            {
                owner = rct;
            }

            public override CellRect this[int index]
            {
                get
                {
                    return owner.GetRow(index);
                }
            }
        }

        public ReadOnlyIndexer<CellRect, int> Rows
        {
            get
            {
                return rows;
            }
        }

        /// <summary>
        /// This is a disposable scope. While it is open, shapes near the edited area are set to
        /// free-floating so the sheet edit does not move or resize them. Dispose restores their
        /// placement. Shapes further along the shift axis are handed to the caller's ShapesToMove
        /// and stay free-floating until FinalizeShapesToMove.
        /// </summary>
        class AsposeCellsLockShapeList : IDictionary<Shape, AsposeShapeInfo>, IDisposable
        {
            readonly private Dictionary<Shape, AsposeShapeInfo> internalDictionary;

            public AsposeCellsLockShapeList(AsposeRange IntersectingRange, int ExpandigRows, int ExpandingColumns, Dictionary<Shape, AsposeShapeInfo> ShapesToMove)
                : this(IntersectingRange.Worksheet, (CellRect)IntersectingRange, ExpandigRows, ExpandingColumns, ShapesToMove)
            {
            }

            public AsposeCellsLockShapeList(IWrappedWorksheet Sheet, CellRect IntersectingArea, int ExpandigRows, int ExpandingColumns, Dictionary<Shape, AsposeShapeInfo> ShapesToMove)
            {
                internalDictionary = new Dictionary<Shape, AsposeShapeInfo>();
                // v is the column band from the top of the sheet to the bottom of the area. w is
                // the part above the area. v1 is everything below it.
                var v = new CellRect(true, 0, IntersectingArea.StartColumn, IntersectingArea.EndRow, IntersectingArea.EndColumn);
                var w = new CellRect(true, 0, v.StartColumn, IntersectingArea.StartRow - 1, v.EndColumn);
                var v1 = new CellRect(true, v.EndRow + 1, v.StartColumn, int.MaxValue, v.EndColumn);
                // y is the row band from column 0 to the right edge of the area. z is the part
                // left of it. k is everything to its right.
                var y = new CellRect(true, IntersectingArea.StartRow, 0, IntersectingArea.EndRow, IntersectingArea.EndColumn);
                var z = new CellRect(true, y.StartRow, 0, y.EndRow, IntersectingArea.StartColumn - 1);
                var k = new CellRect(true, y.StartRow, y.EndColumn + 1, y.EndRow, int.MaxValue);
                for (int i = 0; i < Sheet.Shapes.Count; i++)
                {
                    Shape sh = Sheet.Shapes[i];
                    var x = new CellRect(sh);
                    if (sh.Placement == PlacementType.Move)
                    {
                        // A shape that only moves with cells and overlaps the band is held in
                        // place. The counts are 0 or more in every shown caller, so the guards
                        // always pass.
                        if (ExpandigRows >= 0 && x.IsIntersecting(v) || ExpandingColumns >= 0 && x.IsIntersecting(y))
                        {
                            Add(sh, new AsposeShapeInfo(sh));
                            continue;
                        }
                    }
                    if (sh.Placement == PlacementType.MoveAndSize)
                    {
                        // A move-and-size shape lying wholly above or left of the area is held in
                        // place so it is not resized.
                        if (ExpandigRows >= 0 && x.IsContainedIn(w) || ExpandingColumns >= 0 && x.IsContainedIn(z))
                        {
                            Add(sh, new AsposeShapeInfo(sh));
                            continue;
                        }
                    }
                    if (sh.Placement == PlacementType.Move || sh.Placement == PlacementType.MoveAndSize)
                    {
                        if (!ShapesToMove.ContainsKey(sh))
                        {
                            // Shapes past the area are shifted by the caller. Because they are
                            // keyed by shape, a shape is only recorded once across calls that
                            // share the dictionary.
                            bool M = (ExpandigRows > 0 && x.IsIntersecting(v1) || ExpandingColumns > 0 && x.IsIntersecting(k));
                            if (M)
                            {
                                ShapesToMove.Add(sh, new AsposeShapeInfo(sh));
                                sh.Placement = PlacementType.FreeFloating;
                            }
                        }
                    }
                }
            }

            public void Dispose()
            {
                // Keys are copied first because Remove changes the dictionary being looped over.
                var L = internalDictionary.Keys.ToList();
                foreach (var I in L)
                    Remove(I);
                L.Clear();
            }

            void IDictionary<Shape, AsposeShapeInfo>.Add(Shape key, AsposeShapeInfo value)
            {
                Add(key, value);
            }

            private void Add(Shape key, AsposeShapeInfo value)
            {
                // Only Move and MoveAndSize shapes are frozen. Any other placement is left as it
                // is.
                if (key.Placement != PlacementType.Move && key.Placement != PlacementType.MoveAndSize)
                    return;
                key.Placement = PlacementType.FreeFloating;
                internalDictionary.Add(key, value);
            }

            bool IDictionary<Shape, AsposeShapeInfo>.ContainsKey(Shape key)
            {
                return internalDictionary.ContainsKey(key);
            }

            ICollection<Shape> IDictionary<Shape, AsposeShapeInfo>.Keys
            {
                get { return internalDictionary.Keys; }
            }

            bool IDictionary<Shape, AsposeShapeInfo>.Remove(Shape key)
            {
                return Remove(key);
            }

            private bool Remove(Shape key)
            {
                AsposeShapeInfo L;
                if (internalDictionary.TryGetValue(key, out L))
                {
                    // The placement is restored from the snapshot taken before the shape was
                    // frozen.
                    L.Shape.Placement = L.PlacementType;
                }
                return internalDictionary.Remove(key);
            }

            bool IDictionary<Shape, AsposeShapeInfo>.TryGetValue(Shape key, out AsposeShapeInfo value)
            {
                return internalDictionary.TryGetValue(key, out value);
            }

            ICollection<AsposeShapeInfo> IDictionary<Shape, AsposeShapeInfo>.Values
            {
                get { return internalDictionary.Values; }
            }

            AsposeShapeInfo IDictionary<Shape, AsposeShapeInfo>.this[Shape key]
            {
                get { return internalDictionary[key]; }
                set { internalDictionary[key] = value; }
            }

            void ICollection<KeyValuePair<Shape, AsposeShapeInfo>>.Add(KeyValuePair<Shape, AsposeShapeInfo> item)
            {
                Add(item.Key, item.Value);
            }

            void ICollection<KeyValuePair<Shape, AsposeShapeInfo>>.Clear()
            {
                // Clearing does not restore placements, so frozen shapes stay free-floating.
                internalDictionary.Clear();
            }

            bool ICollection<KeyValuePair<Shape, AsposeShapeInfo>>.Contains(KeyValuePair<Shape, AsposeShapeInfo> item)
            {
                return internalDictionary.Contains(item);
            }

            void ICollection<KeyValuePair<Shape, AsposeShapeInfo>>.CopyTo(KeyValuePair<Shape, AsposeShapeInfo>[] array, int arrayIndex)
            {
                ((ICollection<KeyValuePair<Shape, AsposeShapeInfo>>)internalDictionary).CopyTo(array, arrayIndex);
            }

            int ICollection<KeyValuePair<Shape, AsposeShapeInfo>>.Count
            {
                get { return internalDictionary.Count; }
            }

            bool ICollection<KeyValuePair<Shape, AsposeShapeInfo>>.IsReadOnly
            {
                get { return ((ICollection<KeyValuePair<Shape, AsposeShapeInfo>>)internalDictionary).IsReadOnly; }
            }

            bool ICollection<KeyValuePair<Shape, AsposeShapeInfo>>.Remove(KeyValuePair<Shape, AsposeShapeInfo> item)
            {
                return Remove(item.Key);
            }

            IEnumerator<KeyValuePair<Shape, AsposeShapeInfo>> IEnumerable<KeyValuePair<Shape, AsposeShapeInfo>>.GetEnumerator()
            {
                // The Dictionary enumerator struct is boxed and then cast, which works because it
                // implements this interface.
                return (IEnumerator<KeyValuePair<Shape, AsposeShapeInfo>>)internalDictionary.GetEnumerator();
            }

             IEnumerator IEnumerable.GetEnumerator()
            {
                return internalDictionary.GetEnumerator();
            }
        }
    }
}
