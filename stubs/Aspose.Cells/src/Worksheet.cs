// Stands in for Aspose.Cells.Worksheet and PageSetup (a paid spreadsheet library), over a ClosedXML
// worksheet. Shapes and pictures are held here and written into the file when it is saved.
using System;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public partial class Worksheet
    {
        internal IXLWorksheet X;
        internal readonly Workbook Book;

        internal Worksheet(Workbook book, IXLWorksheet x)
        {
            Book = book;
            X = x;
            Cells = new Cells(this);
            Shapes = new Drawing.ShapeCollection(this);
        }

        public Workbook Workbook => Book;
        public Cells Cells { get; }
        public Drawing.ShapeCollection Shapes { get; }
        public Drawing.PictureCollection Pictures => new Drawing.PictureCollection(this);
        public Pivot.PivotTableCollection PivotTables => new Pivot.PivotTableCollection(this);
        public Tables.ListObjectCollection ListObjects => new Tables.ListObjectCollection(this);
        public PageSetup PageSetup => new PageSetup(X.PageSetup);

        public string Name { get => X.Name; set => X.Name = value; }
        public int Index => Book.Sheets.List.IndexOf(this);
        public SheetType Type { get; set; } = SheetType.Worksheet;

        public string ActiveCell
        {
            get => X.ActiveCell?.Address.ToString() ?? "A1";
            set => X.ActiveCell = X.Cell(value);
        }

        /// <summary>Replaces this sheet's content, formats and shapes with a copy of the source sheet; the name stays.</summary>
        public void Copy(Worksheet source)
        {
            var name = X.Name;
            var position = X.Position;
            var active = X.TabActive;
            var tmp = "~" + Guid.NewGuid().ToString("N").Substring(0, 20);
            var copy = source.X.CopyTo(Book.X, tmp, position);
            X.Delete();
            copy.Name = name;
            copy.TabActive = active;
            X = copy;
            foreach (var p in X.Pictures.ToList()) p.Delete();
            Shapes.ReplaceAll(source.Shapes.List.Select(s => s.CloneShape()).ToList());
        }

        public void MoveTo(int index)
        {
            X.Position = index + 1;
            Book.Sheets.List.Remove(this);
            Book.Sheets.List.Insert(Math.Min(index, Book.Sheets.List.Count), this);
        }

        public void Protect(ProtectionType type) => Protect(type, null, null);

        public void Protect(ProtectionType type, string password, string oldPassword)
        {
            if (X.IsProtected)
                X.Unprotect(oldPassword ?? "");
            if (type == ProtectionType.None)
                return;
            // Here every ProtectionType except None gives ClosedXML's default sheet protection,
            // while Aspose.Cells applies protection that matches the given type.
            if (string.IsNullOrEmpty(password)) X.Protect(); else X.Protect(password);
        }

        public void Unprotect(string password) => X.Unprotect(password ?? "");

        public void AutoFitRows() => AutoFitRows(0, Cells.MaxRow, null);
        public void AutoFitRows(AutoFitterOptions options) => AutoFitRows(0, Cells.MaxRow, options);
        public void AutoFitRows(bool onlyAuto) => AutoFitRows(0, Cells.MaxRow, new AutoFitterOptions { OnlyAuto = onlyAuto });
        public void AutoFitRows(int startRow, int endRow) => AutoFitRows(startRow, endRow, null);

        /// <summary>
        /// Sets each row's height from its content (ClosedXML measures the text). With OnlyAuto,
        /// rows given a height of their own keep it; with IgnoreHidden, hidden rows are skipped.
        /// </summary>
        public void AutoFitRows(int startRow, int endRow, AutoFitterOptions options)
        {
            if (endRow < startRow || endRow < 0) return;
            var used = X.RangeUsed(XLCellsUsedOptions.Contents);
            if (used == null) return;
            int first = Math.Max(startRow + 1, used.RangeAddress.FirstAddress.RowNumber);
            int last = Math.Min(endRow + 1, used.RangeAddress.LastAddress.RowNumber);
            for (int r = first; r <= last; r++)
            {
                var row = X.Row(r);
                if (options != null && options.IgnoreHidden && row.IsHidden) continue;
                if (options != null && options.OnlyAuto && Math.Abs(row.Height - X.RowHeight) > 0.01) continue;
                // This stub refits only rows holding wrapped text or a line break, while
                // Aspose.Cells fits every row in the range to its content.
                if (row.CellsUsed(XLCellsUsedOptions.Contents).Any(c => c.Style.Alignment.WrapText || c.GetString().Contains("\n")))
                    row.AdjustToContents();
            }
        }
    }

    public class PageSetup
    {
        readonly IXLPageSetup _x;
        internal PageSetup(IXLPageSetup x) { _x = x; }

        public PaperSizeType PaperSize { get => (PaperSizeType)(int)_x.PaperSize; set => _x.PaperSize = (XLPaperSize)(int)value; }
        /// <summary>Print resolution in dpi (0 when the file sets none).</summary>
        public int PrintQuality { get => _x.HorizontalDpi; set { _x.HorizontalDpi = value; _x.VerticalDpi = value; } }
        public string PrintArea
        {
            get => string.Join(",", _x.PrintAreas.Select(a => a.RangeAddress.ToString()));
            set { _x.PrintAreas.Clear(); if (!string.IsNullOrEmpty(value)) foreach (var a in value.Split(',')) _x.PrintAreas.Add(a.Trim()); }
        }
        public PageOrientationType Orientation
        {
            get => _x.PageOrientation == XLPageOrientation.Landscape ? PageOrientationType.Landscape : PageOrientationType.Portrait;
            set => _x.PageOrientation = value == PageOrientationType.Landscape ? XLPageOrientation.Landscape : XLPageOrientation.Portrait;
        }
        public int Zoom { get => _x.Scale; set => _x.Scale = value; }
        public int FitToPagesWide { get => _x.PagesWide; set => _x.PagesWide = value; }
        public int FitToPagesTall { get => _x.PagesTall; set => _x.PagesTall = value; }
    }
}
