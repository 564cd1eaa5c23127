using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Garvovex.Reporting.Common
{
    /// <summary>
    /// Draws the picture put in place of an image whose content is empty: a light box of the asked
    /// size with the message centred in it, as PNG.
    /// </summary>
    public class EmptyContentImageHelper
    {
        public byte[] GetEmptyContentImage(int width, int height, string text)
        {
            if (width <= 0) throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0) throw new ArgumentOutOfRangeException(nameof(height));

            using (var bitmap = new Bitmap(width, height))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.WhiteSmoke);
                using (var pen = new Pen(Color.LightGray))
                    graphics.DrawRectangle(pen, 0, 0, width - 1, height - 1);

                if (!string.IsNullOrEmpty(text))
                {
                    using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(6f, Math.Min(width, height) / 16f), GraphicsUnit.Pixel))
                    using (var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                        graphics.DrawString(text, font, Brushes.DimGray, new RectangleF(0, 0, width, height), format);
                }

                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    return stream.ToArray();
                }
            }
        }
    }
}
