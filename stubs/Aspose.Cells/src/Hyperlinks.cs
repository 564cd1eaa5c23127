// Stands in for Aspose.Cells' hyperlink collection and workbook disposal, used by the SelneTro
// navigator plug-in (033): hyperlinks are set on the ClosedXML cells.
using System;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public partial class Worksheet
    {
        public HyperlinkCollection Hyperlinks => new HyperlinkCollection(this);
    }

    public class HyperlinkCollection
    {
        private readonly Worksheet _sheet;

        internal HyperlinkCollection(Worksheet sheet) { _sheet = sheet; }

        // Links every cell of the area (0-based first row and column) to the address.
        public int Add(int firstRow, int firstColumn, int totalRows, int totalColumns, string address)
        {
            for (int r = 0; r < totalRows; r++)
                for (int c = 0; c < totalColumns; c++)
                    _sheet.X.Cell(firstRow + r + 1, firstColumn + c + 1).SetHyperlink(new XLHyperlink(address));
            return 0;
        }
    }

    public partial class Workbook : IDisposable
    {
        public void Dispose() => X?.Dispose();
    }
}
