// Stands in for Aspose.Pdf's page geometry (Page.Rect, Page.Rotate, Rectangle, Rotation), read from
// the page's MediaBox and /Rotate entry through PDFsharp, and for License.SetLicense(string).
namespace Aspose.Pdf
{
    public enum Rotation
    {
        None,
        on90,
        on180,
        on270,
    }

    public class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
        public double Width => URX - LLX;
        public double Height => URY - LLY;
    }

    public partial class Page
    {
        private PdfSharp.Pdf.PdfPage PdfPage => Document.Pdf.Pages[Number - 1];

        /// <summary>The page's MediaBox, unturned.</summary>
        public Rectangle Rect
        {
            get
            {
                var box = PdfPage.MediaBox;
                return new Rectangle(box.X1, box.Y1, box.X2, box.Y2);
            }
        }

        /// <summary>The page's /Rotate entry, in quarter turns clockwise.</summary>
        public Rotation Rotate
        {
            get
            {
                switch (((PdfPage.Rotate % 360) + 360) % 360)
                {
                    case 90: return Rotation.on90;
                    case 180: return Rotation.on180;
                    case 270: return Rotation.on270;
                    default: return Rotation.None;
                }
            }
        }

        public static int RotationToInt(Rotation rotation) => (int)rotation * 90;
    }

    public partial class License
    {
        /// <summary>The product runs unlicensed: applying a licence file does nothing.</summary>
        public void SetLicense(string licenseName)
        {
        }
    }
}

namespace Aspose.Pdf.Devices
{
    using System.IO;

    /// <summary>Stands in for Aspose.Pdf.Devices.Resolution: dots per inch across and down.</summary>
    public class Resolution
    {
        public Resolution(int value)
            : this(value, value)
        {
        }

        public Resolution(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }
    }

    /// <summary>A png device that draws each page at a given pixel size.</summary>
    public partial class PngDevice
    {
        private readonly string sizeOptions = "";

        public PngDevice()
        {
        }

        /// <summary>
        /// Pages are drawn to width x height pixels; pdftoppm derives the rendering resolution from
        /// that size, so resolution does not change the result.
        /// </summary>
        public PngDevice(int width, int height, Resolution resolution)
        {
            sizeOptions = $" -scale-to-x {width} -scale-to-y {height}";
        }

        public void Process(Page page, Stream output)
            => RenderPage(page, "png" + sizeOptions, file =>
            {
                using (var input = File.OpenRead(file))
                    input.CopyTo(output);
            });
    }
}
