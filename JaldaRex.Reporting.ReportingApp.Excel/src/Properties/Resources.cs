namespace JaldaRex.Reporting.ReportingApp.Excel.Properties
{
    /// <summary>
    /// The display names the Excel app registers for its formats.
    /// </summary>
    internal class Resources
    {
        internal static string APP_Name => "Excel";

        internal static string APP_SortName => "EXCEL";

        internal static string XLS_Name => "Excel 97-2003 Workbook (*.xls)";

        internal static string XLSM_Name => "Excel Workbook Macro Enabled (*.xlsm)";

        internal static string XLSX_Name => "Excel Workbook (*.xlsx)";
    }
}
