// Stands in for Aspose.Words.Saving: the save options 028 sets (format, passwords, pdf image
// compression, html resource folders). Document.Save reads them; LibreOffice does the conversion.
namespace Aspose.Words.Saving
{
    public enum PdfImageCompression { Auto, Jpeg }

    public abstract class SaveOptions
    {
        public virtual SaveFormat SaveFormat { get; set; }

        public static SaveOptions CreateSaveOptions(SaveFormat saveFormat)
        {
            switch (saveFormat)
            {
                case SaveFormat.Doc: case SaveFormat.Dot: return new DocSaveOptions { SaveFormat = saveFormat };
                case SaveFormat.Pdf: return new PdfSaveOptions();
                case SaveFormat.Html: return new HtmlSaveOptions();
                case SaveFormat.Docx: case SaveFormat.Docm: case SaveFormat.Dotx: case SaveFormat.Dotm: return new OoxmlSaveOptions { SaveFormat = saveFormat };
                default: return new PlainSaveOptions { SaveFormat = saveFormat };
            }
        }

        private class PlainSaveOptions : SaveOptions { }
    }

    public class DocSaveOptions : SaveOptions
    {
        public DocSaveOptions() { SaveFormat = SaveFormat.Doc; }
        /// <summary>The password that opens the .doc file.</summary>
        public string Password { get; set; }
    }

    public class OoxmlSaveOptions : SaveOptions
    {
        public OoxmlSaveOptions() { SaveFormat = SaveFormat.Docx; }
        /// <summary>The password that opens the file (the package is encrypted).</summary>
        public string Password { get; set; }
    }

    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlSaveOptions() { SaveFormat = SaveFormat.Html; }
        public bool ExportFontResources { get; set; }
        public string TempFolder { get; set; }
        /// <summary>The folder, relative to the current directory, that takes the pictures of the page.</summary>
        public string ImagesFolder { get; set; }
        public string FontsFolder { get; set; }
    }

    public class PdfSaveOptions : SaveOptions
    {
        public PdfSaveOptions() { SaveFormat = SaveFormat.Pdf; }
        public int BookmarksOutlineLevel { get; set; }
        public PdfImageCompression ImageCompression { get; set; }
        public int JpegQuality { get; set; } = 95;
        public bool UseHighQualityRendering { get; set; }
        public DownsampleOptions DownsampleOptions { get; } = new DownsampleOptions();
    }

    public class DownsampleOptions
    {
        public bool DownsampleImages { get; set; } = true;
    }
}
