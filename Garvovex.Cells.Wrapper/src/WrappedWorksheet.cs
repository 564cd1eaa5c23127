/*
 * Wraps one Aspose.Cells worksheet together with its parent Workbook wrapper, passing page setup,
 * protection, naming, ordering and row auto-fit on to the library sheet. Cell and table wrappers
 * are built on first use and cached until InvalidateInstances drops them. Pivot tables, shapes and
 * pictures get a new wrapper on every read.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;

namespace Garvovex.Cells.Wrapper
{
    public class WrappedWorksheet : IWrappedWorksheet
    {
        public Workbook _wrappedWorkbook;
        public Aspose.Cells.Worksheet AsposeWorksheet;

        public WrappedWorksheet(Workbook wrappedWorkbook, Aspose.Cells.Worksheet sourceWs)
        {
            this._wrappedWorkbook = wrappedWorkbook;
            this.AsposeWorksheet = sourceWs;
        }

        public Workbook Workbook => this._wrappedWorkbook;

        /// <summary>
        /// Called after Copy, because the cached wrappers were built over the sheet content before
        /// it was replaced.
        /// </summary>
        void InvalidateInstances()
        {
            cells = null;
            listobj = null;
        }

        private WrappedCells cells;
        public WrappedCells Cells {
            get {
                return cells ?? (cells = new WrappedCells(this, AsposeWorksheet.Cells));
            }
        }
        IWrappedCells IWrappedWorksheet.Cells => this.Cells;

        /// <summary>
        /// sourceSheet must be a WrappedWorksheet; anything else becomes null through the as cast
        /// and throws NullReferenceException. Reading its Cells builds that sheet's cell wrappers
        /// if none exist yet, and they are unlinked before the library copy.
        /// </summary>
        public void Copy(IWrappedWorksheet sourceSheet)
        {
            (sourceSheet as WrappedWorksheet).Cells.UnlinkCells();
            AsposeWorksheet.Copy((sourceSheet as WrappedWorksheet).AsposeWorksheet);
            InvalidateInstances();
        }

        public PageSetup PageSetup => AsposeWorksheet.PageSetup;

        public string ActiveCell { get => AsposeWorksheet.ActiveCell; set => AsposeWorksheet.ActiveCell = value; }
        public IPivotTableCollection PivotTables => new PivotTableCollection(AsposeWorksheet.PivotTables);

        public void AutoFitRows()
        {
            AsposeWorksheet.AutoFitRows();
        }

        public void AutoFitRows(AutoFitterOptions options)
        {
            AsposeWorksheet.AutoFitRows(options);
        }

        public void AutoFitRows(bool onlyAuto)
        {
            AsposeWorksheet.AutoFitRows(onlyAuto);
        }

        public void AutoFitRows(int startRow, int endRow)
        {
            AsposeWorksheet.AutoFitRows(startRow, endRow);
        }

        public void AutoFitRows(int startRow, int endRow, AutoFitterOptions options)
        {
            AsposeWorksheet.AutoFitRows(startRow, endRow, options);
        }
        public IShapeCollection Shapes => new ShapeCollection(AsposeWorksheet.Shapes);

        public void Protect(ProtectionType type)
        {
            AsposeWorksheet.Protect(type);
        }

        public void Protect(ProtectionType type, string password, string oldPassword)
        {
            AsposeWorksheet.Protect(type, password, oldPassword);
        }

        public string Name { get => AsposeWorksheet.Name; set => AsposeWorksheet.Name = value; }

        WrappedListObjectCollection listobj;
        /// <summary>
        /// Private, reached through IWrappedWorksheet.ListObjects; built once and reused until
        /// InvalidateInstances.
        /// </summary>
        WrappedListObjectCollection ListObjects => listobj ?? (listobj = new WrappedListObjectCollection(this, AsposeWorksheet.ListObjects));
        IWrappedListObjectCollection IWrappedWorksheet.ListObjects => this.ListObjects;

        public int Index => AsposeWorksheet.Index;

        public SheetType Type { get => AsposeWorksheet.Type; set => AsposeWorksheet.Type = value; }

        /// <summary>
        /// Index reads the library sheet directly, so no cached position here needs updating after
        /// the move.
        /// </summary>
        public void MoveTo(int index)
        {
            AsposeWorksheet.MoveTo(index);
        }

        public IPictureCollection Pictures => new PictureCollection(AsposeWorksheet.Pictures);
    }
}
