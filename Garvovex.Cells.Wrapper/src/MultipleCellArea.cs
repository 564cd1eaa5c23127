/*
 * Keeps a growing list of cell rectangles and uses them to shift worksheet content: pushing rows
 * down, pushing columns right, or deleting rows. Rectangles live in chunks of 16 created on demand
 * by Add. Each operation first flattens and merges them into a compact list of one-row or
 * one-column strips, then lets every strip act while collecting shapes into one shared dictionary,
 * which CellRect.FinalizeShapesToMove handles once at the end. Merging edits the stored rectangles
 * in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Garvovex.Cells.Wrapper;

namespace Garvovex.Cells.Wrapper
{
    public class MultipleCellArea
    {
        /// <summary>
        /// Jagged storage: chunk R holds items R*16 through R*16+15; chunks are allocated by Add
        /// and their slots filled lazily by GetItem.
        /// </summary>
        private CellRect[][] _cellareas;
        private int ElementsPerRow = 16;
        /// <summary>
        /// Number of items handed out by Add; GetCount only reads it once at least one chunk
        /// exists.
        /// </summary>
        private int _count;

        public MultipleCellArea()
        {
            this._cellareas = new CellRect[0][];
        }

        private int GetCount()
        {
            var result = this._cellareas.Length;
            if (result > 0)
                result = _count;
            return result;
        }

        /// <summary>
        /// Maps a flat index to chunk and slot, e.g. I = 35 gives chunk 2, slot 3, and creates an
        /// empty CellRect there the first time that slot is read. An index past the allocated
        /// chunks throws IndexOutOfRangeException.
        /// </summary>
        private CellRect GetItem(int I)
        {
            var R = I / ElementsPerRow;
            var C = I % ElementsPerRow;
            if (_cellareas[R][C] == null)
                _cellareas[R][C] = new CellRect(new CellArea());
            return _cellareas[R][C];
        }

        public CellRect this[int i] => GetItem(i);

        public int Count => GetCount();

        /// <summary>
        /// Example: with 16 items, r is 1, the outer array grows to 2 and Array.Resize on the null
        /// chunk creates a fresh 16-slot array; with 5 items both resizes keep the existing sizes
        /// and contents. The new item is created by GetItem and returned for the caller to fill in.
        /// </summary>
        public CellRect Add()
        {
            var temp = Count;
            var r = temp / this.ElementsPerRow;
            //Extend the row
            Array.Resize(ref this._cellareas, r + 1);
            //Extend the colums
            Array.Resize(ref this._cellareas[r], this.ElementsPerRow);
            _count = temp + 1;
            return GetItem(temp);
        }

        /// <summary>
        /// Copies chunk by chunk; for 20 items the first pass copies 16 and the second copies the
        /// remaining 4 into positions 16 to 19.
        /// </summary>
        private CellRect[] GetSingleDimensionArray()
        {
            int c = Count;
            int R = 0, C = 0, J = 0;
            CellRect[] myCellRects = new CellRect[c];
            while (c > 0)
            {
                Array.Copy(this._cellareas[J], 0, myCellRects, C, Math.Min(c, ElementsPerRow));
                J++;
                C = C + ElementsPerRow;
                c = c - ElementsPerRow;
            }
            return myCellRects;
        }

        /// <summary>
        /// Sorts by StartRow, drops entries whose RowCount is not positive, and merges an entry
        /// into the last kept one when they share a StartColumn, keeping the larger EndRow; every
        /// kept entry is narrowed to its start column. Example: (row 1, col 7), (rows 2-3, col 5),
        /// (rows 4-8, col 5) become col 7 and col 5 rows 2-8. Only the last kept entry is compared,
        /// so equal columns separated by another column stay apart.
        /// </summary>
        private CellRect[] OptmizieColumnInsertion()
        {
            // Returns an empty array when nothing was ever added.
            if (this._cellareas.Length == 0)
                return new CellRect[0];
            CellRect[] result = null;
            var warr = GetSingleDimensionArray().ToList();
            warr = warr.OrderBy(x => x.StartRow).ToList();
            var lastcol = -1;
            try
            {
                for (int i = 0; i < warr.Count; i++)
                {
                    if (warr[i].RowCount > 0)
                    {
                        if (lastcol >= 0)
                            if (warr[lastcol].StartColumn == warr[i].StartColumn)
                            {
                                warr[lastcol].EndRow = Math.Max(warr[lastcol].EndRow, warr[i].EndRow);
                                continue;
                            }
                        lastcol++;
                        if (lastcol != i)
                            warr[lastcol] = warr[i];
                        warr[lastcol].EndColumn = warr[lastcol].StartColumn;
                    }
                }
            }
            finally
            {
                result = warr.ToArray();
                Array.Resize(ref result, lastcol + 1);
            }
            return result;
        }

        /// <summary>
        /// Mirror of the column version: sorted by StartColumn, entries without columns dropped,
        /// entries sharing a StartRow with the last kept one widened to the larger EndColumn, and
        /// each kept entry reduced to its start row.
        /// </summary>
        private CellRect[] OptmizieRowInsertion()
        {
            if (this._cellareas.Length == 0)
                return new CellRect[0];
            CellRect[] result = null;
            var warr = GetSingleDimensionArray();
            warr = warr.OrderBy(x => x.StartColumn).ToArray();
            var lastcol = -1;
            try
            {
                for (int i = 0; i < warr.Length; i++)
                {
                    if (warr[i].ColumnCount > 0)
                    {
                        if (lastcol >= 0)
                            if (warr[lastcol].StartRow == warr[i].StartRow)
                            {
                                warr[lastcol].EndColumn = Math.Max(warr[lastcol].EndColumn, warr[i].EndColumn);
                                continue;
                            }
                        lastcol++;
                        if (lastcol != i)
                            warr[lastcol] = warr[i];
                        warr[lastcol].EndRow = warr[lastcol].StartRow;
                    }
                }
            }
            finally
            {
                result = warr.ToArray();
                Array.Resize(ref result, lastcol + 1);
            }
            return result;
        }

        /// <summary>
        /// A zero or negative RowCount does nothing. JustOneArea is passed to each strip only when
        /// the flag is set and merging left exactly one strip; the shared dictionary lets
        /// FinalizeShapesToMove shift the gathered shapes by RowCount rows in one pass after all
        /// strips ran.
        /// </summary>
        public void PushDownBy(IWrappedWorksheet Sheet, int RowCount, bool IfJustOneAreaUseRowExpansion)
        {
            if (RowCount <= 0)
                return;
            Dictionary<Shape, AsposeShapeInfo> myDict = new Dictionary<Shape, AsposeShapeInfo>();
            var CurrnetAreas = OptmizieRowInsertion();
            var JustOneArea = IfJustOneAreaUseRowExpansion && CurrnetAreas.Length == 1;
            for (int i = 0; i < CurrnetAreas.Length; i++)
            {
                CurrnetAreas[i].InnerPushDownBy(Sheet, RowCount, myDict, JustOneArea);
            }
            CellRect.FinalizeShapesToMove(myDict, RowCount, 0);
        }

        /// <summary>
        /// Same flow as PushDownBy, but using the column merge and shifting shapes by ColCount
        /// columns.
        /// </summary>
        public void PushRightBy(IWrappedWorksheet Sheet, int ColCount, bool IfJustOneAreaUseColumnExpansion)
        {
            Dictionary<Shape, AsposeShapeInfo> myDict = new Dictionary<Shape, AsposeShapeInfo>();
            var CurrnetAreas = OptmizieColumnInsertion();
            var JustOneArea = IfJustOneAreaUseColumnExpansion && CurrnetAreas.Length == 1;
            for (int i = 0; i < CurrnetAreas.Length; i++)
            {
                CurrnetAreas[i].InnerPushRightBy(Sheet, ColCount, myDict, JustOneArea);
            }
            CellRect.FinalizeShapesToMove(myDict, 0, ColCount);
        }

        /// <summary>
        /// Each merged strip's RowCount is overwritten with the requested count before deletion.
        /// JustOneArea also needs LastOutputColumn to be negative or not past the strip's
        /// EndColumn, which after merging equals its StartColumn; e.g. LastOutputColumn 4 with a
        /// strip at column 6 qualifies.
        /// </summary>
        public void DeleteRows(IWrappedWorksheet Sheet, int RowCount, bool UseRowDeletionWhenPossible, int LastOutputColumn)
        {
            Dictionary<Shape, AsposeShapeInfo> myDict = new Dictionary<Shape, AsposeShapeInfo>();
            var CurrnetAreas = OptmizieColumnInsertion();
            var JustOneArea = UseRowDeletionWhenPossible && (CurrnetAreas.Length == 1 && ((LastOutputColumn < 0) || (CurrnetAreas[0].EndColumn >= LastOutputColumn)));
            for (int i = 0; i < CurrnetAreas.Length; i++)
            {
                CurrnetAreas[i].RowCount = RowCount;
                CurrnetAreas[i].InnerDeleteRows(Sheet, myDict, JustOneArea);
            }
            CellRect.FinalizeShapesToMove(myDict, RowCount, 0);
        }
    }
}
