// Stands in for Aspose.Slides' slide size and slide thumbnails: the size is read from p:sldSz, the
// slides are laid out by LibreOffice (the presentation saved as pdf, hidden slides included so pages
// match slides) and drawn by poppler (PdfPages.cs, linked from the Aspose.Words stub).
using System.Drawing;
using System.IO;

namespace Aspose.Slides
{
    public partial interface ISlide
    {
        Bitmap GetThumbnail(Size imageSize);
    }

    public class SlideSize
    {
        internal SlideSize(SizeF size) => Size = size;

        /// <summary>Width and height in points.</summary>
        public SizeF Size { get; }
    }

    public partial class Presentation
    {
        private const float EmuPerPoint = 12700f;
        private byte[] layout;

        public SlideSize SlideSize
        {
            get
            {
                var size = Document.PresentationPart.Presentation.SlideSize;
                return new SlideSize(new SizeF(size.Cx.Value / EmuPerPoint, size.Cy.Value / EmuPerPoint));
            }
        }

        /// <summary>The presentation as pdf, a page per slide; made once, on first use.</summary>
        internal byte[] Layout
            => layout ?? (layout = Office.Convert(Package(false), "pptx", "pdf",
                "pdf:impress_pdf_Export:{\"ExportHiddenSlides\":{\"type\":\"boolean\",\"value\":\"true\"}}"));
    }

    public partial class Slide
    {
        /// <summary>The slide drawn to imageSize pixels.</summary>
        public Bitmap GetThumbnail(Size imageSize)
        {
            var png = PdfPages.Png(Presentation.Layout, Presentation.Slides.IndexOf(this) + 1,
                $"-scale-to-x {imageSize.Width} -scale-to-y {imageSize.Height}");
            using (var image = Image.FromStream(new MemoryStream(png)))
                return new Bitmap(image);
        }
    }
}
