namespace JaldaRex.Reporting.ReportingApp.Html.Properties
{
    /// <summary>
    /// The display names the Html app registers for its formats and the labels of its tag properties.
    /// </summary>
    internal class Resources
    {
        internal static string APP_Name => "Html";

        internal static string APP_CustomName => "HTML";

        internal static string APP_SortName => "HTML";

        internal static string Html_Extension => "html";

        internal static string HTML_Name => "HTML Document (*.html)";

        internal static string HTM_Name => "HTML Document (*.htm)";

        internal static string ColumnTagShowHeaderLabel => "Show header";

        internal static string ColumnTagShowHeaderTrue => "Show";

        internal static string ColumnTagShowHeaderFalse => "Hide";

        internal static string ColumnTagHtmlEncodeLabel => "HTML encode";
    }
}
