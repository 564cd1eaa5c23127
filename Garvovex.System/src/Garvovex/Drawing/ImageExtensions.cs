using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvovex.Drawing
{
    /// <summary>
    /// Image resampling.
    /// </summary>
    public static class ImageExtensions
    {
        /// <summary>
        /// A new image twice as wide and high, drawn with high-quality interpolation, so that a
        /// later reduction to the target size smooths its edges.
        /// </summary>
        public static Image ReverseAntialias(this Image @this)
        {
            var result = new Bitmap(@this.Width * 2, @this.Height * 2);
            result.SetResolution(@this.HorizontalResolution, @this.VerticalResolution);
            using (var graphics = Graphics.FromImage(result))
            {
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graphics.DrawImage(@this, 0, 0, result.Width, result.Height);
            }
            return result;
        }
    }
}
