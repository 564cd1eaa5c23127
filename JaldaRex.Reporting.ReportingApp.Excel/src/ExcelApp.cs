/*
 * Plugs Excel workbooks into the reporting host. It decides by file extension which files it can
 * open, creates ExcelFile objects for new and opened files using the App it was built with, and
 * maps an output format's extension to the matching export properties. Deriving from
 * MarshalByRefObject lets callers in another application domain use it through a proxy.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel
{
	using System;
	using System.Collections.Generic;
	using Interfaces;
	using JaldaRex.Reporting.ReportingApp.Excel.Commons;
	using JaldaRex.Reporting.ReportingApp.Excel.Properties;
	using System.IO;
	using System.Linq;

#pragma warning disable CS0436 // Type conflicts with imported type
	public class ExcelApp : MarshalByRefObject, IReportingApp
#pragma warning restore CS0436 // Type conflicts with imported type
	{
		#region Variables
		App ReportingApp;
		#endregion

		#region Public Fields
		/// <summary>
		/// Extensions here carry the leading dot, unlike the ones compared in
		/// GetOutputFormatProperties.
		/// </summary>
		public static List<string> SupportedFormat = new List<string>() { ".xls", ".xlsx", ".xlsm" };

		internal static List<FileFormatInfo> SelectFormats = new List<FileFormatInfo>
		{
			new FileFormatInfo
			{
				CustomShortName = Resources.APP_Name,
				Extension = ".xls",
				GroupName = Resources.XLSX_Name,
				Kind = FileFormatKind.kkAddonAndPublish,
				Name = Resources.XLS_Name
			},
			new FileFormatInfo
			{
				CustomShortName = Resources.APP_Name,
				Extension = ".xlsm",
				GroupName = Resources.XLSX_Name,
				Kind = FileFormatKind.kkAddonAndPublish,
				Name = Resources.XLSM_Name
			},
			new FileFormatInfo
			{
				CustomShortName = Resources.APP_Name,
				Extension = ".xlsx",
				GroupName = Resources.XLSX_Name,
				Kind = FileFormatKind.kkAddonAndPublish,
				Name = Resources.XLSX_Name
			}
		};
		#endregion

		#region Constructors
		public ExcelApp(App RepApp)
		{
			this.ReportingApp = RepApp;
		}
		#endregion

		#region Common Helpers
		public bool CanOpenExtension(string Extension)
		{
			// Lower-casing makes the check case-insensitive as long as Constants.SupportedTypes
			// holds lower-case entries.
			var Ext = Extension.ToLowerInvariant();
			if(Constants.SupportedTypes.Contains(Ext))
				return true;
			return false;
		}
		#endregion
		
		#region IReportingApp interface implementation
		bool IReportingApp.CanOpenFile(string Filename)
		{
			// Path.GetExtension keeps the dot, so "Report.XLSX" is checked as ".xlsx"; a name
			// without an extension gives an empty string.
			return CanOpenExtension(Path.GetExtension(Filename));
		}
		
		public IFileFormatProperties GetOutputFormatProperties(IFileFormat OutputFormat, FileFormatBaseProperties FileFormatBaseProps)
		{
			// Extensions are compared without a dot and case-sensitively; any other value, such as
			// "PDF" or ".xlsx", yields null.
			if (OutputFormat.Extension == "pdf")
				return new Properties.ExcelPdfProperties(FileFormatBaseProps);
			else if (OutputFormat.Extension == "xls" || OutputFormat.Extension == "xlsx" || OutputFormat.Extension == "xlsm")
				return new Properties.ExcelXlsProperties(FileFormatBaseProps);

			return null;
		}

		public static IFileFormatList GetOutputFormatList()
		{
			return new ExcelFormatList(Constants.ExportFormat);
		}

		public IFileFormatList GetOutputFormats(ITemplate Template)
		{
			// The template is ignored, so every template gets the same list.
			return GetOutputFormatList();
		}

		IReportingFile IReportingApp.NewFile() => new ExcelFile(ReportingApp);

		IReportingFile IReportingApp.OpenFile(string Filename)
		{
			return new ExcelFile(Filename, ReportingApp);
		}
		#endregion
	}
}
