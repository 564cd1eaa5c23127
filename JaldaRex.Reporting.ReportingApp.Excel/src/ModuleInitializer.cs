/*
 * Registers the Excel reporting app and its file formats with the host reporting service. The
 * static constructor runs before Run's first use and applies the Aspose.Cells license when the
 * license manager supplies a stream. Run registers the app, then the XLSX format object, then the
 * plain format names and format descriptions.
 */
using Aspose.Cells;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Licenses;
using JaldaRex.Reporting.ReportingApp.Excel.Commons;
using Garvovex.Cells.Wrapper;

namespace JaldaRex.Reporting.ReportingApp.Excel
{
    public class ModuleInitializer
    {
        static ModuleInitializer()
        {
            License licenseCells = new License();

            LicenseManager.LoadAsposeLicense(licenseStream =>
            {
                if (licenseStream == null)
                {
                    // No stream means no license is set; loading does not fail.
                    return;
                }

                licenseCells.SetLicense(licenseStream);
                // Rewinds the shared stream so later readers can use it again from the start.
                licenseStream.Position = 0;
            });
        }
        public static void Run(App app)
        {

            ExcelApp excelApp = new ExcelApp(app);
            
            Reporting.Interfaces.Reporting report = app.GetReporting();
            report.RegisterApp(excelApp);

            ExcelFormatXLSX xlsx = new ExcelFormatXLSX();
            report.RegisterFileFormatEx(xlsx, true);

            foreach (string fileFormat in ExcelApp.SupportedFormat)
            {
                // Format names are registered with no extra description text.
                report.RegisterFileFormat(fileFormat, "", false);
            }

            foreach (string item in Constants.ExportFormat)
            {
                report.RegisterFileFormat(item, "", false);
            }

            foreach (FileFormatInfo selectFormat in ExcelApp.SelectFormats)
            {
                report.RegisterFileFormatInfo(selectFormat, false);
            }
        }
    }
}
