/*
 * Holds the shared constants of the SelneTro navigator: id prefixes, a cache path, tags, chunks,
 * lists of file extensions per kind of output and custom property names. The prefix strings and
 * property names are built from the char and string constants when the class is first used.
 * AllSimpleFormats merges the extension lists again on every read.
 */
using System.Linq;

namespace Engine.Navigator.SelneTro
{
    public class Constants
    {
        #region ids prefixes

        public const char IdPrefixDelimiter = '\\';
        public const char BookmarkPartialIdPrefix = 'B';
        public const char VariablePartialIdPrefix = 'V';
        public const char FieldPartialIdPrefix = 'F';
        public const char GroupPartialIdPrefix = 'G';
        public const char SheetObjectPartialIdPrefix = 'O';
        public const char SheetPartialIdPrefix = 'S';
        public const char ReportPartialIdPrefix = 'R';
        /// <summary>
        /// Each prefix is its letter followed by the delimiter, so BookmarkIdPrefix is the two
        /// characters B and a single backslash.
        /// </summary>
        public static readonly string BookmarkIdPrefix = BookmarkPartialIdPrefix.ToString() + IdPrefixDelimiter;
        public static readonly string VariableIdPrefix = VariablePartialIdPrefix.ToString() + IdPrefixDelimiter;
        public static readonly string FieldIdPrefix = FieldPartialIdPrefix.ToString() + IdPrefixDelimiter;
        public static readonly string SheetObjectIdPrefix = SheetObjectPartialIdPrefix.ToString() + IdPrefixDelimiter;
        public static readonly string SheetIdPrefix = SheetPartialIdPrefix.ToString() + IdPrefixDelimiter;
        public static readonly string ReportIdPrefix = ReportPartialIdPrefix.ToString() + IdPrefixDelimiter;

        #endregion

        /// <summary>
        /// A relative path with one escaped backslash, giving IxroRa\Cache.
        /// </summary>
        public const string CachePath = "IxroRa\\Cache";
        public const string ExpressionPrefix = "=";

        public static class Tags
        {
            public static readonly string Timestamp = "$timestamp";
            public static readonly string Date = "$date";
            public static readonly string Text = "$text";
            public static readonly string Numeric = "$numeric";
        }

        #region chunks    

        /// <summary>
        /// Every chunk wraps its name as "($Name$)".
        /// </summary>
        public static readonly string DimensionMasterItemChunk = "($DimensionMasterItem$)";
        public static readonly string MeasureMasterItemChunk = "($MeasureMasterItem$)";
        public static readonly string FieldChunk = "($Field$)";
        public static readonly string MeasureChunk = "($Measure$)";

        #endregion

        #region supported formats (w/o visibility toggles)

        /// <summary>
        /// Objects accept ".print" plus four image extensions; the NoPrint list below is the same
        /// set without ".print".
        /// </summary>
        public static readonly string[] SomethingObjectFormats = new[]
        {
            ".print",
            ".png",
            ".jpeg",
            ".bmp",
            ".gif"
        };

        public static readonly string[] SomethingObjectNoPrintFormats = new[]
        {
            ".png",
            ".jpeg",
            ".bmp",
            ".gif"
        };

        /// <summary>
        /// Tables take the object formats plus ".csv", ".skv" and ".tab".
        /// </summary>
        public static readonly string[] SomethingTableFormats = new[]
        {
            ".print",
            ".png",
            ".jpeg",
            ".bmp",
            ".gif",
            ".csv",
            ".skv",
            ".tab"
        };

        public static readonly string[] SomethingReportFormats = new[]
        {
            ".print"
        };

        public static readonly string[] SomethingSheetFormats = new[]
        {
            ".png",
            ".jpeg",
            ".bmp",
            ".gif"
        };

        #endregion

        #region output matrix

        /// <summary>
        /// These output-matrix arrays are not readonly, unlike the lists above, so the fields can
        /// be reassigned at runtime.
        /// </summary>
        public static string[] SomethingReportPrintFormats = new[]
        {
            ".pdf"
        };

        public static string[] SomethingReportImageFormats = new[]
        {
            ".png"
        };

        /// <summary>
        /// An empty array, so no table output format is listed for reports.
        /// </summary>
        public static string[] SomethingReportTableFormats = new string[0];

        #endregion

        /// <summary>
        /// Union keeps the first occurrence of each value and drops repeats, giving .print, .png,
        /// .jpeg, .bmp, .gif, .csv, .skv, .tab in that order. A new array is built on every read,
        /// and the output-matrix lists, such as ".pdf", are not included.
        /// </summary>
        public static string[] AllSimpleFormats
            => SomethingObjectFormats
                .Union(SomethingObjectNoPrintFormats)
                .Union(SomethingTableFormats)
                .Union(SomethingReportFormats)
                .Union(SomethingSheetFormats)
                .ToArray();

        #region custom properties

        /// <summary>
        /// Property names are joined without a separator, for example
        /// "IxroraTableProperties.ShowTotals".
        /// </summary>
        public static readonly string CpIxrora = "Ixrora";
        public static readonly string CpTableProperties = CpIxrora + "TableProperties";
        public static readonly string CpTablePropertiesShowTotals = CpTableProperties + ".ShowTotals";
        public static readonly string CpTablePropertiesCustomRows = CpTableProperties + ".CustomRows";
        /// <summary>
        /// Column property names follow the same pattern, so CpColumnPropertiesGroupField is
        /// "IxroraTableColumnProperties.GroupField".
        /// </summary>
        public static readonly string CpTableColumnProperties = CpIxrora + "TableColumnProperties";
        public static readonly string CpColumnPropertiesGroupField = CpTableColumnProperties + ".GroupField";

        #endregion
    }
}
