// Stands in for Aspose.Slides' presentation format detection: tells a PowerPoint binary file
// (OLE compound file) from a PresentationML package and a macro-enabled one, over
// DocumentFormat.OpenXml.
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;

namespace Aspose.Slides
{
    public enum LoadFormat { Unknown, Ppt, Pptx, Pptm, Ppsx, Ppsm, Potx, Potm, Auto }

    public interface IPresentationInfo
    {
        LoadFormat LoadFormat { get; }
    }

    internal class PresentationInfo : IPresentationInfo
    {
        public PresentationInfo(LoadFormat loadFormat) { LoadFormat = loadFormat; }

        public LoadFormat LoadFormat { get; }
    }

    public class PresentationFactory
    {
        private static readonly byte[] CompoundFileSignature = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };

        public static PresentationFactory Instance { get; } = new PresentationFactory();

        /// <summary>Reads from the stream's current position and puts the position back.</summary>
        public IPresentationInfo GetPresentationInfo(Stream stream)
        {
            var start = stream.Position;
            try
            {
                var head = new byte[8];
                var read = stream.Read(head, 0, head.Length);
                stream.Position = start;
                if (read == head.Length && head.SequenceEqual(CompoundFileSignature))
                    return new PresentationInfo(LoadFormat.Ppt);
                // A zip that is not a PresentationML package, such as an odp file, never gives an
                // Odp result in this stub, unlike Aspose.Slides, which reports that format.
                if (read < 2 || head[0] != (byte)'P' || head[1] != (byte)'K')
                    return new PresentationInfo(LoadFormat.Unknown);

                var copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                using (var presentation = PresentationDocument.Open(copy, false))
                {
                    switch (presentation.DocumentType)
                    {
                        case PresentationDocumentType.Presentation: return new PresentationInfo(LoadFormat.Pptx);
                        case PresentationDocumentType.MacroEnabledPresentation: return new PresentationInfo(LoadFormat.Pptm);
                        case PresentationDocumentType.Slideshow: return new PresentationInfo(LoadFormat.Ppsx);
                        case PresentationDocumentType.MacroEnabledSlideshow: return new PresentationInfo(LoadFormat.Ppsm);
                        case PresentationDocumentType.Template: return new PresentationInfo(LoadFormat.Potx);
                        default: return new PresentationInfo(LoadFormat.Potm);
                    }
                }
            }
            catch (OpenXmlPackageException)
            {
                return new PresentationInfo(LoadFormat.Unknown);
            }
            catch (InvalidDataException)
            {
                return new PresentationInfo(LoadFormat.Unknown);
            }
            finally
            {
                stream.Position = start;
            }
        }
    }
}
