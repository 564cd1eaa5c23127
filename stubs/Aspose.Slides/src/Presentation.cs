// Stands in for Aspose.Slides' Presentation: a PresentationML package (DocumentFormat.OpenXml) held
// in memory. pptx and pptm load and save directly; a binary .ppt is read and written, and pdf and
// html are written, by LibreOffice headless; Print hands the pdf to CUPS (lp); Encrypt writes an
// agile-encrypted package, SetWriteProtection a p:modifyVerifier.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Aspose.Slides.Export;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public enum SourceFormat { Ppt, Pptx, Odp, Pptm, Unknown }

    public class LoadOptions
    {
        public LoadOptions() { }
        public LoadOptions(LoadFormat loadFormat) { LoadFormat = loadFormat; }
        public LoadFormat LoadFormat { get; set; }
    }

    /// <summary>The code runs unlicensed; a licence changes nothing here.</summary>
    public class License
    {
        public void SetLicense(Stream stream) { }
        public void SetLicense(string licenseName) { }
    }

    public class ProtectionManager
    {
        private readonly Presentation presentation;
        internal ProtectionManager(Presentation presentation) { this.presentation = presentation; }

        internal string EncryptionPassword { get; private set; }

        /// <summary>pptx and pptm saves are encrypted with this open password from now on.</summary>
        public void Encrypt(string encryptionPassword) => EncryptionPassword = encryptionPassword;

        /// <summary>Stores the SHA-512 verifier of the write password (p:modifyVerifier).</summary>
        public void SetWriteProtection(string password)
        {
            var pres = presentation.Document.PresentationPart.Presentation;
            foreach (var old in pres.Elements<P.ModificationVerifier>().ToList())
                old.Remove();
            var salt = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            const int spinCount = 100000;
            byte[] hash;
            using (var sha = SHA512.Create())
            {
                hash = sha.ComputeHash(salt.Concat(Encoding.Unicode.GetBytes(password)).ToArray());
                for (int i = 0; i < spinCount; i++)
                    hash = sha.ComputeHash(hash.Concat(BitConverter.GetBytes(i)).ToArray());
            }
            var verifier = new P.ModificationVerifier();
            verifier.SetAttribute(new OpenXmlAttribute("cryptProviderType", "", "rsaAES"));
            verifier.SetAttribute(new OpenXmlAttribute("cryptAlgorithmClass", "", "hash"));
            verifier.SetAttribute(new OpenXmlAttribute("cryptAlgorithmType", "", "typeAny"));
            verifier.SetAttribute(new OpenXmlAttribute("cryptAlgorithmSid", "", "14"));
            verifier.SetAttribute(new OpenXmlAttribute("spinCount", "", spinCount.ToString()));
            verifier.SetAttribute(new OpenXmlAttribute("saltData", "", Convert.ToBase64String(salt)));
            verifier.SetAttribute(new OpenXmlAttribute("hashData", "", Convert.ToBase64String(hash)));
            var ext = pres.GetFirstChild<P.PresentationExtensionList>();
            if (ext != null) pres.InsertBefore(verifier, ext); else pres.AppendChild(verifier);
        }
    }

    public partial class Presentation : IDisposable
    {
        private readonly MemoryStream stream = new MemoryStream();
        internal readonly PresentationDocument Document;

        /// <summary>A new presentation: one master with one custom layout, one empty slide.</summary>
        public Presentation() : this(BlankDeck.Create(), SourceFormat.Pptx) { }

        public Presentation(string file) : this(File.ReadAllBytes(file)) { }

        public Presentation(Stream input) : this(input, null) { }

        /// <summary>
        /// The options are ignored in this stub, unlike Aspose.Slides, which applies its load
        /// options when it opens the presentation.
        /// </summary>
        public Presentation(Stream input, LoadOptions options) : this(ReadAll(input)) { }

        private Presentation(byte[] content) : this(Decode(content, out var format), format) { }

        private Presentation(byte[] package, SourceFormat format)
        {
            stream.Write(package, 0, package.Length);
            stream.Position = 0;
            Document = PresentationDocument.Open(stream, true);
            SourceFormat = format == SourceFormat.Ppt ? format
                : Document.DocumentType == PresentationDocumentType.MacroEnabledPresentation ? SourceFormat.Pptm : SourceFormat.Pptx;
            ProtectionManager = new ProtectionManager(this);
        }

        private static byte[] ReadAll(Stream input)
        {
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>A compound (OLE) file is a binary .ppt: LibreOffice turns it into pptx.</summary>
        private static byte[] Decode(byte[] content, out SourceFormat format)
        {
            // Only the compound-file signature is checked, and any other content is opened as a
            // PresentationML package, so an odp file fails to load in this stub, whereas
            // Aspose.Slides loads odp.
            bool ole = content.Length > 8 && content[0] == 0xD0 && content[1] == 0xCF && content[2] == 0x11 && content[3] == 0xE0;
            format = ole ? SourceFormat.Ppt : SourceFormat.Pptx;
            return ole ? Office.Convert(content, "ppt", "pptx", "pptx") : content;
        }

        public SourceFormat SourceFormat { get; }
        public ProtectionManager ProtectionManager { get; }
        public SlideCollection Slides => new SlideCollection(this);
        public LayoutSlideCollection LayoutSlides => new LayoutSlideCollection(this);
        public ImageCollection Images { get; } = new ImageCollection();

        public int FirstSlideNumber
        {
            get => Document.PresentationPart.Presentation.FirstSlideNum?.Value ?? 1;
            set => Document.PresentationPart.Presentation.FirstSlideNum = value;
        }

        public void Save(string fname, SaveFormat format) => Save(fname, format, null);

        public void Save(string fname, SaveFormat format, ISaveOptions options)
        {
            var bytes = Render(format, options);
            File.WriteAllBytes(fname, bytes);
        }

        public void Save(Stream stream, SaveFormat format)
        {
            var bytes = Render(format, null);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Prints through CUPS: the presentation as pdf to the named printer (the default one when empty).</summary>
        public void Print(string printerName)
        {
            var file = Path.Combine(Path.GetTempPath(), "slides-print-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(file, Render(SaveFormat.Pdf, null));
            try
            {
                Office.Run(Office.Lp, (string.IsNullOrEmpty(printerName) ? "" : "-d " + Office.Quote(printerName) + " ") + Office.Quote(file));
            }
            finally { File.Delete(file); }
        }

        private byte[] Render(SaveFormat format, ISaveOptions options)
        {
            switch (format)
            {
                case SaveFormat.Pptx:
                case SaveFormat.Pptm:
                    var package = Package(format == SaveFormat.Pptm);
                    return ProtectionManager.EncryptionPassword == null ? package : AgileEncryption.Encrypt(package, ProtectionManager.EncryptionPassword);
                case SaveFormat.Pdf:
                    return Office.Convert(Package(false), "pptx", "pdf", Office.PdfFilter(options as PdfOptions));
                case SaveFormat.Ppt:
                    return Office.Convert(Package(false), "pptx", "ppt", "ppt");
                case SaveFormat.Html:
                    return Office.Convert(Package(false), "pptx", "html", "html");
                // Any other save format throws in this stub, whereas Aspose.Slides also saves
                // formats such as odp, xps and tiff.
                default:
                    throw new NotSupportedException("Saving as " + format + " is not supported.");
            }
        }

        /// <summary>The package as it stands, as a presentation or a macro-enabled presentation.</summary>
        private byte[] Package(bool macroEnabled)
        {
            Document.Save();
            using (var ms = new MemoryStream())
            {
                using (var copy = (PresentationDocument)Document.Clone(ms, true))
                {
                    var type = macroEnabled ? PresentationDocumentType.MacroEnabledPresentation : PresentationDocumentType.Presentation;
                    if (copy.DocumentType != type)
                        copy.ChangeDocumentType(type);
                }
                return ms.ToArray();
            }
        }

        public void Dispose() => Document.Dispose();
    }
}
