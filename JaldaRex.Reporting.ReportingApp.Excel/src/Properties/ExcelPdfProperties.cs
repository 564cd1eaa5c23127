/*
 * Adds a page range to the XLS properties, reachable only through the custom-pages interface and
 * kept in CustomPages.PageRange for both reads and writes.
 */
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Excel.Properties
{
    class ExcelPdfProperties : ExcelXlsProperties, IFileFormatPropertiesCustomPages
    {
        public ExcelPdfProperties(FileFormatBaseProperties FileFormatBaseProps) : base(FileFormatBaseProps) 
        {
        }

        string IFileFormatPropertiesCustomPages.PageRange 
        { 
            get => CustomPages.PageRange;
            set => CustomPages.PageRange = value;
        }
    }
}
