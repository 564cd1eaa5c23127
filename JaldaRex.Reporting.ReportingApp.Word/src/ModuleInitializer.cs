/*
 * Sets up the Word reporting module. The static constructor applies one license stream to the
 * Aspose Words, Cells and Pdf libraries, and a null stream leaves all three unlicensed. Run
 * registers the app and a DOCX format with filtering on, then every template and output extension
 * with filtering off.
 */
using Aspose.Words;
using JaldaRex.Reporting.ReportingApp.Word.Base;

namespace JaldaRex.Reporting.ReportingApp.Word
{
	public class ModuleInitializer
	{
		static ModuleInitializer()
		{
			Aspose.Words.License licenseWords = new Aspose.Words.License();
			Aspose.Cells.License licenseCells = new Aspose.Cells.License();
			Aspose.Pdf.License licensePdf = new Aspose.Pdf.License();

			Licenses.LicenseManager.LoadAsposeLicense((licenseStream) =>
			{
				if (licenseStream == null)
					return;

				licenseWords.SetLicense(licenseStream);
				// Each SetLicense call reads the stream, so it is rewound before the next library
				// reads it.
				licenseStream.Position = 0;
				licenseCells.SetLicense(licenseStream);
				licenseStream.Position = 0;
				licensePdf.SetLicense(licenseStream);
			});
		}

		public static void Run(Interfaces.App app)
		{
			var wordApp = new WordApp(app);

			var reporting = app.GetReporting();
			reporting.RegisterApp(wordApp);

			var docxfm = new WordFormatDOCX();
			reporting.RegisterFileFormatEx(docxfm, EnableFilter: true);

			foreach (string extension in Constants.SupportedTemplateFormats)
			{
				reporting.RegisterFileFormat(extension, "", EnableFilter: false);
			}

			// The output formats that GetOutputFormats looks up in the registry.
			foreach (string extension in Constants.SupportedOutputFormats)
			{
				reporting.RegisterFileFormat(extension, "", EnableFilter: false);
			}
		}
	}
}

public class ModuleInitializer : JaldaRex.Reporting.ReportingApp.Word.ModuleInitializer
{
}
