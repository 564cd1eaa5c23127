namespace Garvovex.Cells.Wrapper
{
    /// <summary>
    ///     The object that expresses a single cell
    /// </summary>
    public class CellCoordinate
    {
        /// <summary>
        /// Only the start corner of the wrapped area is exposed. Its end is ignored.
        /// </summary>
        readonly CellRect _fCellArea;

        /// <summary>
        ///     Initializes a new instance of the <see cref="CellCoordinate" /> class.
        /// </summary>
        /// <param name="cellarea">The cellarea.</param>
        public CellCoordinate(CellRect cellarea)
        {
            _fCellArea = cellarea;
        }

        /// <summary>
        ///     Gets the row.
        /// </summary>
        /// <value>The row.</value>
        public int Row
        {
            get { return _fCellArea.StartRow; }
        }

        /// <summary>
        ///     Gets the column.
        /// </summary>
        /// <value>The column.</value>
        public int Column
        {
            get { return _fCellArea.StartColumn; }
        }
    }
}
