/*
 * Describes the xlsx output format to the host: name, group, kind and short names come from
 * resources, and the icon is an embedded resource handed out as a COM IStream.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel
{
	using Telmerio.NET.DelphiInterop;
	using Interfaces;
	using System.Reflection;

	public class ExcelFormatXLSX : IFileFormatEx2
	{
		public string Extension => "xlsx";

		public string Name => Properties.Resources.XLSX_Name;

		public object GetIconStream()
		{
			// GetManifestResourceStream returns null if this name does not match an embedded
			// resource.
			var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("JaldaRex.Reporting.ReportingApp.Excel.excel.ico");

			// contract with COM/API: always return IStream through Telmerio.NET.DelphiInterop.IStreamExtension.
			return s.AsIStream(true);
		}

		public string GroupName => Properties.Resources.XLSX_Name;

		public bool HasIconStream => true;

		public bool TemplateIsFile => true;

		public FileFormatKind Kind => FileFormatKind.kkAddonAndPublish;

		public string CustomShortName => Properties.Resources.APP_Name;

		public string SortName => Properties.Resources.APP_SortName;
	}
}
