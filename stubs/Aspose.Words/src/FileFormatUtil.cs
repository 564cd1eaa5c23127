// Stands in for Aspose.Words' file format detection: tells a Word binary document (OLE compound
// file) from a WordprocessingML package and a macro-enabled one, over DocumentFormat.OpenXml.
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Aspose.Words
{
    /// <summary>
    /// Only LoadFormat is filled here; Aspose's FileFormatInfo also reports IsEncrypted and
    /// HasDigitalSignature.
    /// </summary>
    public class FileFormatInfo
    {
        internal FileFormatInfo(LoadFormat loadFormat) { LoadFormat = loadFormat; }

        public LoadFormat LoadFormat { get; }
    }

    public static class FileFormatUtil
    {
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        /// <summary>Reads from the stream's current position and puts the position back.</summary>
        public static FileFormatInfo DetectFileFormat(Stream stream)
        {
            var start = stream.Position;
            try
            {
                var head = new byte[8];
                var read = stream.Read(head, 0, head.Length);
                stream.Position = start;
                // Any compound file is reported as Doc here, an encrypted docx included, and text
                // formats such as RTF or HTML give Unknown, where Aspose tells these apart.
                if (read == head.Length && System.Linq.Enumerable.SequenceEqual(head, CompoundFileSignature))
                    return new FileFormatInfo(LoadFormat.Doc);
                if (read < 2 || head[0] != (byte)'P' || head[1] != (byte)'K')
                    return new FileFormatInfo(LoadFormat.Unknown);

                var copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                using (var document = WordprocessingDocument.Open(copy, false))
                {
                    switch (document.DocumentType)
                    {
                        case WordprocessingDocumentType.Document: return new FileFormatInfo(LoadFormat.Docx);
                        case WordprocessingDocumentType.MacroEnabledDocument: return new FileFormatInfo(LoadFormat.Docm);
                        case WordprocessingDocumentType.Template: return new FileFormatInfo(LoadFormat.Dotx);
                        default: return new FileFormatInfo(LoadFormat.Dotm);
                    }
                }
            }
            catch (OpenXmlPackageException)
            {
                return new FileFormatInfo(LoadFormat.Unknown);
            }
            catch (InvalidDataException)
            {
                return new FileFormatInfo(LoadFormat.Unknown);
            }
            finally
            {
                stream.Position = start;
            }
        }
    }
}
