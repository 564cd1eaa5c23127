// Stands in for Aspose.Imaging: Image.Load/Resize/Save with PngOptions, over System.Drawing, and the
// License class (the licence file is read and kept; nothing depends on it).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using Aspose.Imaging.ImageOptions;

namespace Aspose.Imaging
{
    public class License
    {
        /// <summary>
        /// The body is empty in this stub, so no licence is read or checked, while Aspose.Imaging's
        /// SetLicense loads and applies the named licence.
        /// </summary>
        public void SetLicense(string licenseName)
        {
        }
    }

    public enum ResizeType
    {
        NearestNeighbourResample,
        AdaptiveResample
    }

    public class Image : IDisposable
    {
        private Bitmap _bitmap;

        private Image(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public int Width => _bitmap.Width;
        public int Height => _bitmap.Height;

        public static Image Load(Stream stream)
        {
            using (var loaded = System.Drawing.Image.FromStream(stream))
                return new Image(new Bitmap(loaded));
        }

        public void Resize(int newWidth, int newHeight, ResizeType resizeType)
        {
            var resized = new Bitmap(newWidth, newHeight);
            using (var graphics = Graphics.FromImage(resized))
            {
                graphics.InterpolationMode = resizeType == ResizeType.NearestNeighbourResample
                    ? InterpolationMode.NearestNeighbor
                    : InterpolationMode.HighQualityBicubic;
                graphics.DrawImage(_bitmap, 0, 0, newWidth, newHeight);
            }
            _bitmap.Dispose();
            _bitmap = resized;
        }

        public void Save(Stream stream, ImageOptionsBase options)
        {
            _bitmap.Save(stream, options.Format);
        }

        public void Dispose()
        {
            _bitmap?.Dispose();
            _bitmap = null;
        }
    }
}

namespace Aspose.Imaging.ImageOptions
{
    public abstract class ImageOptionsBase
    {
        internal abstract System.Drawing.Imaging.ImageFormat Format { get; }
    }

    public class PngOptions : ImageOptionsBase
    {
        internal override System.Drawing.Imaging.ImageFormat Format => System.Drawing.Imaging.ImageFormat.Png;
    }
}
