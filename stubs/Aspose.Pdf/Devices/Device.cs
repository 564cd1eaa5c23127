// Stands in for Aspose.Pdf's rendering devices: pages are rendered by poppler's pdftoppm (Debian
// poppler-utils) at 150 dpi, re-encoded through System.Drawing where pdftoppm has no such output (BMP),
// and TIFF pages joined into one file by tiffcp (Debian libtiff-tools).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Aspose.Pdf.Devices
{
    public abstract class Device
    {
        internal const int Resolution = 150;

        /// <summary>
        /// Renders pages from..to of the document with pdftoppm in the given output mode
        /// ("png", "jpeg", "tiff") and returns the page files in page order, inside a new
        /// temporary folder that the caller deletes.
        /// </summary>
        internal static string[] Render(Document document, int fromPage, int toPage, string mode, out string folder)
        {
            folder = Path.Combine(Path.GetTempPath(), "aspose-pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var source = Path.Combine(folder, "source.pdf");
            File.WriteAllBytes(source, document.Content);

            Run("pdftoppm", $"-{mode} -r {Resolution} -f {fromPage} -l {toPage} \"{source}\" \"{Path.Combine(folder, "page")}\"");
            // pdftoppm names the files page-N, with N zero-padded to the width of the page count.
            return Directory.GetFiles(folder, "page-*")
                            .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f).Substring(5)))
                            .ToArray();
        }

        internal static void Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true,
            };
            using (var process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{program} failed ({process.ExitCode}): {error}");
            }
        }

        internal static void RenderPage(Page page, string mode, Action<string> useFile)
        {
            var files = Render(page.Document, page.Number, page.Number, mode, out var folder);
            try
            {
                if (files.Length != 1)
                    throw new ArgumentOutOfRangeException(nameof(page), $"The document has no page {page.Number}");
                useFile(files[0]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }

    public abstract class ImageDevice : Device
    {
        public abstract void Process(Page page, string outputFileName);
    }

    public partial class PngDevice : ImageDevice
    {
        public override void Process(Page page, string outputFileName)
            => RenderPage(page, "png", file => File.Copy(file, outputFileName, true));
    }

    public class JpegDevice : ImageDevice
    {
        public override void Process(Page page, string outputFileName)
            => RenderPage(page, "jpeg", file => File.Copy(file, outputFileName, true));
    }

    public class BmpDevice : ImageDevice
    {
        public override void Process(Page page, string outputFileName)
            => RenderPage(page, "png", file =>
            {
                using (var image = Image.FromFile(file))
                    image.Save(outputFileName, ImageFormat.Bmp);
            });
    }

    /// <summary>Writes pages into one TIFF file, a frame per page.</summary>
    public class TiffDevice : Device
    {
        public void Process(Document document, string outputFileName)
            => Process(document, 1, document.Pages.Count, outputFileName);

        public void Process(Document document, int fromPage, int toPage, string outputFileName)
        {
            var files = Render(document, fromPage, toPage, "tiff", out var folder);
            try
            {
                Run("tiffcp", string.Join(" ", files.Select(f => $"\"{f}\"")) + $" \"{outputFileName}\"");
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
