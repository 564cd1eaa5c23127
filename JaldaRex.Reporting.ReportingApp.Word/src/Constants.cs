/*
 * Shared constants for the Word module: the tag names, a pattern for finding tags, and the file
 * extensions it accepts as templates and produces as output.
 */
using System.Collections.Generic;

namespace JaldaRex.Reporting.ReportingApp.Word
{
	internal static class Constants
	{
		private const string OutputFormatPrint = "print";

		internal const string TagSearchRegEx = @"<(?:.*?(?:>>)*)*>";

		internal const string AppName = @"Excel";

		internal const string ColumnTag = "ExcelColumnTag";
		internal const string ColumnTagShowHeader = "ExcelColumnTag.ShowHeader";

		internal const string TableTag = "ExcelTableTag";
		internal const string TableTagWrapText = "ExcelTableTag.WrapText";

		internal const string ImageTag = "ExcelImageTag";
		internal const string ImageTagStretchAction = "ExcelImageTag.StretchAction";

		internal const int PointsPerInch = 72;

		/// <summary>
		/// The extensions are lowercase with a leading dot, which matches what
		/// WordApp.CanOpenExtension compares after lowercasing.
		/// </summary>
		internal static List<string> SupportedTemplateFormats = new List<string> { ".doc", ".docx", ".docm" };
		/// <summary>
		/// The print target appears here as the pseudo-extension ".print".
		/// </summary>
		internal static List<string> SupportedOutputFormats = new List<string> { ".docx", ".doc", ".html", ".pdf", "." + OutputFormatPrint };

		internal static readonly char[] DatasetCharactersToKeep = new char[] { '\f', '\x0E' };
	}
}
