/*
 * Converts PDF pages to raster image files through Aspose devices, and re-encodes raster images
 * with System.Drawing, optionally lowering JPEG quality and reducing colors to greyscale or black
 * and white. The PDF path applies the Aspose license through the instance's licenseloaded flag,
 * picks a device from the output extension, and passes it to DeviceHelper.ProcessEx. The image
 * path decodes the source and copies it into a 32-bit ARGB bitmap. It then applies the color pass
 * to that copy, encodes into memory, and only then writes the output file.
 */
using Aspose.Pdf;
using Aspose.Pdf.Devices;
using JaldaRex.Reporting.Licenses;
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Linq;
using System.IO;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;

namespace Telmerio.NET.Drawing
{
        /// <summary>
        /// Drawing handler defines the component logic.
        /// </summary>
        public class DrawingHandler : IDrawingHandler
        {
                /// <summary>
                /// Set only once a license stream has actually been applied. If the callback never
                /// delivers one, the flag stays false and every PDF conversion calls Activate
                /// again.
                /// </summary>
                private bool licenseloaded = false;
                /// <summary>
                /// Creates an instance of the class.
                /// </summary>
                public DrawingHandler()
                {

                }
                private void Activate()
                {
                        License licensePdf = new Aspose.Pdf.License();
                        LicenseManager.LoadAsposeLicense(licenseStream =>
                        {
                                // A null stream applies nothing and leaves licenseloaded false.
                                if (licenseStream == null)
                                        return;

                                licensePdf.SetLicense(licenseStream);
                                // Rewinds the stream after SetLicense has read it, leaving it at
                                // the start for any later reader.
                                licenseStream.Position = 0;

                                licenseloaded = true;
                        });
                }

                /// <summary>
                /// Creates image files from single or multipage PDF file
                /// </summary>
                /// <param name="Source">Input file</param>
                /// <param name="Output">Output file [ex: .png, .jpeg, .bmp, .tiff]</param>
                /// <param name="isTiffMultiPage">If set to true, will process tiff as multipage tiff file</param>
                /// <returns></returns>
                public bool PdfToImageConverter(string Source, string Output, bool isTiffMultiPage)
                {
                        // Activation happens lazily on the first PDF conversion rather than in the
                        // constructor.
                        if (!licenseloaded)
                        {
                                Activate();
                        }

                        // Path.GetExtension keeps the dot and the case, so ".png" matches, but
                        // ".PNG" or ".jpg" falls to default and returns false before the PDF is
                        // opened.
                        string Extension = Path.GetExtension(Output);
                        Device dev;
                        switch (Extension)
                        {
                                case ".png":
                                        dev = new PngDevice();
                                        break;
                                case ".jpeg":
                                        dev = new JpegDevice();
                                        break;
                                case ".bmp":
                                        dev = new BmpDevice();
                                        break;
                                case ".tiff":
                                        dev = new TiffDevice();
                                        break;
                                default:
                                        return false;
                        }
                        // Source is opened only after a device has been chosen. The device and the
                        // multi-page flag then go to ProcessEx, whose result is returned as is.
                        Aspose.Pdf.Document Document = new Document(Source);
                        return DeviceHelper.ProcessEx(dev, Document, Output, isTiffMultiPage);
                }

