// Stands in for DevExpress XtraPrinting (DevExpress.XtraPrinting): the export option classes and
// enums the PixelPerfect app sets, the watermark, and the plain writers that turn a built report (its
// printed rows of bound values) into csv, text, html, mht, rtf, xls/xlsx (NPOI) and pdf (PDFsharp)
// files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace DevExpress.XtraPrinting
{
    public enum HtmlExportMode { SingleFile, SingleFilePageByPage, DifferentFiles }

    public enum ImageExportMode { SingleFile, SingleFilePageByPage, DifferentFiles }

    public enum PdfJpegImageQuality { Lowest, Low, Medium, High, Highest }

    public enum ChangingPermissions { None, InsertingDeletingRotating, FillingSigning, CommentingFillingSigning, AnyExceptExtractingPages }

    public enum PrintingPermissions { None, LowResolution, HighResolution }

    public enum ImageSizeMode { Normal, StretchImage, ZoomImage, CenterImage, AutoSize, Squeeze, Tile }

    public class Watermark
    {
        /// <summary>
        /// Only an image; the DevExpress watermark also carries text with its font, direction and
        /// placement settings, which this stub lacks.
        /// </summary>
        public Image Image { get; set; }
    }

    public class HtmlExportOptions
    {
        public bool EmbedImagesInHTML { get; set; }
        public HtmlExportMode ExportMode { get; set; } = HtmlExportMode.SingleFile;
        public int PageBorderWidth { get; set; } = 1;
    }

    public class ImageExportOptions
    {
        public ImageFormat Format { get; set; } = ImageFormat.Png;
        public ImageExportMode ExportMode { get; set; } = ImageExportMode.SingleFile;
        public int Resolution { get; set; } = 96;
    }

    public class CsvExportOptions
    {
        public string Separator { get; set; } = ",";
    }

    public class PermissionsOptions
    {
        public ChangingPermissions ChangingPermissions { get; set; } = ChangingPermissions.AnyExceptExtractingPages;
        public bool EnableCopying { get; set; } = true;
        public PrintingPermissions PrintingPermissions { get; set; } = PrintingPermissions.HighResolution;
        public bool EnableScreenReaders { get; set; } = true;
    }

    public class PdfPasswordSecurityOptions
    {
        public string OpenPassword { get; set; } = "";
        public string PermissionsPassword { get; set; } = "";
        public PermissionsOptions PermissionsOptions { get; } = new PermissionsOptions();
    }

    public class PdfExportOptions
    {
        public bool ConvertImagesToJpeg { get; set; } = true;
        public PdfJpegImageQuality ImageQuality { get; set; } = PdfJpegImageQuality.Highest;
        public PdfPasswordSecurityOptions PasswordSecurityOptions { get; } = new PdfPasswordSecurityOptions();
    }

    public class ExportOptions
    {
        /// <summary>
        /// Only the html, image, csv and pdf settings; the DevExpress ExportOptions also holds
        /// settings for xls, xlsx, rtf, text, mht and other formats.
        /// </summary>
        public HtmlExportOptions Html { get; } = new HtmlExportOptions();
        public ImageExportOptions Image { get; } = new ImageExportOptions();
        public CsvExportOptions Csv { get; } = new CsvExportOptions();
        public PdfExportOptions Pdf { get; } = new PdfExportOptions();
    }

    /// <summary>A printed value: the bound value and its text.</summary>
    internal sealed class ReportCell
    {
        public ReportCell(object value, string text)
        {
            Value = value;
            Text = text ?? "";
        }

        public object Value { get; }
        public string Text { get; }
    }

    /// <summary>A built report: its printed rows in order, and the pictures it shows.</summary>
    internal sealed class ReportDocument
    {
        public List<ReportCell[]> Rows { get; } = new List<ReportCell[]>();
        public List<Image> Images { get; } = new List<Image>();

        public IEnumerable<string> Lines(string separator)
        {
            return Rows.Select(r => string.Join(separator, r.Select(c => c.Text)));
        }
    }

    internal static class DocumentWriters
    {
        /// <summary>Fields holding the separator, a quote or a line break are quoted, quotes doubled.</summary>
        public static void WriteCsv(ReportDocument document, string path, CsvExportOptions options)
        {
            var separator = string.IsNullOrEmpty(options.Separator) ? "," : options.Separator;
            var lines = document.Rows.Select(r => string.Join(separator, r.Select(c =>
                c.Text.Contains(separator) || c.Text.Contains("\"") || c.Text.Contains("\n") || c.Text.Contains("\r")
                    ? "\"" + c.Text.Replace("\"", "\"\"") + "\""
                    : c.Text)));
            File.WriteAllLines(path, lines, new UTF8Encoding(false));
        }

        public static void WriteText(ReportDocument document, string path)
        {
            File.WriteAllLines(path, document.Lines("\t"), new UTF8Encoding(false));
        }

        private static string ImageData(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// ExportMode is ignored, so the output is always one file, unlike DevExpress, where
        /// DifferentFiles writes a file per page. When EmbedImagesInHTML is false, pictures and the
        /// watermark are left out entirely rather than saved as separate image files.
        /// </summary>
        private static string Html(ReportDocument document, HtmlExportOptions options, Watermark watermark)
        {
            var html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.AppendLine("<html><head><meta charset=\"utf-8\"/></head>");
            var background = watermark?.Image != null && options.EmbedImagesInHTML ? " style=\"background-image:url('" + ImageData(watermark.Image) + "')\"" : "";
            html.AppendLine("<body" + background + ">");
            html.AppendLine("<table border=\"" + options.PageBorderWidth.ToString(CultureInfo.InvariantCulture) + "\">");
            foreach (var row in document.Rows)
                html.AppendLine("<tr>" + string.Concat(row.Select(c => "<td>" + WebUtility.HtmlEncode(c.Text) + "</td>")) + "</tr>");
            html.AppendLine("</table>");
            if (options.EmbedImagesInHTML)
                foreach (var image in document.Images)
                    html.AppendLine("<img src=\"" + ImageData(image) + "\"/>");
            html.AppendLine("</body></html>");
            return html.ToString();
        }

        public static void WriteHtml(ReportDocument document, string path, HtmlExportOptions options, Watermark watermark)
        {
            File.WriteAllText(path, Html(document, options, watermark), new UTF8Encoding(false));
        }

        /// <summary>A single-part MIME archive holding the html.</summary>
        public static void WriteMht(ReportDocument document, string path, HtmlExportOptions options, Watermark watermark)
        {
            // The result is one base64 text/html part with its pictures inlined as data URIs,
            // instead of the multipart archive with separate image parts that DevExpress writes.
            var html = Html(document, new HtmlExportOptions { EmbedImagesInHTML = true, ExportMode = options.ExportMode, PageBorderWidth = options.PageBorderWidth }, watermark);
            var mht = new StringBuilder();
            mht.Append("MIME-Version: 1.0\r\n");
            mht.Append("Content-Type: text/html; charset=\"utf-8\"\r\n");
            mht.Append("Content-Transfer-Encoding: base64\r\n\r\n");
            var encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(html));
            for (int i = 0; i < encoded.Length; i += 76)
                mht.Append(encoded.Substring(i, Math.Min(76, encoded.Length - i))).Append("\r\n");
            File.WriteAllText(path, mht.ToString(), Encoding.ASCII);
        }

        private static string RtfEscape(string text)
        {
            var rtf = new StringBuilder();
            foreach (var ch in text)
            {
                if (ch == '\\' || ch == '{' || ch == '}')
                    rtf.Append('\\').Append(ch);
                else if (ch > 127)
                    rtf.Append("\\u").Append(((int)(short)ch).ToString(CultureInfo.InvariantCulture)).Append('?');
                else if (ch == '\n')
                    rtf.Append("\\line ");
                else if (ch != '\r')
                    rtf.Append(ch);
            }
            return rtf.ToString();
        }

        public static void WriteRtf(ReportDocument document, string path)
        {
            var rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Arial;}}\\f0\\fs20\r\n");
            foreach (var row in document.Rows)
                rtf.Append(string.Join("\\tab ", row.Select(c => RtfEscape(c.Text)))).Append("\\par\r\n");
            rtf.Append("}");
            File.WriteAllText(path, rtf.ToString(), Encoding.ASCII);
        }

        /// <summary>One sheet, one spreadsheet row per printed row; numbers and dates keep their type.</summary>
        public static void WriteSpreadsheet(ReportDocument document, string path, bool xlsx)
        {
            NPOI.SS.UserModel.IWorkbook workbook = xlsx ? (NPOI.SS.UserModel.IWorkbook)new NPOI.XSSF.UserModel.XSSFWorkbook() : new NPOI.HSSF.UserModel.HSSFWorkbook();
            var sheet = workbook.CreateSheet("Report");
            for (int r = 0; r < document.Rows.Count; r++)
            {
                var row = sheet.CreateRow(r);
                var cells = document.Rows[r];
                for (int c = 0; c < cells.Length; c++)
                {
                    var cell = row.CreateCell(c);
                    var value = cells[c].Value;
                    if (value is double || value is float || value is int || value is long || value is decimal || value is short)
                        cell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    else if (value is bool)
                        cell.SetCellValue((bool)value);
                    else
                        cell.SetCellValue(cells[c].Text);
                }
            }
            using (var file = File.Create(path))
                workbook.Write(file, false);
        }

        public static void WritePdf(ReportDocument document, string path, PdfExportOptions options, Watermark watermark)
        {
            Export.Pdf.PdfWriter.Write(document, path, options, watermark);
        }
    }
}
