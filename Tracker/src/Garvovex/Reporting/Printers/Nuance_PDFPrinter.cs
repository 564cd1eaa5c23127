/*
 * Declares the color modes and a plain settings record for a PDF job: file name, passwords, color
 * mode, optional paper size, quality and resolution.
 */
namespace Garvovex.Reporting.Printers
{
    public enum ColorMode
    {
        cmColor = 0,
        cmGrayScale = 1,
        cmBlackAndWhite = 2,
        Auto = 3
    }

    public struct GarvovexPrinterSettings
    {
        public string FileName;
        public string UserPassword;
        public string OwnerPassword;
        public ColorMode ColorMode;
        public int? PaperWidth;
        public int? PaperHeight;
        public string QualityLevel;
        public int Dpi;
    }
}
