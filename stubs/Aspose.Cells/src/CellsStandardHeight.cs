// Stands in for Aspose.Cells' Cells.StandardHeight (called by the PowerPoint app): the sheet's
// default row height in points, from ClosedXML.
namespace Aspose.Cells
{
    public partial class Cells
    {
        public double StandardHeight => X.RowHeight;
    }
}
