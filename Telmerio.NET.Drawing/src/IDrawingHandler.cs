/*
 * Declares the COM-visible contract for the drawing handler and the color modes it accepts. The
 * fixed GUIDs give COM clients stable identities, and the interface is exposed as IUnknown-based,
 * so callers bind through its vtable rather than IDispatch.
 */
using System.Drawing;
using System.Runtime.InteropServices;

namespace Telmerio.NET.Drawing
{
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
        [Guid("1817150D-49C1-43D0-9456-E6C182E54655")]
        public interface IDrawingHandler
        {
                bool PdfToImageConverter(string Source, string Output, bool isTiffMultiPage);
                bool ImageHandler(string Source, string Output, int CompressionPercentage, ColorMode CMode);
        }

        [ComVisible(true)]
        [Guid("1A86E665-9D64-4599-A4EB-EB5D3F3FF986")]
        public enum ColorMode
        {
                Color,
                Greyscale,
                BlackAndWhite
        }
}
