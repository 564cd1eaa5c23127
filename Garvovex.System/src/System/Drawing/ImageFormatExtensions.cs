/*
 * Lists the extensions for an image format by splitting the semicolon-separated patterns of the
 * first installed encoder whose FormatID matches the format's Guid. First throws
 * InvalidOperationException when no encoder matches.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;

namespace System.Drawing
{
    public static class ImageFormatExtensions
    {
        public static IReadOnlyCollection<string> ToFileExtensions(this ImageFormat @this)
        {
            var extensions = ImageCodecInfo.GetImageEncoders().First(x => x.FormatID == @this.Guid).FilenameExtension.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            return extensions.Select(ext => ext.Trim(new [] { '*' }).ToLowerInvariant()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        public static string ToMainFileExtension(this ImageFormat @this)
        {
            // Picks the longest entry, so from {.tif,.tiff} it returns .tiff. Ties fall to set
            // order.
            return ToFileExtensions(@this).OrderByDescending(s => s.Length).First();
        }
    }
}
