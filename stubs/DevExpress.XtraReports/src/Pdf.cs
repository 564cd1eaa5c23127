// Stands in for DevExpress XtraPrinting's PDF export (DevExpress.XtraPrinting.Export.Pdf): a built
// report written through PDFsharp as pages of text lines, with its pictures and watermark, and with
// the password and permission settings of PdfExportOptions. Text uses the DejaVu Sans font of the
// machine (Debian fonts-dejavu-core).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DevExpress.XtraPrinting.Emf;
using DevExpress.Data.Utils;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.XtraPrinting.Export.Pdf
{
    /// <summary>Drawing on one PDF page.</summary>
    public class PdfGraphics : IGraphics
    {
        private readonly XGraphics graphics;

        internal PdfGraphics(XGraphics graphics, PrintingSystemBase printingSystem)
        {
            this.graphics = graphics;
            PrintingSystem = printingSystem;
        }

        public PrintingSystemBase PrintingSystem { get; }

        /// <summary>Fills rect with the back colour (unless empty) and draws image into it; rect is in points.</summary>
        public void DrawImage(Image image, RectangleF rect, Color backColor)
        {
            var xrect = new XRect(rect.X, rect.Y, rect.Width, rect.Height);
            if (!backColor.IsEmpty && backColor.A > 0)
                graphics.DrawRectangle(new XSolidBrush(XColor.FromArgb(backColor.A, backColor.R, backColor.G, backColor.B)), xrect);
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                using (var ximage = XImage.FromStream(ms))
                    graphics.DrawImage(ximage, xrect);
            }
        }
    }

    internal sealed class SystemFontResolver : IFontResolver
    {
        private const string FaceName = "DejaVuSans";
        private static readonly string[] Candidates =
        {
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
            @"C:\Windows\Fonts\arial.ttf"
        };

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(FaceName);
        }

        public byte[] GetFont(string faceName)
        {
            var path = Candidates.FirstOrDefault(File.Exists);
            if (path == null)
                throw new FileNotFoundException("No TrueType font for PDF text (install fonts-dejavu-core).");
            return File.ReadAllBytes(path);
        }

        private static readonly object Sync = new object();

        public static void Install()
        {
            lock (Sync)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new SystemFontResolver();
            }
        }
    }

    internal static class PdfWriter
    {
        private const double Margin = 40, FontSize = 10, LineHeight = 14, CellGap = 8;

        /// <summary>
        /// Rows are drawn as plain lines in one 10-point face, with columns as wide as their widest
        /// text, and pictures follow below them; DevExpress's PDF export reproduces the report's
        /// page layout instead. ConvertImagesToJpeg, ImageQuality and EnableScreenReaders are never
        /// read, and every picture goes in from PNG rather than being converted to JPEG.
        /// </summary>
        public static void Write(ReportDocument document, string path, PdfExportOptions options, Watermark watermark)
        {
            SystemFontResolver.Install();
            using (var pdf = new PdfDocument())
            {
                var font = new XFont("DejaVu Sans", FontSize);
                var printingSystem = new PrintingSystemBase();
                PdfPage page = null;
                XGraphics graphics = null;
                double y = 0;

                Action newPage = () =>
                {
                    graphics?.Dispose();
                    page = pdf.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    if (watermark?.Image != null)
                        new PdfGraphics(graphics, printingSystem).DrawImage(watermark.Image,
                            ImageTool.CalculateImageRect(new RectangleF(0, 0, (float)page.Width.Point, (float)page.Height.Point), watermark.Image.Size, ImageSizeMode.ZoomImage), Color.Empty);
                    y = Margin;
                };
                newPage();

                // Columns are as wide as their widest text.
                int columns = document.Rows.Count == 0 ? 0 : document.Rows.Max(r => r.Length);
                var widths = Enumerable.Range(0, columns)
                    .Select(c => document.Rows.Where(r => r.Length > c).Max(r => graphics.MeasureString(r[c].Text, font).Width))
                    .ToArray();

                foreach (var row in document.Rows)
                {
                    if (y + LineHeight > page.Height.Point - Margin)
                        newPage();
                    double x = Margin;
                    for (int c = 0; c < row.Length; c++)
                    {
                        graphics.DrawString(row[c].Text, font, XBrushes.Black, x, y + FontSize);
                        x += widths[c] + CellGap;
                    }
                    y += LineHeight;
                }

                foreach (var image in document.Images)
                {
                    var height = Math.Min(image.Height * 72.0 / 96.0, page.Height.Point - 2 * Margin);
                    if (y + height > page.Height.Point - Margin)
                        newPage();
                    var rect = ImageTool.CalculateImageRect(new RectangleF((float)Margin, (float)y, (float)(page.Width.Point - 2 * Margin), (float)height), image.Size, ImageSizeMode.Squeeze);
                    new PdfGraphics(graphics, printingSystem).DrawImage(image, rect, Color.Empty);
                    y += height + LineHeight;
                }
                graphics.Dispose();

                var security = options.PasswordSecurityOptions;
                if (!string.IsNullOrEmpty(security.OpenPassword) || !string.IsNullOrEmpty(security.PermissionsPassword))
                {
                    var settings = pdf.SecuritySettings;
                    if (!string.IsNullOrEmpty(security.OpenPassword))
                        settings.UserPassword = security.OpenPassword;
                    settings.OwnerPassword = string.IsNullOrEmpty(security.PermissionsPassword) ? security.OpenPassword : security.PermissionsPassword;
                    var permissions = security.PermissionsOptions;
                    settings.PermitPrint = permissions.PrintingPermissions != PrintingPermissions.None;
                    settings.PermitFullQualityPrint = permissions.PrintingPermissions == PrintingPermissions.HighResolution;
                    settings.PermitExtractContent = permissions.EnableCopying;
                    settings.PermitModifyDocument = permissions.ChangingPermissions != ChangingPermissions.None;
                    settings.PermitAssembleDocument = permissions.ChangingPermissions == ChangingPermissions.InsertingDeletingRotating || permissions.ChangingPermissions == ChangingPermissions.AnyExceptExtractingPages;
                    settings.PermitFormsFill = permissions.ChangingPermissions != ChangingPermissions.None && permissions.ChangingPermissions != ChangingPermissions.InsertingDeletingRotating;
                    settings.PermitAnnotations = permissions.ChangingPermissions == ChangingPermissions.CommentingFillingSigning || permissions.ChangingPermissions == ChangingPermissions.AnyExceptExtractingPages;
                }
                pdf.Save(path);
            }
        }
    }
}
