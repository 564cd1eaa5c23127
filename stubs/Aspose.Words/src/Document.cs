// Stands in for Aspose.Words' Document: a docx/docm package (DocumentFormat.OpenXml) whose main
// story is held as a tree of sections, paragraphs, runs, tables and shapes. Styles, numbering,
// headers, footers and pictures stay in the package and are written back with the edited story.
// doc, html, pdf and other outputs are converted from docx by LibreOffice (Office.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Aspose.Words.Drawing;
using Aspose.Words.Saving;
using Aspose.Words.Tables;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public enum SaveFormat { Unknown = 0, Doc = 10, Dot = 11, Docx = 20, Docm = 21, Dotx = 22, Dotm = 23, Rtf = 30, Odt = 50, Html = 51, Text = 70, Pdf = 40, Xps = 41, Tiff = 100, Png = 101, Jpeg = 104 }

    public enum LoadFormat { Auto = 0, Doc = 10, Dot = 11, Docx = 20, Docm = 21, Dotx = 22, Dotm = 23, Rtf = 30, Odt = 50, Html = 51, Text = 62, Unknown = 255 }

    public enum ProtectionType { NoProtection = -1, AllowOnlyRevisions = 0, AllowOnlyComments = 1, AllowOnlyFormFields = 2, ReadOnly = 3 }

    public abstract class DocumentBase : CompositeNode
    {
        protected DocumentBase() : base(null) { Document = this; }
    }

    public partial class Document : DocumentBase
    {
        private byte[] package;
        private readonly Dictionary<string, (byte[] data, string contentType)> newImages = new Dictionary<string, (byte[], string)>();
        private Dictionary<string, string> styleNames = new Dictionary<string, string>();
        private int shapeId = 10000;
        private (ProtectionType type, string password)? protection;
        /// <summary>
        /// Aspose.Words' UpdateFields recomputes field results in the loaded document at once. This
        /// stub only sets the flag that WriteSettings turns into w:updateFields in the settings
        /// part on the next save, so field results read back before the file is reopened stay as
        /// they were loaded.
        /// </summary>
        private bool updateFields;

        /// <summary>A blank document: one section with an empty paragraph.</summary>
        public Document()
        {
            package = Blank();
            Load(package);
            OriginalLoadFormat = LoadFormat.Docx;
        }

        public Document(Stream stream) => Open(stream);

        private void Open(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var bytes = ms.ToArray();
            // A legacy .doc (an OLE compound file) is turned into docx by LibreOffice first.
            if (bytes.Length >= 8 && bytes[0] == 0xD0 && bytes[1] == 0xCF && bytes[2] == 0x11 && bytes[3] == 0xE0)
            {
                OriginalLoadFormat = LoadFormat.Doc;
                bytes = Office.ConvertBytes(bytes, ".doc", "docx:MS Word 2007 XML", ".docx");
            }
            else
                OriginalLoadFormat = LoadFormat.Docx;
            package = bytes;
            Load(bytes);
            // A template package (dotx or dotm) reports Docx or Docm here, where Aspose.Words
            // reports Dotx or Dotm.
            if (OriginalLoadFormat == LoadFormat.Docx && IsMacroEnabled) OriginalLoadFormat = LoadFormat.Docm;
        }

        public LoadFormat OriginalLoadFormat { get; private set; }

        public Section LastSection => children.OfType<Section>().LastOrDefault();

        internal override Node CloneSelf() => throw new NotSupportedException("Use Document.Clone().");

        /// <summary>A separate copy of the whole document.</summary>
        public Document Clone()
        {
            var copy = new Document(new MemoryStream(SaveDocx(null)));
            copy.OriginalLoadFormat = OriginalLoadFormat;
            copy.protection = protection;
            copy.updateFields = updateFields;
            return copy;
        }

        // ---- editing helpers the tree uses ----

        internal int NextShapeId() => ++shapeId;

        /// <summary>Stores a picture for the next save and gives the relationship id that refers to it.</summary>
        internal string AddImage(byte[] data, string contentType)
        {
            var id = "rIdAw" + Guid.NewGuid().ToString("N").Substring(0, 12);
            newImages[id] = (data, contentType);
            return id;
        }

        internal string StyleNameOf(string styleId) => styleNames.TryGetValue(styleId, out var n) ? n : null;

        /// <summary>Merges neighbouring runs of a paragraph that carry the same run properties.</summary>
        public int JoinRunsWithSameFormatting()
        {
            int joined = 0;
            foreach (var para in Descendants().OfType<Paragraph>().ToList())
            {
                Run previous = null;
                foreach (var child in para.children.ToList())
                {
                    if (child is Run run)
                    {
                        if (previous != null && SameFormat(previous, run))
                        {
                            previous.Text += run.Text;
                            run.Remove();
                            joined++;
                            continue;
                        }
                        previous = run;
                    }
                    else
                        previous = null;
                }
            }
            return joined;
        }

        private static bool SameFormat(Run a, Run b) => FormatKey(a) == FormatKey(b);

        private static string FormatKey(Run r)
        {
            if (r.Properties == null) return "";
            var copy = (W.RunProperties)r.Properties.CloneNode(true);
            // Proofing marks and revision ids say nothing about how the text looks.
            copy.RemoveAllChildren<W.NoProof>();
            copy.RemoveAllChildren<W.Languages>();
            return copy.HasChildren ? copy.InnerXml : "";
        }

        /// <summary>Has the fields recalculated when the document is next opened or converted.</summary>
        public void UpdateFields() => updateFields = true;

        /// <summary>Protects the document; the password is stored as a salted SHA-512 hash in the settings part.</summary>
        public void Protect(ProtectionType type, string password) => protection = (type, password);

        /// <summary>Prints the document on the named printer (the default one when empty) through CUPS.</summary>
        public void Print(string printerName)
        {
            var pdf = Path.Combine(Path.GetTempPath(), "words-print-" + Guid.NewGuid().ToString("N") + ".pdf");
            try
            {
                Save(pdf, SaveFormat.Pdf);
                Office.Print(pdf, printerName);
            }
            finally { if (File.Exists(pdf)) File.Delete(pdf); }
        }

        // ---- saving ----

        public void Save(string fileName) => Save(fileName, FormatOf(fileName));

        public void Save(string fileName, SaveFormat saveFormat)
        {
            var options = SaveOptions.CreateSaveOptions(saveFormat);
            Save(fileName, options);
        }

        public void Save(string fileName, SaveOptions saveOptions)
        {
            var format = saveOptions?.SaveFormat ?? FormatOf(fileName);
            if (format == SaveFormat.Docx || format == SaveFormat.Docm || format == SaveFormat.Dotx || format == SaveFormat.Dotm)
            {
                // For Dotx and Dotm, SaveDocx leaves the package's document type as loaded. A docx
                // saved under a .dotx name keeps the document content type, where Aspose.Words
                // writes a template package.
                var bytes = SaveDocx(format);
                var password = (saveOptions as OoxmlSaveOptions)?.Password;
                if (!string.IsNullOrEmpty(password))
                    bytes = PackageEncryption.Encrypt(bytes, password);
                File.WriteAllBytes(fileName, bytes);
            }
            else if (format == SaveFormat.Text)
                File.WriteAllText(fileName, ToString(SaveFormat.Text), Encoding.UTF8);
            else
                Office.Convert(SaveDocx(SaveFormat.Docx), fileName, format, saveOptions);
        }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            if (saveFormat == SaveFormat.Docx || saveFormat == SaveFormat.Docm)
            {
                var bytes = SaveDocx(saveFormat);
                stream.Write(bytes, 0, bytes.Length);
                return;
            }
            var tmp = Path.Combine(Path.GetTempPath(), "words-" + Guid.NewGuid().ToString("N") + Office.Extension(saveFormat));
            try
            {
                Save(tmp, saveFormat);
                var bytes = File.ReadAllBytes(tmp);
                stream.Write(bytes, 0, bytes.Length);
            }
            finally { if (File.Exists(tmp)) File.Delete(tmp); }
        }

        /// <summary>
        /// A .dot or .dotm name falls to the default and is saved as Docx. Aspose.Words saves these
        /// as Dot and Dotm.
        /// </summary>
        internal static SaveFormat FormatOf(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".doc": return SaveFormat.Doc;
                case ".docm": return SaveFormat.Docm;
                case ".dotx": return SaveFormat.Dotx;
                case ".pdf": return SaveFormat.Pdf;
                case ".htm": case ".html": return SaveFormat.Html;
                case ".rtf": return SaveFormat.Rtf;
                case ".odt": return SaveFormat.Odt;
                case ".txt": return SaveFormat.Text;
                case ".xps": return SaveFormat.Xps;
                case ".tif": case ".tiff": return SaveFormat.Tiff;
                case ".png": return SaveFormat.Png;
                case ".jpg": case ".jpeg": return SaveFormat.Jpeg;
                default: return SaveFormat.Docx;
            }
        }

        private bool IsMacroEnabled
        {
            get
            {
                using (var doc = WordprocessingDocument.Open(new MemoryStream(package), false))
                    return doc.DocumentType == DocumentFormat.OpenXml.WordprocessingDocumentType.MacroEnabledDocument;
            }
        }

        // ---- reading the package ----

        private static byte[] Blank()
        {
            var ms = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(ms, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                main.Document = new W.Document(new W.Body(new W.Paragraph(), new W.SectionProperties(
                    new W.PageSize { Width = 11906U, Height = 16838U },
                    new W.PageMargin { Top = 1417, Right = 1417U, Bottom = 1134, Left = 1417U, Header = 708U, Footer = 708U, Gutter = 0U })));
            }
            return ms.ToArray();
        }

        private void Load(byte[] bytes)
        {
            RemoveAllChildren();
            using (var doc = WordprocessingDocument.Open(new MemoryStream(bytes), false))
            {
                var main = doc.MainDocumentPart ?? throw new InvalidDataException("The package holds no main document part.");
                styleNames = main.StyleDefinitionsPart?.Styles?.Elements<W.Style>()
                    .Where(s => s.StyleId?.Value != null && s.StyleName?.Val?.Value != null)
                    .GroupBy(s => s.StyleId.Value).ToDictionary(g => g.Key, g => g.First().StyleName.Val.Value) ?? new Dictionary<string, string>();
                foreach (var id in main.Document.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties>())
                    if (id.Id != null && id.Id.Value > shapeId) shapeId = (int)Math.Min(id.Id.Value, int.MaxValue - 100000);

                var body = main.Document.Body;
                var section = AppendChild(new Section(this));
                var sBody = section.AppendChild(new Body(this));
                foreach (var el in body.Elements())
                {
                    if (el is W.SectionProperties last)
                    {
                        section.Properties = (W.SectionProperties)last.CloneNode(true);
                        continue;
                    }
                    sBody.AppendChild(ReadBlock(el));
                    // A paragraph carrying section properties ends its section.
                    var sectPr = (el as W.Paragraph)?.ParagraphProperties?.SectionProperties;
                    if (sectPr != null)
                    {
                        section.Properties = (W.SectionProperties)sectPr.CloneNode(true);
                        ((Paragraph)sBody.LastChild).Properties.SectionProperties = null;
                        section = AppendChild(new Section(this));
                        sBody = section.AppendChild(new Body(this));
                    }
                }
            }
        }

        private Node ReadBlock(OpenXmlElement el)
        {
            if (el is W.Paragraph p) return ReadParagraph(p);
            if (el is W.Table t) return ReadTable(t);
            return new OpaqueNode(this, el.CloneNode(true));
        }

        private Paragraph ReadParagraph(W.Paragraph p)
        {
            var para = new Paragraph(this) { Properties = (W.ParagraphProperties)p.ParagraphProperties?.CloneNode(true) };
            foreach (var el in p.Elements())
            {
                if (el is W.ParagraphProperties || el is W.ProofError) continue;
                if (el is W.Run r)
                    para.AppendChild(ReadRun(r));
                else
                    para.AppendChild(new OpaqueNode(this, el.CloneNode(true)));
            }
            return para;
        }

        private Node ReadRun(W.Run r)
        {
            var content = r.Elements().Where(e => !(e is W.RunProperties) && !(e is W.LastRenderedPageBreak)).ToList();
            if (content.Any(e => e is W.Drawing))
                return new Shape(this, (W.Run)r.CloneNode(true));
            var sb = new StringBuilder();
            foreach (var e in content)
            {
                switch (e)
                {
                    case W.Text t: sb.Append(t.Text); break;
                    case W.TabChar _: sb.Append('\t'); break;
                    case W.CarriageReturn _: sb.Append('\v'); break;
                    case W.NoBreakHyphen _: sb.Append('\x1e'); break;
                    case W.SoftHyphen _: sb.Append('\x1f'); break;
                    case W.Break br:
                        var type = br.Type?.Value;
                        sb.Append(type == W.BreakValues.Page ? '\f' : type == W.BreakValues.Column ? '\x0e' : '\v');
                        break;
                    default:
                        // Field characters, symbols, objects: kept as they are.
                        return new OpaqueNode(this, r.CloneNode(true));
                }
            }
            return new Run(this, sb.ToString()) { Properties = (W.RunProperties)r.RunProperties?.CloneNode(true) };
        }

        private Table ReadTable(W.Table t)
        {
            var table = new Table(this)
            {
                Properties = (W.TableProperties)t.GetFirstChild<W.TableProperties>()?.CloneNode(true),
                Grid = (W.TableGrid)t.GetFirstChild<W.TableGrid>()?.CloneNode(true),
            };
            foreach (var el in t.Elements())
            {
                if (el is W.TableProperties || el is W.TableGrid) continue;
                if (el is W.TableRow tr)
                {
                    var row = new Row(this)
                    {
                        Properties = (W.TableRowProperties)tr.TableRowProperties?.CloneNode(true),
                        PropertyExceptions = (W.TablePropertyExceptions)tr.TablePropertyExceptions?.CloneNode(true),
                    };
                    foreach (var ce in tr.Elements())
                    {
                        if (ce is W.TableRowProperties || ce is W.TablePropertyExceptions) continue;
                        if (ce is W.TableCell tc)
                        {
                            var cell = new Cell(this) { Properties = (W.TableCellProperties)tc.TableCellProperties?.CloneNode(true) };
                            foreach (var b in tc.Elements())
                                if (!(b is W.TableCellProperties)) cell.AppendChild(ReadBlock(b));
                            row.AppendChild(cell);
                        }
                        else
                            row.AppendChild(new OpaqueNode(this, ce.CloneNode(true)));
                    }
                    table.AppendChild(row);
                }
                else
                    table.AppendChild(new OpaqueNode(this, el.CloneNode(true)));
            }
            return table;
        }

        // ---- writing the package ----

        /// <summary>The document as a docx (or docm) package; a null format keeps the loaded kind.</summary>
        internal byte[] SaveDocx(SaveFormat? format)
        {
            var ms = new MemoryStream();
            ms.Write(package, 0, package.Length);
            ms.Position = 0;
            using (var doc = WordprocessingDocument.Open(ms, true))
            {
                if (format == SaveFormat.Docx && doc.DocumentType != DocumentFormat.OpenXml.WordprocessingDocumentType.Document)
                    doc.ChangeDocumentType(DocumentFormat.OpenXml.WordprocessingDocumentType.Document);
                else if (format == SaveFormat.Docm && doc.DocumentType != DocumentFormat.OpenXml.WordprocessingDocumentType.MacroEnabledDocument)
                    doc.ChangeDocumentType(DocumentFormat.OpenXml.WordprocessingDocumentType.MacroEnabledDocument);

                var main = doc.MainDocumentPart;
                foreach (var img in newImages)
                {
                    if (main.Parts.Any(pp => pp.RelationshipId == img.Key)) continue;
                    var part = main.AddImagePart(img.Value.contentType, img.Key);
                    using (var data = new MemoryStream(img.Value.data))
                        part.FeedData(data);
                }

                var body = new W.Body();
                var sections = children.OfType<Section>().ToList();
                for (int i = 0; i < sections.Count; i++)
                {
                    var s = sections[i];
                    var blocks = s.Body?.children ?? new List<Node>();
                    foreach (var b in blocks)
                        body.AppendChild(WriteNode(b));
                    var sectPr = (W.SectionProperties)s.Properties?.CloneNode(true) ?? new W.SectionProperties();
                    if (i == sections.Count - 1)
                        body.AppendChild(sectPr);
                    else
                    {
                        // A section other than the last ends with a paragraph that carries its properties.
                        var lastPara = body.LastChild as W.Paragraph;
                        if (lastPara == null || blocks.Count == 0)
                            lastPara = body.AppendChild(new W.Paragraph());
                        var pPr = lastPara.ParagraphProperties ?? lastPara.PrependChild(new W.ParagraphProperties());
                        pPr.SectionProperties = sectPr;
                    }
                }
                main.Document.Body = body;
                main.Document.Save();
                WriteSettings(main);
            }
            return ms.ToArray();
        }

        private void WriteSettings(MainDocumentPart main)
        {
            if (!updateFields && protection == null) return;
            var part = main.DocumentSettingsPart ?? main.AddNewPart<DocumentSettingsPart>();
            if (part.Settings == null) part.Settings = new W.Settings();
            var settings = part.Settings;
            if (updateFields && settings.GetFirstChild<W.UpdateFieldsOnOpen>() == null)
                settings.AddChild(new W.UpdateFieldsOnOpen { Val = true });
            if (protection != null)
            {
                settings.RemoveAllChildren<W.DocumentProtection>();
                var (type, password) = protection.Value;
                var dp = new W.DocumentProtection
                {
                    Edit = type == ProtectionType.ReadOnly ? W.DocumentProtectionValues.ReadOnly
                        : type == ProtectionType.AllowOnlyComments ? W.DocumentProtectionValues.Comments
                        : type == ProtectionType.AllowOnlyFormFields ? W.DocumentProtectionValues.Forms
                        : W.DocumentProtectionValues.TrackedChanges,
                    Enforcement = true,
                };
                if (!string.IsNullOrEmpty(password))
                {
                    var salt = new byte[16];
                    using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
                    const int spin = 100000;
                    dp.AlgorithmName = "SHA-512";
                    dp.SaltValue = Convert.ToBase64String(salt);
                    dp.SpinCount = spin;
                    dp.HashValue = Convert.ToBase64String(PasswordHash(password, salt, spin));
                }
                settings.AddChild(dp);
            }
            settings.Save();
        }

        /// <summary>The password hash Word checks for document protection: SHA-512 over salt and UTF-16 password, then spun.</summary>
        internal static byte[] PasswordHash(string password, byte[] salt, int spinCount)
        {
            using (var sha = SHA512.Create())
            {
                var hash = sha.ComputeHash(salt.Concat(Encoding.Unicode.GetBytes(password)).ToArray());
                for (int i = 0; i < spinCount; i++)
                    hash = sha.ComputeHash(hash.Concat(BitConverter.GetBytes(i)).ToArray());
                return hash;
            }
        }

        private static OpenXmlElement WriteNode(Node n)
        {
            switch (n)
            {
                case Paragraph p:
                    var wp = new W.Paragraph();
                    if (p.Properties != null) wp.AppendChild(p.Properties.CloneNode(true));
                    foreach (var c in p.children) wp.AppendChild(WriteNode(c));
                    return wp;
                case Run r:
                    return WriteRun(r);
                case Shape s:
                    return s.Element.CloneNode(true);
                case Table t:
                    var wt = new W.Table();
                    wt.AppendChild(t.Properties?.CloneNode(true) ?? new W.TableProperties(new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" }));
                    wt.AppendChild(t.Grid?.CloneNode(true) ?? Grid(t));
                    foreach (var c in t.children) wt.AppendChild(WriteNode(c));
                    return wt;
                case Row row:
                    var wr = new W.TableRow();
                    if (row.PropertyExceptions != null) wr.AppendChild(row.PropertyExceptions.CloneNode(true));
                    if (row.Properties != null) wr.AppendChild(row.Properties.CloneNode(true));
                    foreach (var c in row.children) wr.AppendChild(WriteNode(c));
                    return wr;
                case Cell cell:
                    var wc = new W.TableCell();
                    if (cell.Properties != null) wc.AppendChild(cell.Properties.CloneNode(true));
                    foreach (var c in cell.children) wc.AppendChild(WriteNode(c));
                    // A cell must end with a paragraph.
                    if (!(wc.LastChild is W.Paragraph)) wc.AppendChild(new W.Paragraph());
                    return wc;
                case OpaqueNode o:
                    return o.Element.CloneNode(true);
                default:
                    throw new NotSupportedException("A " + n.GetType().Name + " cannot be written into a body.");
            }
        }

        /// <summary>A grid with one column per cell of the widest row, so a new table is valid.</summary>
        private static W.TableGrid Grid(Table t)
        {
            var grid = new W.TableGrid();
            int columns = t.children.OfType<Row>().Select(r => r.children.OfType<Cell>().Count()).DefaultIfEmpty(0).Max();
            var firstRow = t.children.OfType<Row>().FirstOrDefault(r => r.children.OfType<Cell>().Count() == columns);
            for (int i = 0; i < columns; i++)
            {
                var width = firstRow?.Cells[i]?.CellFormat.Width ?? 0;
                grid.AppendChild(new W.GridColumn { Width = ((int)Math.Round((width > 0 ? width : 72) * 20)).ToString() });
            }
            return grid;
        }

        private static W.Run WriteRun(Run r)
        {
            var wr = new W.Run();
            if (r.Properties != null) wr.AppendChild(r.Properties.CloneNode(true));
            var sb = new StringBuilder();
            void Flush()
            {
                if (sb.Length == 0) return;
                wr.AppendChild(new W.Text(sb.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                sb.Clear();
            }
            foreach (var ch in r.Text ?? "")
            {
                switch (ch)
                {
                    case '\t': Flush(); wr.AppendChild(new W.TabChar()); break;
                    case '\v': case '\n': Flush(); wr.AppendChild(new W.Break()); break;
                    case '\f': Flush(); wr.AppendChild(new W.Break { Type = W.BreakValues.Page }); break;
                    case '\x0e': Flush(); wr.AppendChild(new W.Break { Type = W.BreakValues.Column }); break;
                    case '\x1e': Flush(); wr.AppendChild(new W.NoBreakHyphen()); break;
                    case '\x1f': Flush(); wr.AppendChild(new W.SoftHyphen()); break;
                    case '\r': break;
                    default: sb.Append(ch); break;
                }
            }
            Flush();
            return wr;
        }
    }

    public partial class License
    {
        /// <summary>Nothing to license: the replacement runs the same with or without a licence file.</summary>
        public void SetLicense(Stream stream) { }
    }
}
