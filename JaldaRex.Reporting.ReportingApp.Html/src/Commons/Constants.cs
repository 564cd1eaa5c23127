/*
 * Holds the shared settings of the HTML reporting app. These are the extensions it accepts and
 * writes, the two format descriptors it offers, and a settable static reference to an HtmlApp. It
 * also holds marker strings and a helper that turns plain text into HTML while keeping its line
 * breaks. Every member is static, so all callers share one copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using JaldaRex.Reporting.ReportingApp.Html.HtmlApp;
using JaldaRex.Reporting.ReportingApp.Html.Properties;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Html.Commons
{
    public static class  Constants
    {
        public static readonly string[] SupportedTypes = new[] { ".html", ".htm" };

        public static readonly string[] OutputTypes = new[] { ".html", ".htm" };

        /// <summary>
        /// Static and settable from anywhere, so it holds whichever HtmlApp was last assigned. It
        /// stays null until something assigns it.
        /// </summary>
        public static HtmlApp.HtmlApp ReportingApp { get; set; }

        public const string TagInizio = "%%";
        public const string TagFine = "%%";
        public const string TagCarattere = "%";
        public const string ImageFile = "JaldaRex_Image_";
        public const string ImageFileDest = "_Image_";

        /// <summary>
        /// Describes the .html and .htm output formats. Both share the app's short name from
        /// resources and differ only in extension, group and display name.
        /// </summary>
        internal static List<FileFormatInfo> SelectFormats = new List<FileFormatInfo>()
                                                                 {
                                                                     new FileFormatInfo()
                                                                         {
                                                                             CustomShortName = Resources.APP_Name,
                                                                             Extension = ".html",
                                                                             GroupName = Resources.HTML_Name,
                                                                             Kind = FileFormatKind.Output,
                                                                             Name = Resources.HTML_Name
                                                                         },
                                                                     new FileFormatInfo()
                                                                         {
                                                                             CustomShortName = Resources.APP_Name,
                                                                             Extension = ".htm",
                                                                             GroupName = Resources.HTM_Name,
                                                                             Kind = FileFormatKind.Output,
                                                                             Name = Resources.HTM_Name
                                                                         },
                                                                 };

        /// <summary>
        /// ToList builds a separate list from SupportedTypes, so adding to this list does not
        /// change the array.
        /// </summary>
        internal static List<string> MustRegisterFormats = SupportedTypes.ToList();

        /// <summary>
        /// Encodes first and then swaps line breaks, because the other order would escape the
        /// inserted tags into &amp;lt;BR&amp;gt;. For "a&lt;b\r\nc" the text becomes
        /// "a&amp;lt;b\r&lt;BR&gt;c" and then "a&amp;lt;b&lt;BR&gt;c". A lone "\r" is dropped and
        /// gives no break.
        /// </summary>
        public static string HTMLEscapeCarrigeReturn(string sValue)
        {
            var result = HttpUtility.HtmlEncode(sValue);

            result = result.Replace("\n", "<BR>");
            result = result.Replace("\r", "");

            return result;
        }
    }
}
