// Stands in for Aspose.Pdf's Document, PageCollection and Page: a PDF loaded from a file or stream,
// encrypted and saved through PDFsharp, its pages rendered by the devices in Aspose.Pdf.Devices.
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf
{
    public class Document
    {
        internal readonly byte[] Content;
        private PdfDocument pdf;

        public Document(string filename)
            : this(File.ReadAllBytes(filename))
        {
        }

        /// <summary>Reads the whole stream, from its start.</summary>
        public Document(Stream input)
        {
            if (input.CanSeek)
                input.Position = 0;
            using (var ms = new MemoryStream())
            {
                input.CopyTo(ms);
                Content = ms.ToArray();
            }
            Pages = new PageCollection(this);
        }

        private Document(byte[] content)
        {
            Content = content;
            Pages = new PageCollection(this);
        }

        internal PdfDocument Pdf
            => pdf ?? (pdf = PdfReader.Open(new MemoryStream(Content), PdfDocumentOpenMode.Modify));

        public PageCollection Pages { get; }

        /// <summary>
        /// Encrypts the document on save: userPassword opens it, ownerPassword gives full rights
        /// (without one, the user password serves as both), permissions are what the user may do
        /// (PDFsharp sets the accessibility-extraction bit itself).
        /// </summary>
        public void Encrypt(string userPassword, string ownerPassword, Permissions permissions, CryptoAlgorithm cryptoAlgorithm)
        {
            var settings = Pdf.SecuritySettings;
            settings.UserPassword = userPassword ?? "";
            if (ownerPassword != null)
                settings.OwnerPassword = ownerPassword;
            settings.PermitPrint = permissions.HasFlag(Permissions.PrintDocument);
            settings.PermitModifyDocument = permissions.HasFlag(Permissions.ModifyContent);
            settings.PermitExtractContent = permissions.HasFlag(Permissions.ExtractContent);
            settings.PermitAnnotations = permissions.HasFlag(Permissions.ModifyTextAnnotations);
            settings.PermitFormsFill = permissions.HasFlag(Permissions.FillForm);
            settings.PermitAssembleDocument = permissions.HasFlag(Permissions.AssembleDocument);
            settings.PermitFullQualityPrint = permissions.HasFlag(Permissions.PrintingQuality);
            if (cryptoAlgorithm == CryptoAlgorithm.AESx256)
                Pdf.SecurityHandler.SetEncryptionToV5();
        }

        public void Save(string outputFileName)
        {
            if (pdf != null)
                pdf.Save(outputFileName);
            else
                File.WriteAllBytes(outputFileName, Content);
        }
    }

    /// <summary>The pages of a document, numbered from 1.</summary>
    public class PageCollection
    {
        private readonly Document document;

        internal PageCollection(Document document)
            => this.document = document;

        public int Count => document.Pdf.PageCount;

        public Page this[int index] => new Page(document, index);
    }

    public partial class Page
    {
        internal Page(Document document, int number)
        {
            Document = document;
            Number = number;
        }

        internal Document Document { get; }

        internal int Number { get; }
    }
}
