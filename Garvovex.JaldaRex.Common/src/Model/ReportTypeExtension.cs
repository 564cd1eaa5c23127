/*
 * Converts between report types and file extension strings: ToNsqString gives one extension per
 * type, FromString accepts several spellings per type, and GetReportTypes lists the enum names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Common.Model
{
    public static class ReportTypeExtension
    {
        /// <summary>
        /// Each returned string is one that FromString accepts, so ToNsqString followed by
        /// FromString gives back the same type; unlisted values throw.
        /// </summary>
        public static string ToNsqString(this ReportTypeId type)
        {
            switch (type)
            {
                case ReportTypeId.Excel:
                    return "xlsx";
                case ReportTypeId.Html:
                    return "html";
                case ReportTypeId.PowerPoint:
                    return "pptx";
                case ReportTypeId.GarvovexEntity:
                    return "something";
                case ReportTypeId.Word:
                    return "docx";
                case ReportTypeId.PixelPerfect:
                    return "npx";
                default:
                    throw new ArgumentException("Unsupported report type");
            }
        }

        public static ReportTypeId FromString(string value)
        {
            // Lowercases the value and strips every dot, so ".XLSM" becomes "xlsm" and maps to
            // Excel; a null value throws before the switch.
            switch (value.ToLowerInvariant().Replace(".", ""))
            {
                case "xls":
                case "xlsm":
                case "xlsx":
                    return ReportTypeId.Excel;
                case "htm":
                case "html":
                    return ReportTypeId.Html;
                case "ppt":
                case "pptm":
                case "pptx":
                    return ReportTypeId.PowerPoint;
                case "something":
                    return ReportTypeId.GarvovexEntity;
                case "doc":
                case "docm":
                case "docx":
                    return ReportTypeId.Word;
                case "npx":
                    return ReportTypeId.PixelPerfect;
                default:
                    throw new ArgumentException("Unsupported report type");
            }
        }

        /// <summary>
        /// Returns the enum member names, such as "Excel", not the extension strings used by the
        /// other two methods.
        /// </summary>
        public static List<string> GetReportTypes()
        {
            return Enum.GetNames(typeof (ReportTypeId)).ToList();
        }
    }
}
