using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Html
{
    /// <summary>
    /// Provides Reporting application registration and license stamping.
    /// </summary>
    public class ModuleInitializer
    {
        /// <summary>
        /// Runs once per type, before Run or any other static member is used, so the licence is set
        /// before any export takes place.
        /// </summary>
        static ModuleInitializer()
        {
            // We must license Aspose for open-xml export to work
            var asposeLicense = new Aspose.Cells.License();
            Licenses.LicenseManager.LoadAsposeLicense(licenseStream =>
            {
                // When no licence stream is supplied, nothing is set and the spreadsheet component
                // runs unlicensed.
                if (licenseStream == null)
                {
                    return;
                }

                asposeLicense.SetLicense(licenseStream);
            });
        }

        /// <summary>
        /// Registers the HTML Reporting application, and other required components.
        /// This method is required since the host uses it when loading the 
        /// application.
        /// </summary>
        /// <param name="app">
        /// The application object obtained from the host so that
        /// the reporting app can get access to the core services of the host.
        /// </param>
        public static void Run(App app)
        {
            // Instantiate the application and get the reporting service
            var reportingApp = new HtmlApp.HtmlApp(app);
            // The registered instance is the one the files read their temporary path from.
            Commons.Constants.ReportingApp = reportingApp;
            var reporting = app.GetReporting();

            // Register the app with the reporting service
            reporting.RegisterApp(reportingApp);

            // Register custom HTML file format
            reporting.RegisterFileFormatEx(new File.HtmlFormatHTML(), true);

            // Register additional templates for each format type
            foreach (var fileformat in Commons.Constants.MustRegisterFormats)
            {
                // Each format is registered with an empty template name and false as the final
                // flag.
                reporting.RegisterFileFormat(fileformat, "", false);
            }

            // Register output format information so the report distribution
            // GUI can allow the user to select these formats.
            foreach (var ffi in Commons.Constants.SelectFormats)
            {
                // Registers only the information about each output choice, so it can be picked in
                // distribution.
                reporting.RegisterFileFormatInfo(ffi, false);
            }
        }
    }
}
