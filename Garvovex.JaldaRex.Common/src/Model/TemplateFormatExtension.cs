/*
 * Converts between template format enum values and their bare extension strings, one string per
 * member, and ToFileExtensionWithDot adds the leading dot for file names. FromString and
 * ToFileExtension are inverses over the twelve listed formats.
 */
using System;

namespace Garvovex.JaldaRex.Common.Model
{
    public static class TemplateFormatExtension
    {
        public static TemplateFormat FromString(string format)
        {
            // Trims whitespace and lowercases, so " DOCX " gives Docx; unlike
            // ReportTypeExtension.FromString it keeps dots, so ".docx" falls to the default.
            switch (format.Trim().ToLowerInvariant())
            {
                case "doc":
                    return TemplateFormat.Doc;
                case "docm":
                    return TemplateFormat.Docm;
                case "docx":
                    return TemplateFormat.Docx;
                case "htm":
                    return TemplateFormat.Htm;
                case "html":
                    return TemplateFormat.Html;
                case "npx":
                    return TemplateFormat.Npx;
                case "ppt":
                    return TemplateFormat.Ppt;
                case "pptm":
                    return TemplateFormat.Pptm;
                case "pptx":
                    return TemplateFormat.Pptx;
                case "xls":
                    return TemplateFormat.Xls;
                case "xlsm":
                    return TemplateFormat.Xlsm;
                case "xlsx":
                    return TemplateFormat.Xlsx;
                // Unknown input throws a plain Exception, not the ArgumentException that
                // ToFileExtension throws.
                default : throw new Exception("Illegal template format");

            }
        }

        public static string ToFileExtensionWithDot(this TemplateFormat format)
        {
            // For example, Xlsm gives ".xlsm"; values outside the switch throw ArgumentException
            // from ToFileExtension.
            return "." + format.ToFileExtension();
        }

        public static string ToFileExtension(this TemplateFormat format)
        {
            // Each case returns the same string that FromString maps back to this member, so any
            // change must be made in both switches together.
            switch (format)
            {
                case TemplateFormat.Doc:
                    return "doc";
                case TemplateFormat.Docm:
                    return "docm";
                case TemplateFormat.Docx:
                    return "docx";
                case TemplateFormat.Htm:
                    return "htm";
                case TemplateFormat.Html:
                    return "html";
                case TemplateFormat.Npx:
                    return "npx";
                case TemplateFormat.Ppt:
                    return "ppt";
                case TemplateFormat.Pptm:
                    return "pptm";
                case TemplateFormat.Pptx:
                    return "pptx";
                case TemplateFormat.Xls:
                    return "xls";
                case TemplateFormat.Xlsm:
                    return "xlsm";
                case TemplateFormat.Xlsx:
                    return "xlsx";
                default:
                    throw new ArgumentException("Unsupported template format");
            }
        }
    }
}
