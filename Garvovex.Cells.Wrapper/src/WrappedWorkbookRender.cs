/*
 * Builds an Aspose WorkbookRender once from the wrapped workbook's underlying Aspose workbook and
 * the given options, and sends it to a printer by name.
 */
using Aspose.Cells;
using Aspose.Cells.Rendering;

namespace Garvovex.Cells.Wrapper
{
    
    public class WrappedWorkbookRender : IWrappedWorkbookRender
    {
        public WorkbookRender AsposeWorkbookRender;

        public WrappedWorkbookRender(Workbook wrappedWorkbook, ImageOrPrintOptions options)
        {
            AsposeWorkbookRender = new Aspose.Cells.Rendering.WorkbookRender(wrappedWorkbook.AsposeWorkbook, options);
        }

        public void ToPrinter(string printerName)
        {
            AsposeWorkbookRender.ToPrinter(printerName);
        }


    }

}
