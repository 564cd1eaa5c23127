namespace System.Drawing
{
    using System.Drawing.Drawing2D;

    /// <summary>
    /// Provides a set of useful and safe extensions for <see cref="Image"/> class.
    /// </summary>
    public static class ImageExtensions
    {
        /// <summary>
        /// Gets DPI of the specified image if can.
        /// </summary>
        /// <returns>
        /// DPI value of null if DPI of specified image cannot be gotten.
        /// </returns>
        public static int? GetDpi(this Image @this)
        {
            // Resolutions are rounded, so for example 95.9 and 96.2 both count as 96 and are
            // treated as equal.
            var vertical = (int)Math.Round(@this.VerticalResolution);
            var horizontal = (int)Math.Round(@this.HorizontalResolution);

            if (vertical != horizontal)
            {
                return null;
            }

            return vertical;
        }
        
        /// <summary>
        /// Returns specified image as is if its horizontal and vertical DPI are equal, otherwise returns a copy rescaled to the smaller of both DPI values.
        /// </summary>
        /// <remarks>
        /// Created bitmap must be disposed after usage.
        /// </remarks>
        public static Image GetDpiNormalizedImage(this Image @this)
        {
            // Equal DPI returns the same instance, so the caller must dispose the result only when
            // it differs from the input.
            if (@this.GetDpi().HasValue)
            {
                return @this;
            }

            var dpi = Math.Min(@this.VerticalResolution, @this.HorizontalResolution);

            // Scales each axis to the smaller DPI while keeping the physical size. For example,
            // 1000 px at 200 DPI becomes 500 px at 100 DPI.
            var width = (int)Math.Round(@this.Width / @this.HorizontalResolution * dpi);
            var height = (int)Math.Round(@this.Height / @this.VerticalResolution * dpi);

            // Graphics.FromImage throws for indexed pixel formats; the catch below disposes the
            // bitmap in that case.
            var bitmap = new Bitmap(width, height, @this.PixelFormat);
            try
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.CompositingQuality = CompositingQuality.HighQuality;
                    graphics.SmoothingMode = SmoothingMode.HighQuality;
                    graphics.DrawImage(@this, new Rectangle(0, 0, width, height));
                }

                // Both resolutions are set to the common DPI, so GetDpi succeeds on the result.
                bitmap.SetResolution(dpi, dpi);

                return bitmap;
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }
    }
}
