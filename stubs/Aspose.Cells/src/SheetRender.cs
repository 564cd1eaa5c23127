// Stands in for Aspose.Cells.Rendering.SheetRender: one worksheet laid out into pages by LibreOffice
// (the sheet alone, saved as pdf by Office.Convert), the pages measured and drawn by poppler
// (PdfPages.cs, linked from the Aspose.Words stub).
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.IO;

namespace Aspose.Cells.Rendering
{
    public partial class ImageOrPrintOptions
    {
        public SmoothingMode SmoothingMode { get; set; }
        public TextRenderingHint TextRenderingHint { get; set; }
    }

    public class SheetRender
    {
        private readonly ImageOrPrintOptions options;
        private readonly byte[] pdf;

        public SheetRender(Worksheet worksheet, ImageOrPrintOptions options)
        {
            this.options = options;
            pdf = Layout(worksheet);
            PageCount = PdfPages.Count(pdf);
        }

        public int PageCount { get; }

        /// <summary>The size in pixels of page pageIndex (0-based) at the options' resolution.</summary>
        public Size GetPageSize(int pageIndex)
        {
            var points = PdfPages.Size(pdf, pageIndex + 1);
            return new Size((int)(points.Width * options.HorizontalResolution / 72f), (int)(points.Height * options.VerticalResolution / 72f));
        }

        /// <summary>Writes page pageIndex (0-based) as png at the options' resolution, leaving the stream at its start.</summary>
        public void ToImage(int pageIndex, Stream stream)
        {
            var png = PdfPages.Png(pdf, pageIndex + 1, $"-rx {options.HorizontalResolution} -ry {options.VerticalResolution}");
            stream.Write(png, 0, png.Length);
            if (stream.CanSeek)
                stream.Position = 0;
        }

        /// <summary>A copy of the workbook holding only this sheet, converted to pdf.</summary>
        private static byte[] Layout(Worksheet worksheet)
        {
            var book = worksheet.Workbook;
            var index = worksheet.Index;
            byte[] package;
            var password = book.Settings.Password;
            try
            {
                book.Settings.Password = "";
                package = book.SaveOoxml();
            }
            finally { book.Settings.Password = password; }

            var single = new Workbook(new MemoryStream(package));
            for (int i = single.Worksheets.Count - 1; i >= 0; i--)
                if (i != index)
                    single.Worksheets.RemoveAt(i);

            var target = Path.Combine(Path.GetTempPath(), "cells-sheet-" + System.Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                Office.Convert(single, target, SaveFormat.Pdf, null);
                return File.ReadAllBytes(target);
            }
            finally
            {
                if (File.Exists(target))
                    File.Delete(target);
            }
        }
    }
}
