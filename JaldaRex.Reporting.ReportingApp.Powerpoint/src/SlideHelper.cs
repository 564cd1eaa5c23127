using Aspose.Cells;
using System.CodeDom.Compiler;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    /// <summary>
    /// This Class helps to create a new Document and define all ranges correctly.
    /// </summary>
    static class SlideHelper
    {
        /// <summary>
        /// Opens the file with the default region so the values are displayed the same way on every
        /// machine.
        /// </summary>
        internal static Aspose.Cells.Workbook CreateNewWorkbookAndSetRegion(string Filename)
        {
            Aspose.Cells.Workbook workbook = new Aspose.Cells.Workbook(Filename);
            workbook.Settings.Region = CountryCode.Default;
            return workbook;
        }
    }
}
