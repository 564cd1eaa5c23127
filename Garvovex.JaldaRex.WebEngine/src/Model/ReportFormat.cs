/*
 * Lists the fourteen output formats a report can take, covering document, spreadsheet, slide,
 * markup and image types.
 */
using System.Net.Http.Headers;
namespace Garvovex.JaldaRex.WebEngine.Model
{
    public enum ReportFormat
    {
        PDF,
        DOC,
        DOCX,
        XLS,
        XLSX,
        PPT,
        PPTX,
        HTML,
        HTM,
        GIF,
        JPEG,
        PNG,
        TIFF,
        XML
    }
}