                /// <summary>
                /// Converts from various image formats to any image format as specified in the parameters, also performs compression on the destination file, wherever required
                /// </summary>
                /// <param name="Source">The source file</param>
                /// <param name="Output">The destination file</param>
                /// <param name="CompressionPercentage">JPEG quality used to reduce the file size</param>
                /// <param name="CMode">The desired color mode</param>
                /// <returns></returns>
                public bool ImageHandler(string Source, string Output, int CompressionPercentage, ColorMode CMode)
                {
                        using (MemoryStream output = new MemoryStream())
                        {
                                ImageFormat Fmt = GetImageFormat(Path.GetExtension(Output));
                                // FromFile keeps Source locked until img is disposed. Encoding
                                // into the memory stream and writing Output only after that lets
                                // Output name the same path as Source.
                                using (Image img = System.Drawing.Image.FromFile(Source))
                                {
                                        int width = img.Width, height = img.Height;
                                        // Redrawing into a fresh 32-bit ARGB bitmap gives the
                                        // color passes a format that SetPixel accepts, even for
                                        // palette-indexed sources such as GIF. It also gives every
                                        // output the same pixel layout.
                                        using (Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
                                        {
                                                using (Graphics gr = Graphics.FromImage(bmp))
                                                {
                                                        gr.DrawImage(img, new System.Drawing.Rectangle(0, 0, width, height), 0, 0, width, height, GraphicsUnit.Pixel);
                                                }
                                                // First throws if no installed encoder has the
                                                // format's GUID. An extension missing from
                                                // GetImageFormat's table leaves Fmt null, and the
                                                // lookup fails here as well.
                                                ImageCodecInfo info = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID.Equals(Fmt.Guid));
                                                EncoderParameters ep = null;
                                                // Quality applies only to JPEG with a value from 1
                                                // to 100; for example, 75 on "photo.jpg" saves at
                                                // quality 75. Any other case leaves ep null, and the
                                                // encoder uses its defaults.
                                                if (CompressionPercentage > 0 && CompressionPercentage <= 100)
                                                {
                                                        if (Fmt == System.Drawing.Imaging.ImageFormat.Jpeg)
                                                        {
                                                                System.Drawing.Imaging.Encoder enc = System.Drawing.Imaging.Encoder.Quality;
                                                                ep = new EncoderParameters(1);
                                                                var eep = new EncoderParameter(enc, (long)CompressionPercentage);
                                                                ep.Param[0] = eep;
                                                        }
                                                }

                                                // ColorMode.Color has no case here, so the bitmap is
                                                // encoded with its colors unchanged.
                                                switch (CMode)
                                                {
                                                        case ColorMode.Greyscale:
                                                                ConvertToGrayScale(bmp);
                                                                break;
                                                        case ColorMode.BlackAndWhite:
                                                                ConvertToBlackAndWhite(bmp);
                                                                break;
                                                }
                                                // The color passes alter only the copied bitmap,
                                                // never the decoded source image.
                                                bmp.Save(output, info, ep);
                                        }
                                }
                                using (FileStream fileOut = new FileStream(Output, FileMode.Create, FileAccess.Write))
                                {
                                        output.WriteTo(fileOut);
                                }
                        }
                        // Returns true whenever no exception escapes, so failures surface as
                        // exceptions rather than as false.
                        return true;
                }

                /// <summary>
                /// Gets the image format based on the file extension.
                /// </summary>
                /// <param name="p">The file extension.</param>
                /// <returns></returns>
                private ImageFormat GetImageFormat(string p)
                {
                        // Matching is exact and case-sensitive on the dotted extension, and both
                        // ".jpg" and ".jpeg" map to JPEG.
                        switch (p)
                        {
                                case ".jpg":
                                        return ImageFormat.Jpeg;
                                case ".jpeg":
                                        return ImageFormat.Jpeg;
                                case ".bmp":
                                        return ImageFormat.Bmp;
                                case ".png":
                                        return ImageFormat.Png;
                                case ".gif":
                                        return ImageFormat.Gif;
                        }
                        return null;
                }

                /// <summary>
                /// Gets the codec dynamically on the basis of image format
                /// </summary>
                /// <param name="format">The Image format</param>
                /// <returns></returns>
                private ImageCodecInfo GetEncoder(ImageFormat format)
                {
                        // Scans the installed decoders for one whose format GUID matches,
                        // returning the first match or null if there is none.
                        ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
                        foreach (ImageCodecInfo codec in codecs)
                        {
                                if (codec.FormatID == format.Guid)
                                {
                                        return codec;
                                }
                        }
                        return null;
                }

                /// <summary>
                /// Converts the image to grayscale
                /// </summary>
                /// <param name="bmp"></param>
                private static void ConvertToGrayScale(Bitmap bmp)
                {
                        // Works pixel by pixel with GetPixel and SetPixel, so the cost grows with
                        // width times height.
                        for (int i = 0; i < bmp.Width; i++)
                        {
                                for (int j = 0; j < bmp.Height; j++)
                                {
                                        var color = bmp.GetPixel(i, j);
                                        // The weights sum to 1.0, so the value stays within
                                        // 0..255. For example, R=200, G=100, B=50 gives 60 + 59 +
                                        // 5.5 = 124.5, which truncates to 124. Alpha is carried
                                        // over unchanged.
                                        int value = (int)(color.R * 0.30 + color.G * 0.59 + color.B * 0.11);
                                        System.Drawing.Color gray = System.Drawing.Color.FromArgb(color.A, value, value, value);
                                        bmp.SetPixel(i, j, gray);
                                }
                        }
                }

                /// <summary>
                /// Converts the image to a black and white version
                /// </summary>
                /// <param name="output"></param>
                private static void ConvertToBlackAndWhite(Bitmap output)
                {
                        for (int x = 0; x < output.Width; x++)
                        {
                                for (int y = 0; y < output.Height; y++)
                                {
                                        Color pixel = output.GetPixel(x, y);
                                        // A plain channel average: (210,190,200) averages 200 and
                                        // turns white, while (199,199,199) turns black.
                                        int grayPoint = (pixel.R + pixel.B + pixel.G) / 3;
                                        // Black and White are opaque, so the original alpha is
                                        // dropped. A pixel left fully transparent by the redraw
                                        // has RGB 0 and turns solid black.
                                        if (grayPoint < 200)
                                                output.SetPixel(x, y, Color.Black);
                                        else
                                                output.SetPixel(x, y, Color.White);
                                }
                        }
                }
        }
}
