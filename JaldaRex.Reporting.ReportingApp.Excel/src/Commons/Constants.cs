/*
 * Holds the constants the Excel reporting code shares: tag delimiters and tag search patterns,
 * accepted input extensions and export formats, characters a sheet name may not contain, and the
 * row and column limits of each file format. ExcelFormatList collects IFileFormat objects and
 * serves them by position or by extension. The objects are either passed in directly or resolved
 * from extensions through ReportingClass.GetFileFormat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Excel.Commons
{
    public static class Constants
    {
        public const string FindOptionsRegExTagText = "<(?:.*?(?:>>)*)*>";
        public const string FindOptionsGenericTagText = "*<*>*";

        public const string CustomTemplateEntityDeleteRow = "deleterow";

        public const char TAG_LT = '<';
        public const char TAG_GT = '>';
        public const char TAG_END_FORWARDSLASH = '/';

        public static readonly string[] SupportedTypes = { ".xlsx", ".xlsm", ".xlsb", ".xlam", ".xltx", ".xltm", ".xls", ".xla", ".xlt", ".xlm", ".xlw", ".ods", ".csv" };
        public static readonly string[] ExportFormat = { ".xlsx", ".html", ".pdf", ".xls", ".tiff", ".print" };

        public static readonly string[] CustomTemplateEntities = { CustomTemplateEntityDeleteRow };


        public static readonly string[] InvalidSheetNameCharacters = { "/", "\\", "*", "?", "[", "]", ":" };

        /// <summary>
        /// Each call builds a new name from a fresh GUID plus .txt, so the result differs on every
        /// call.
        /// </summary>
        public static string GetGuidFileName() { return $"{ Guid.NewGuid() }.txt"; }

        /// <summary>
        /// Sheet size limits: the xlsx pair equals 2^20 rows and 2^14 columns, and the xls pair
        /// equals 2^16 rows and 2^8 columns.
        /// </summary>
        public const int MaxXlsxRows = 1048576;
        public const int MaxXlsxColumns = 16384;
        public const int MaxXlsRows = 65536;
        public const int MaxXlsColumns = 256;
        public const int _MaxNAreaCells = 500000;
        public const int _MaxMemoryStreamSize = 50000000;
        internal const string _OutputFormatPrint = "print";


        /// <summary>
        /// Pairs an output extension with an untyped properties object; both stay settable after
        /// construction.
        /// </summary>
        public class outputType
        {
            public outputType(string fileformat, object properties)
            {
                Extension = fileformat;
                Properties = properties;
            }

            public string Extension { get; set; }
            public object Properties { get; set; }
        }
    }


    internal sealed class ExcelFormatList : IFileFormatList
    {
        public ExcelFormatList(IEnumerable<IFileFormat> Formats) { InitList(Formats); }

        public ExcelFormatList(IEnumerable<string> Extensions)
        {
            var reporting = new ReportingClass();
            // Extensions that GetFileFormat maps to null are dropped, so Count can be smaller than
            // the number of extensions passed in.
            InitList((from e in Extensions select reporting.GetFileFormat(e)).Where(f => f != null));
        }

        private void InitList(IEnumerable<IFileFormat> Formats)
        {
            foreach (IFileFormat e in Formats)
                Add(e);
        }

        private List<IFileFormat> elements = new List<IFileFormat>();
        private Dictionary<string, IFileFormat> ids = new Dictionary<string, IFileFormat>();
        public int Count => elements.Count;

        /// <summary>
        /// A string argument is looked up as an extension and yields null when absent. Any other
        /// argument is cast to int and indexes the list, so an index out of range or an argument
        /// that is neither int nor string throws.
        /// </summary>
        public IFileFormat this[object IndexOrExtension]
        {
            get
            {
                if (IndexOrExtension is string)
                {
                    if (ids.TryGetValue((string)IndexOrExtension, out var e))
                        return e;

                    return null;
                }

                return elements[(int)IndexOrExtension];
            }
        }

        private void Add(IFileFormat format)
        {
            elements.Add(format);
            // Indexer assignment rather than Dictionary.Add, so a duplicate extension appears
            // twice in elements while the extension lookup returns the later entry.
            ids[format.Extension] = format;
        }
    }
}
