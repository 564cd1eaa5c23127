/*
 * Exercises DrawingHandler's PDF-to-image conversion and its colour conversion of bitmaps, all
 * inside a temp folder made by the constructor and deleted with its contents by Dispose. MakePdf
 * draws test pages with PdfSharp, and the tests check output size, pixel colours, file naming per
 * page and which extensions are refused. Pages are 144 x 72 points with a 72 x 36 point red block,
 * so at 150 dpi a page becomes 300 x 150 pixels with red covering the top-left 150 x 75.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using Xunit;

namespace Telmerio.NET.Drawing.Tests
{
    public class DrawingHandlerTests : IDisposable
    {
        /// <summary>
        /// A GUID in the folder name keeps tests running in parallel from sharing files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "telmerio-drawing-" + Guid.NewGuid().ToString("N"));

        public DrawingHandlerTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        // Pages of 144 x 72 points (2 x 1 inch), a red block in the top left quarter.
        private string MakePdf(int pages)
        {
            var document = new PdfDocument();
            for (var i = 0; i < pages; i++)
            {
                var page = document.AddPage();
                page.Width = XUnit.FromPoint(144);
                page.Height = XUnit.FromPoint(72);
                using (var graphics = XGraphics.FromPdfPage(page))
                    graphics.DrawRectangle(XBrushes.Red, 0, 0, 72, 36);
            }
            // Every call writes the same name, so each test calls MakePdf once; the file listing
            // below skips this name.
            var path = Path.Combine(folder, "source.pdf");
            document.Save(path);
            return path;
        }

        [Fact]
        public void OnePagePdfBecomesPngOfThePageSize()
        {
            var output = Path.Combine(folder, "page.png");

            Assert.True(new DrawingHandler().PdfToImageConverter(MakePdf(1), output, false));

            using (var image = new Bitmap(output))
            {
                Assert.Equal(ImageFormat.Png.Guid, image.RawFormat.Guid);
                // 144 points is 2 inches and 72 points is 1 inch, so 150 dpi gives 300 x 150
                // pixels.
                Assert.Equal(new Size(300, 150), image.Size); // 150 dpi
                // (10,10) lies inside the red block's 150 x 75 pixels; (250,120) lies outside it
                // on the white page.
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), image.GetPixel(10, 10).ToArgb());
                Assert.Equal(Color.White.ToArgb(), image.GetPixel(250, 120).ToArgb());
            }
        }

        [Fact]
        public void PagesGetNumberedFilesAndUnknownExtensionsAreRefused()
        {
            var handler = new DrawingHandler();
            var source = MakePdf(2);
            string Out(string name) => Path.Combine(folder, name);

            // For JPEG each page gets its own file with a five-digit page suffix even with the
            // flag off.
            Assert.True(handler.PdfToImageConverter(source, Out("r.jpeg"), false));
            // For TIFF the flag picks between one multi-page file (false) and one file per page
            // (true).
            Assert.True(handler.PdfToImageConverter(source, Out("one.tiff"), false));
            Assert.True(handler.PdfToImageConverter(source, Out("m.tiff"), true));
            // An upper-case extension is not recognised: the call returns false and writes
            // nothing, as the listing below shows.
            Assert.False(handler.PdfToImageConverter(source, Out("x.PNG"), false));

            var written = Directory.GetFiles(folder).Select(Path.GetFileName).Where(f => f != "source.pdf").OrderBy(f => f);
            Assert.Equal(new[] { "m-P00001.tiff", "m-P00002.tiff", "one.tiff", "r-P00001.jpeg", "r-P00002.jpeg" }, written);
            using (var tiff = Image.FromFile(Out("one.tiff")))
                Assert.Equal(2, tiff.GetFrameCount(FrameDimension.Page));
        }

        [Fact]
        public void ImageTurnsGreyscaleOrBlackAndWhite()
        {
            var path = Path.Combine(folder, "colours.png");
            // Three pixels: opaque red, half-transparent green and light grey (210) for the
            // threshold check.
            using (var bitmap = new Bitmap(3, 1, PixelFormat.Format32bppArgb))
            {
                bitmap.SetPixel(0, 0, Color.FromArgb(255, 255, 0, 0));
                bitmap.SetPixel(1, 0, Color.FromArgb(128, 0, 255, 0));
                bitmap.SetPixel(2, 0, Color.FromArgb(255, 210, 210, 210));
                bitmap.Save(path, ImageFormat.Png);
            }
            var blackAndWhite = Path.Combine(folder, "bw.png");
            var handler = new DrawingHandler();

            // Black-and-white runs first because the next call overwrites the source in place with
            // its greyscale version.
            Assert.True(handler.ImageHandler(path, blackAndWhite, 0, ColorMode.BlackAndWhite));
            Assert.True(handler.ImageHandler(path, path, 0, ColorMode.Greyscale)); // in place

            using (var grey = new Bitmap(path))
            {
                // Red alone gives about 0.3 × 255 = 76.5, stored as 76 in all three channels.
                Assert.Equal(Color.FromArgb(255, 76, 76, 76), grey.GetPixel(0, 0));
                var halfGreen = grey.GetPixel(1, 0); // alpha kept; 0.59 * 255, give or take GDI+ rounding
                Assert.Equal(128, halfGreen.A);
                Assert.Equal(new[] { halfGreen.R, halfGreen.R }, new[] { halfGreen.G, halfGreen.B });
                Assert.InRange(halfGreen.R, 148, 151);
            }
            using (var bw = new Bitmap(blackAndWhite))
            {
                // Dark red falls below the black-and-white threshold and goes black; grey 210 lies
                // above it and turns white.
                Assert.Equal(Color.Black.ToArgb(), bw.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bw.GetPixel(2, 0).ToArgb());
            }
        }
    }
}
