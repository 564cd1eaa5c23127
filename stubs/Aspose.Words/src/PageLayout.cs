// Stands in for Aspose.Words' page layout and page rendering: the document is laid out by
// LibreOffice (saved as pdf, see Office.cs), then measured and drawn page by page by poppler
// (PdfPages.cs). The layout is made once per document, on first use.
using System.Drawing;
using System.IO;
using Aspose.Words.Rendering;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public partial class Document
    {
        private byte[] layout;

        private byte[] Layout
        {
            get
            {
                if (layout == null)
                {
                    using (var pdf = new MemoryStream())
                    {
                        Save(pdf, SaveFormat.Pdf);
                        layout = pdf.ToArray();
                    }
                }
                return layout;
            }
        }

        public int PageCount => PdfPages.Count(Layout);

        /// <summary>The size of page pageIndex (0-based) in points.</summary>
        public PageInfo GetPageInfo(int pageIndex)
        {
            var size = PdfPages.Size(Layout, pageIndex + 1);
            return new PageInfo(size.Width, size.Height);
        }

        /// <summary>The document's background colour (w:background); Color.Empty when none is set.</summary>
        public Color PageColor
        {
            get
            {
                using (var doc = WordprocessingDocument.Open(new MemoryStream(SaveDocx(null)), false))
                {
                    var color = doc.MainDocumentPart?.Document?.GetFirstChild<W.DocumentBackground>()?.Color?.Value;
                    if (string.IsNullOrEmpty(color) || color == "auto" || color.Length != 6)
                        return Color.Empty;
                    return Color.FromArgb(255, System.Convert.ToInt32(color.Substring(0, 2), 16),
                        System.Convert.ToInt32(color.Substring(2, 2), 16), System.Convert.ToInt32(color.Substring(4, 2), 16));
                }
            }
        }

        /// <summary>Draws page pageIndex (0-based) into the rectangle x, y, width, height of graphics.</summary>
        public float RenderToSize(int pageIndex, Graphics graphics, float x, float y, float width, float height)
        {
            var png = PdfPages.Png(Layout, pageIndex + 1, $"-scale-to-x {(int)width} -scale-to-y {(int)height}");
            using (var image = Image.FromStream(new MemoryStream(png)))
                graphics.DrawImage(image, x, y, width, height);
            return width / GetPageInfo(pageIndex).WidthInPoints;
        }
    }

    public partial class License
    {
        /// <summary>Nothing to license: the replacement runs the same with or without a licence file.</summary>
        public void SetLicense(string licenseName) { }
    }
}
