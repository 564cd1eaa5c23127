/*
 * Wraps an Aspose.Cells range on a wrapped sheet, maps its cells to the sheet's cell wrappers and
 * passes copy and intersection on to the library. Both copy methods end by telling the sheet's
 * wrapped cells to refresh the destination area.
 */
using System;
using System.Linq;
using Aspose.Cells;
using Garvovex.Utilities;

namespace Garvovex.Cells.Wrapper
{
    public class WrappedRange : IWrappedRange
    {
        public WrappedRange(WrappedWorksheet wrappedWorksheet, Range rng)
        {
            Worksheet = wrappedWorksheet;
            AsposeRange = rng;
        }

        public Range AsposeRange { get; private set; }

        /// <summary>
        /// The library range indexer yields a cell by offset inside the range, and the sheet's cell
        /// collection then maps that cell to its wrapper.
        /// </summary>
        public WrappedCell this[int rowIndex, int columnIndex] => Worksheet.Cells[AsposeRange[rowIndex, columnIndex]];

        public WrappedWorksheet Worksheet { get; private set; }
        public int ColumnCount => AsposeRange.ColumnCount;
        public int FirstColumn => AsposeRange.FirstColumn;
        public int FirstRow => AsposeRange.FirstRow;
        public int RowCount => AsposeRange.RowCount;

        public void Copy(WrappedRange range, PasteOptions options)
        {
            // Records the hidden flag of each destination row before the copy; for example, rows 4
            // to 6 with only row 5 hidden give [false, true, false].
            var rows = Enumerable.Range(AsposeRange.FirstRow, AsposeRange.RowCount).Select(r => AsposeRange.Worksheet.Cells.Rows[r].IsHidden).ToArray();
            AsposeRange.Copy(range.AsposeRange, options);

            // Flags are written back row by row only when at least one row was hidden; when none
            // was, the rows keep whatever the copy left.
            if (rows.Any(r => r))
            {
                var l = AsposeRange.FirstRow;
                foreach (var h in rows)
                    AsposeRange.Worksheet.Cells.Rows[l++].IsHidden = h;
            }
            AsposeRange.Worksheet.AutoFitRows(AsposeRange.FirstRow, AsposeRange.FirstRow + AsposeRange.RowCount);

            Worksheet.Cells.RefreshRange(AsposeRange);
        }

        public WrappedRange Intersect(WrappedRange range)
        {
            // The intersection is wrapped on this range's sheet.
            return new WrappedRange(Worksheet, AsposeRange.Intersect(range.AsposeRange));
        }

        public void CopyData(WrappedRange range)
        {
            AsposeRange.CopyData(range.AsposeRange);
            Worksheet.Cells.RefreshRange(AsposeRange);
        }
        #region Interface methods

        IWrappedCell IWrappedRange.this[int rowIndex, int columnIndex] => this[rowIndex, columnIndex];
        IWrappedWorksheet IWrappedRange.Worksheet => Worksheet;
        void IWrappedRange.Copy(IWrappedRange range, PasteOptions options)
        {
            // The as cast turns any other implementation into null, and the concrete method then
            // throws NullReferenceException when it reads range.AsposeRange.
            Copy(range as WrappedRange, options);
        }

        IWrappedRange IWrappedRange.Intersect(IWrappedRange range)
        {
            return Intersect(range as WrappedRange);
        }

        void IWrappedRange.CopyData(IWrappedRange range)
        {
            CopyData(range as WrappedRange);
        }
        #endregion
    }
}
