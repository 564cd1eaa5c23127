/*
 * Registers the pixel-perfect module with the host reporting service: first the ".npx" report
 * format, whose result is stored in Constants.ReportFormat, then a new ReportingApp stored in
 * Constants.ReportingApp, then every entry of Constants.OutputFormats. Run is the single entry
 * point and must get an App that can return the reporting service.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.PixelPerfect.Support;
using System.Linq;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    public class ModuleInitializer
    {
        public static void Run(App app)
        {
            Interfaces.Reporting reporting = app.GetReporting();
            Constants.ReportFormat = reporting.RegisterFileFormat(".npx", Properties.Resources.PixelPerfect_Name, true);
            Constants.ReportingApp = new ReportingApp(app);
            reporting.RegisterApp(Constants.ReportingApp);

            // register the output formats
            (from format in Constants.OutputFormats
             select format).ToList().ForEach(format => reporting.RegisterFileFormat(format, "", false));
        }
    }
}

/// <summary>
/// Same class in the global namespace; it inherits the static Run, so the initializer is reachable
/// without the namespace.
/// </summary>
public class ModuleInitializer : JaldaRex.Reporting.ReportingApp.PixelPerfect.ModuleInitializer
{
}
