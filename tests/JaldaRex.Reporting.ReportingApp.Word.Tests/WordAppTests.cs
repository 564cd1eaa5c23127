/*
 * Runs the Word reporting plug-in end to end against test objects that implement the host's
 * template entity interfaces. Each test writes a .docx template with the Open XML SDK and opens it
 * through the host's Reporting object. It then produces the template with ReportingEngine, saves
 * the result, and reopens the output to check its text, tables, pictures, protection or format.
 * Data flows from SingleValue delegates, Rows cursors and the BIFF and PNG files that MakeXls and
 * MakePng write into a per-test temporary folder, through ProduceTemplate, into the saved file.
 * The plug-in has to be registered with Host before any test runs, and the static constructor does
 * this.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using JaldaRex.Reporting.Engine;
using JaldaRex.Reporting.Interfaces;
using NPOI.HSSF.UserModel;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;
using TagList = JaldaRex.Reporting.Interfaces.TagList;

namespace JaldaRex.Reporting.ReportingApp.Word.Tests
{
    // The host side made in the test: the process app over the registry, and a template with its
    // entities and the data behind them.
    class HostApp : App
    {
        /// <summary>
        /// Each call returns a new ReportingClass, and the tests call it several times to open
        /// files and look up formats and properties.
        /// </summary>
        public Interfaces.Reporting GetReporting() => new ReportingClass();
        public string GetTemporaryPath() => Path.GetTempPath();
    }

    /// <summary>
    /// One object is both the dataset and its only cursor, so GetCursor hands back this and every
    /// cursor shares one row position. Rows walk the names given to the constructor; with none, EOF
    /// is true from the start and RowCount is 0. The list members report zero counts and null
    /// entries, and HasFields answers true whatever it is asked.
    /// </summary>
    class Rows : IDataDataset, IDataDatasetCursor
    {
        readonly string[] _names; int _row;
        public Rows(params string[] names) { _names = names; }
        /// <summary>
        /// Indexes by the cursor position, so it is valid only between First and EOF; on an empty
        /// Rows any read throws IndexOutOfRangeException.
        /// </summary>
        public string Current => _names[_row];
        int IBaseList.Count => 0;
        int IDataEntityList.Count => 0;
        IDataEntity IDataEntityList.this[object id] => null;
        IDataEntityList IDataEntityList.GetListOf(Guid iid) => null;
        int IDataFieldList.Count => 0;
        IDataField IDataFieldList.this[object index] => null;
        public bool HasFields(int numberOfFields = 1, bool atLeast = true) => true;
        public IDataFieldList Fields => this;
        public IDataDatasetCursor GetCursor() => this;
        public void First() => _row = 0;
        public void Next() => _row++;
        public void Reset() => _row = 0;
        public bool EOF => _row >= _names.Length;
        public int RowCount => _names.Length;
        public void AddChildDataset(IDataDatasetCursor child) { }
        /// <summary>
        /// Both TryOptimize methods decline, returning false with a null value.
        /// </summary>
        public bool TryOptimizeTag(ITag tag, out IDataSingleValue value) { value = null; return false; }
        public bool TryOptimizeSingleValue(IDataField field, out IDataSingleValue value) { value = null; return false; }
    }

    /// <summary>
    /// A named value whose text is computed on each read by calling the delegate. A delegate over a
    /// cursor, such as name over rows.Current in Produce, therefore yields whichever row is current
    /// at the moment it is read.
    /// </summary>
    class SingleValue : ITemplateSingleValue, IDataSingleValue
    {
        readonly Func<string> _value;
        public SingleValue(string name, Func<string> value) { Name = name; _value = value; }
        public string Name { get; }
        public IDataSingleValue DataSingleValue => this;
        public object Value => _value();
        public string DisplayValue => _value();
    }

    /// <summary>
    /// A band entity pairs a name with its Rows and exposes no fields.
    /// </summary>
    class Band : ITemplateDataset
    {
        public Band(string name, Rows rows) { Name = name; DataDataset = rows; }
        public string Name { get; }
        public IDataDataset DataDataset { get; }
        public ITemplateFieldList Fields => null;
    }

    // A table entity carries its tag properties (ShowHeader, WrapText) as its property value list;
    // its data is the BIFF file the BI host would export.
    class BiffTable : Support.PropertyValueList, ITemplateTable
    {
        /// <summary>
        /// biff is the path of an .xls file written by MakeXls, which BiffData hands back from
        /// ExportToBiff.
        /// </summary>
        public BiffTable(string name, string biff) { Name = name; DataTable = new BiffData(biff); }
        public string Name { get; }
        public IDataTable DataTable { get; }
        public ITemplateEntityList Columns => null;
        public bool KeepSourceFormats => false;
    }

    /// <summary>
    /// ExportToBiff returns the constructor's string, a file path. Column and entity lookups are
    /// empty or null, IsEmpty is false, and HasColumns is true for any arguments.
    /// </summary>
    class BiffData : IDataTable, IExportToBiff
    {
        readonly string _biff;
        public BiffData(string biff) { _biff = biff; }
        public string ExportToBiff() => _biff;
        int IBaseList.Count => 0;
        int IDataEntityList.Count => 0;
        IDataEntity IDataEntityList.this[object id] => null;
        IDataEntityList IDataEntityList.GetListOf(Guid iid) => null;
        int IDataColumnList.Count => 0;
        IDataColumn IDataColumnList.this[object index] => null;
        public IDataColumnList Columns => this;
        public bool HasColumns(int numberOfColumns, bool atLeast) => true;
        public bool IsEmpty => false;
        public bool KeepSourceFormats { get; set; }
    }

    // A column tag's data: the BIFF export of that column alone, as the BI host gives it.
    class BiffColumn : Support.PropertyValueList, ITemplateColumn, IDataColumn
    {
        readonly string _biff;
        /// <summary>
        /// Turns ShowHeader off on its own property list, so the header cell of the one-column BIFF
        /// (Region or Amount) is not written. In ColumnTagsInATableRowFillOneRowPerDataRow the
        /// template's literal header row stays, and only North and South rows are added below it.
        /// </summary>
        public BiffColumn(string name, ITemplateTable table, int index, string biff)
        {
            Name = name; Table = table; Index = index; _biff = biff;
            ((IPropertyValueList)this).SetBool("ExcelColumnTag.ShowHeader", false);
        }
        public string Name { get; }
        public string ID => Name;
        public IDataColumn DataColumn => this;
        public ITemplateTable Table { get; }
        /// <summary>
        /// Reaches the table's data through the owning template table rather than holding its own.
        /// </summary>
        public IDataTable DataTable => Table.DataTable;
        public int Index { get; }
        public DataType DataType => DataType.Undefined;
        public string Format { get; set; }
        public bool KeepSourceFormats { get; set; }
        public string ExportToBiff() => _biff;
        public string ExportToCsv() => null;
    }

    // Like every template entity of the host, a picture carries its tag properties (StretchAction).
    class Picture : Support.PropertyValueList, ITemplateImage, IDataImage, IExportToFile
    {
        readonly string _file;
        /// <summary>
        /// file is the path of a PNG written by MakePng, returned as it is by ExportToFile.
        /// </summary>
        public Picture(string name, string file) { Name = name; _file = file; }
        public string Name { get; }
        public IDataImage DataImage => this;
        public string ExportToFile() => _file;
    }

    /// <summary>
    /// The template is its own entity list and its own data-doc list. Entities are keyed by Name,
    /// so two entities with the same name make the constructor throw. A lookup by a name with no
    /// entity, such as unknown in Produce, returns null, and a non-string id fails the cast.
    /// </summary>
    class Template : ITemplate, ITemplateEntityList, ITemplateDataDocList
    {
        readonly Dictionary<string, ITemplateEntity> _entities;
        public Template(IReportingFile file, params ITemplateEntity[] entities) { Template_ = file; _entities = entities.ToDictionary(e => e.Name); }
        readonly IReportingFile Template_;
        IReportingFile ITemplate.Template => Template_;
        public string TemplateFile { get; set; }
        public IFileFormat Format => null;
        public ITemplateEntityList Entities => this;
        /// <summary>
        /// Bands come from the opened reporting file's tag scan of this template.
        /// </summary>
        public TagList GetBands() => Template_.GetTags(this);
        public ITemplateDataDocList GetDataDocs() => this;
        public void BeginProduce() { }
        public void EndProduce() { }
        public int Count => _entities.Count;
        public ITemplateEntity this[object id] => _entities.TryGetValue((string)id, out var e) ? e : null;
    }

    public class WordAppTests : IDisposable
    {
        static readonly HostApp Host = new HostApp();
        /// <summary>
        /// The static constructor runs before the first test of the class, so the plug-in is
        /// registered with Host once and shared by every test.
        /// </summary>
        static WordAppTests() => ModuleInitializer.Run(Host);

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own randomly named
        /// folder; Dispose removes it and ignores any error from the delete.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "wordapp-" + Guid.NewGuid().ToString("N"));
        public WordAppTests() => Directory.CreateDirectory(_dir);
        public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

        string PathOf(string name) => Path.Combine(_dir, name);

        /// <summary>
        /// A docx with one paragraph per line, made with the Open XML SDK; a line "picture:TEXT" is
        /// a paragraph holding a picture whose alternative text is TEXT, and "table:A|B;C|D" a table
        /// with rows split at ';' and cells at '|'.
        /// </summary>
        string MakeDocx(params string[] lines)
        {
            // The file name is fixed, so a second call in one test would overwrite the first
            // template; each test calls this once, directly or through Produce.
            var path = PathOf("template.docx");
            using (var doc = WordprocessingDocument.Create(path, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
            {
                var main = doc.AddMainDocumentPart();
                // Space preserve keeps spaces at the ends of a text run exactly as written.
                W.Paragraph Text(string t) => new W.Paragraph(new W.Run(new W.Text(t) { Space = DocumentFormat.OpenXml.SpaceProcessingModeValues.Preserve }));
                // Each line becomes one body element, in order. The prefix lengths 8 and 6 strip
                // "picture:" and "table:", so "table:A|B;C|D" gives the rows [A,B] and [C,D], one
                // paragraph per cell.
                main.Document = new W.Document(new W.Body(lines.Select(l =>
                    l.StartsWith("picture:") ? new W.Paragraph(PictureRun(main, l.Substring(8)))
                    : l.StartsWith("table:") ? new W.Table(l.Substring(6).Split(';').Select(r => new W.TableRow(r.Split('|').Select(c => new W.TableCell(Text(c))))))
                    : (DocumentFormat.OpenXml.OpenXmlElement)Text(l))));
            }
            return path;
        }

        /// <summary>
        /// Adds a 10x10 px placeholder PNG as an image part and builds an inline drawing run that
        /// points at it through its relationship id. The drawing's extent is 127000 EMU on each
        /// side, which is 10 pt at 12700 EMU per point.
        /// </summary>
        W.Run PictureRun(MainDocumentPart main, string description)
        {
            var part = main.AddImagePart(ImagePartType.Png);
            using (var fs = File.OpenRead(MakePng("placeholder.png", 10, 10))) part.FeedData(fs);
            var id = main.GetIdOfPart(part);
            // The description is escaped for the attribute, so "<badge>" is stored as
            // &lt;badge&gt; and reads back as the tag text.
            return new W.Run("<w:r xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                + "<w:drawing><wp:inline><wp:extent cx=\"127000\" cy=\"127000\"/><wp:docPr id=\"1\" name=\"Placeholder\" descr=\"" + System.Security.SecurityElement.Escape(description) + "\"/>"
                + "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic><pic:nvPicPr><pic:cNvPr id=\"0\" name=\"placeholder.png\"/><pic:cNvPicPr/></pic:nvPicPr>"
                + "<pic:blipFill><a:blip r:embed=\"" + id + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
                + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"127000\" cy=\"127000\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic>"
                + "</wp:inline></w:drawing></w:r>");
        }

        /// <summary>
        /// A header row plus two data rows; MakeXls writes numbers as numeric cells and text as
        /// string cells.
        /// </summary>
        static readonly object[][] Sales = { new object[] { "Region", "Amount" }, new object[] { "North", 12 }, new object[] { "South", 7 } };

        /// <summary>The sales sheet as BIFF (header in bold); only the given columns, when any are given.</summary>
        string MakeXls(string name, params int[] columns)
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("Data");
            var bold = book.CreateCellStyle();
            var font = book.CreateFont();
            font.IsBold = true;
            bold.SetFont(font);
            for (int r = 0; r < Sales.Length; r++)
            {
                var row = sheet.CreateRow(r);
                // With no columns given, every column is kept. Otherwise only the listed source
                // columns are kept, packed from column 0, so columns {1} gives Amount, 12 and 7 in
                // column A.
                var taken = columns.Length == 0 ? Enumerable.Range(0, Sales[r].Length).ToArray() : columns;
                for (int c = 0; c < taken.Length; c++)
                {
                    var cell = row.CreateCell(c);
                    if (Sales[r][taken[c]] is string text) cell.SetCellValue(text); else cell.SetCellValue(Convert.ToDouble(Sales[r][taken[c]]));
                    // Only row 0 gets the bold style, which the docx test looks for in the table's
                    // first row.
                    if (r == 0) cell.CellStyle = bold;
                }
            }
            var path = PathOf(name);
            using (var fs = File.Create(path)) book.Write(fs);
            return path;
        }

        string MakePng(string name, int width, int height)
        {
            var path = PathOf(name);
            using (var bmp = new Bitmap(width, height))
            {
                // At 96 dpi one pixel is 0.75 pt, the ratio the extent checks rely on: 48x24 px is
                // 36x18 pt.
                bmp.SetResolution(96, 96);
                using (var g = Graphics.FromImage(bmp)) g.Clear(Color.SteelBlue);
                bmp.Save(path, ImageFormat.Png);
            }
            return path;
        }

        IReportingFile Produce()
        {
            // The tags covered are a value inside text, a table, a picture in its own paragraph, a
            // picture found by its alternative text, a band of three rows around a value, and a
            // tag with no entity.
            var path = MakeDocx("Report: <title>", "<sales>", "<logo>", "picture:<badge>", "<rows>", "Name: <name>", "</rows>", "End <unknown>");
            var reporting = Host.GetReporting();
            var file = reporting.OpenFile(path, reporting.GetFileFormat("docx"));
            var rows = new Rows("Ann", "Bob", "Cid");
            var template = new Template(file, new SingleValue("title", () => "Staff"), new BiffTable("sales", MakeXls("sales.xls")),
                new Picture("logo", MakePng("logo.png", 48, 24)), new Picture("badge", MakePng("badge.png", 30, 60)), new Band("rows", rows), new SingleValue("name", () => rows.Current));
            return new ReportingEngine().ProduceTemplate(template);
        }

        [Fact]
        public void ProducesValuesTableImageAndBandIntoDocx()
        {
            var result = Produce();
            var output = PathOf("report.docx");
            new ReportingEngine().SaveProducedReport(result, Host.GetReporting().GetFileFormat("docx"), output, null);

            using (var doc = WordprocessingDocument.Open(output, false))
            {
                var body = doc.MainDocumentPart.Document.Body;
                var paragraphs = body.Elements<W.Paragraph>().Select(p => p.InnerText).ToList();
                // Eight template paragraphs become seven. The sales paragraph gives way to the
                // table, the two band marker paragraphs go, and the band body repeats once per
                // row. The logo and badge paragraphs hold no text, and <unknown> is left as
                // written.
                Assert.Equal(new[] { "Report: Staff", "", "", "Name: Ann", "Name: Bob", "Name: Cid", "End <unknown>" }, paragraphs);

                var table = body.Elements<W.Table>().Single();
                var cells = table.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Select(c => c.InnerText).ToArray()).ToArray();
                Assert.Equal(new[] { new[] { "Region", "Amount" }, new[] { "North", "12" }, new[] { "South", "7" } }, cells);
                Assert.NotNull(table.Descendants<W.TableRow>().First().Descendants<W.Bold>().FirstOrDefault());
                // The numeric cell 12, in row 1 and column 1, must carry exactly one right
                // justification.
                Assert.Equal("right", table.Descendants<W.TableRow>().ElementAt(1).Elements<W.TableCell>().ElementAt(1).Descendants<W.Justification>().Single().Val.InnerText);

                // The logo goes into the paragraph that held its tag at its own size (48x24 px at
                // 96 dpi = 36x18 pt); the badge replaces the picture whose alternative text names
                // it, taking the new picture's size (30x60 px = 22.5x45 pt).
                var extents = body.Descendants<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>().Select(e => (e.Cx.Value, e.Cy.Value)).ToArray();
                // 36 and 18 pt times 12700 EMU give 457200 and 228600; 22.5 and 45 pt give 285750
                // and 571500.
                Assert.Equal(new[] { (36 * 12700L, 18 * 12700L), (285750L, 571500L) }, extents);
                // Each blip's embedded part is decoded to confirm that the stored images are the
                // source PNGs, not the 10x10 placeholder.
                var pictures = body.Descendants<DocumentFormat.OpenXml.Drawing.Blip>()
                    .Select(b => { using (var img = Image.FromStream(doc.MainDocumentPart.GetPartById(b.Embed.Value).GetStream())) return img.Size; });
                Assert.Equal(new[] { new Size(48, 24), new Size(30, 60) }, pictures);
            }
        }

        [Fact]
        public void ColumnTagsInATableRowFillOneRowPerDataRow()
        {
            // A header row of literal text and a row of column tags; the tag row is expected to
            // repeat once per data row.
            var path = MakeDocx("table:Region|Amount;<region>|<amount>", "After");
            var reporting = Host.GetReporting();
            var table = new BiffTable("sales", MakeXls("sales.xls"));
            var template = new Template(reporting.OpenFile(path, reporting.GetFileFormat("docx")), table,
                new BiffColumn("region", table, 0, MakeXls("region.xls", 0)), new BiffColumn("amount", table, 1, MakeXls("amount.xls", 1)));
            var output = PathOf("columns.docx");
            new ReportingEngine().SaveProducedReport(new ReportingEngine().ProduceTemplate(template), reporting.GetFileFormat("docx"), output, null);

            using (var doc = WordprocessingDocument.Open(output, false))
            {
                var rows = doc.MainDocumentPart.Document.Body.Descendants<W.TableRow>().Select(r => r.Elements<W.TableCell>().Select(c => c.InnerText).ToArray());
                Assert.Equal(new[] { new[] { "Region", "Amount" }, new[] { "North", "12" }, new[] { "South", "7" } }, rows);
            }
        }

        [Fact]
        public void BandWithoutRowsIsRemovedAndBandTagsSharingAParagraphStayText()
        {
            // rows has no data, so its band, together with the Name paragraph between its markers,
            // is expected to vanish. grp opens and closes inside one paragraph and is kept as
            // plain text.
            var path = MakeDocx("<rows>", "Name: <name>", "</rows>", "<grp>x</grp>", "After");
            var reporting = Host.GetReporting();
            var rows = new Rows();
            var template = new Template(reporting.OpenFile(path, reporting.GetFileFormat("docx")),
                new Band("rows", rows), new Band("grp", new Rows("a")), new SingleValue("name", () => rows.Current));
            var output = PathOf("empty.docx");
            new ReportingEngine().SaveProducedReport(new ReportingEngine().ProduceTemplate(template), reporting.GetFileFormat("docx"), output, null);

            using (var doc = WordprocessingDocument.Open(output, false))
                Assert.Equal(new[] { "<grp>x</grp>", "After" }, doc.MainDocumentPart.Document.Body.Elements<W.Paragraph>().Select(p => p.InnerText));
        }

        [Fact]
        public void LessThanSignInTextAndOneColumnTableInACell()
        {
            // A "<" that opens no tag before a long text, and a one-column table filled into the
            // one cell that holds its tag.
            var path = MakeDocx("Amounts < 100 are left out of every total shown in this report", "Report: <title>", "table:<sales>");
            var reporting = Host.GetReporting();
            var template = new Template(reporting.OpenFile(path, reporting.GetFileFormat("docx")),
                new SingleValue("title", () => "Staff"), new BiffTable("sales", MakeXls("region.xls", 0)));
            var output = PathOf("plain.docx");
            // Saving runs on a task with a one-minute wait, so a hang fails the assertion instead
            // of blocking the test run.
            var save = Task.Run(() => new ReportingEngine().SaveProducedReport(new ReportingEngine().ProduceTemplate(template), reporting.GetFileFormat("docx"), output, null));
            Assert.True(save.Wait(TimeSpan.FromMinutes(1)));

            using (var doc = WordprocessingDocument.Open(output, false))
            {
                var body = doc.MainDocumentPart.Document.Body;
                Assert.Equal(new[] { "Amounts < 100 are left out of every total shown in this report", "Report: Staff" }, body.Elements<W.Paragraph>().Select(p => p.InnerText).Take(2));
                var rows = body.Descendants<W.TableRow>().Select(r => r.Elements<W.TableCell>().Select(c => c.InnerText).ToArray());
                // The one-column BIFF, header included, fills the cell as a three-row table.
                Assert.Equal(new[] { new[] { "Region" }, new[] { "North" }, new[] { "South" } }, rows);
            }
        }

        [Fact]
        public void PasswordsEncryptDocxAndDocAndMakeThemReadOnly()
        {
            var result = Produce();
            var reporting = Host.GetReporting();
            var docx = reporting.GetFileFormat("docx");
            // One properties object serves both docx saves, and its encryption settings are
            // changed in place between them.
            var properties = reporting.GetOutputFormatProperties(docx, docx, new Support.PropertyValueList());
            ((IFileFormatPropertiesEncryption)properties).Enabled = true;
            ((IFileFormatPropertiesEncryption)properties).Password = "open";
            ((IFileFormatPropertiesEncryptionWrite)properties).PasswordWrite = "write";

            var output = PathOf("locked.docx");
            new ReportingEngine().SaveProducedReport(result, docx, output, properties);

            // An encrypted package in an OLE container that the open password unlocks.
            var fs = new NPOI.POIFS.FileSystem.POIFSFileSystem(File.OpenRead(output));
            // Reading EncryptionInfo from the OLE file gives a decryptor, which must reject a
            // wrong password and accept the open one.
            var decryptor = new NPOI.POIFS.Crypt.EncryptionInfo(fs).Decryptor;
            Assert.False(decryptor.VerifyPassword("wrong"));
            Assert.True(decryptor.VerifyPassword("open"));

            // A write password alone leaves the file open and protects it read-only.
            ((IFileFormatPropertiesEncryption)properties).Password = "";
            // With Password cleared and PasswordWrite still set, the output is expected to be a
            // plain docx that carries read-only protection.
            var readOnly = PathOf("readonly.docx");
            new ReportingEngine().SaveProducedReport(result, docx, readOnly, properties);
            using (var doc = WordprocessingDocument.Open(readOnly, false))
            {
                var protection = doc.MainDocumentPart.DocumentSettingsPart.Settings.GetFirstChild<W.DocumentProtection>();
                Assert.Equal("readOnly", protection.Edit.InnerText);
                Assert.True(protection.Enforcement.Value);
                // The stored hash must decode to 64 bytes, that is 512 bits.
                Assert.Equal(64, Convert.FromBase64String(protection.HashValue.Value).Length);
                Assert.Contains("Name: Bob", doc.MainDocumentPart.Document.Body.InnerText);
            }

            // A .doc keeps none of its text readable once it has an open password.
            var docFormat = reporting.GetFileFormat("doc");
            // The source format stays docx; only the target is doc.
            var docProperties = reporting.GetOutputFormatProperties(docx, docFormat, new Support.PropertyValueList());
            ((IFileFormatPropertiesEncryption)docProperties).Enabled = true;
            ((IFileFormatPropertiesEncryption)docProperties).Password = "open";
            var lockedDoc = PathOf("locked.doc");
            new ReportingEngine().SaveProducedReport(result, docFormat, lockedDoc, docProperties);
            var docBytes = File.ReadAllBytes(lockedDoc);
            // Even encrypted, the file must start with the four signature bytes of an OLE
            // container.
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, docBytes.Take(4));
            // The text is searched as both UTF-16 and single-byte, because a .doc can store text
            // in either form.
            Assert.DoesNotContain("Name: Bob", System.Text.Encoding.Unicode.GetString(docBytes) + System.Text.Encoding.ASCII.GetString(docBytes));
        }

        [Fact]
        public void SavesPdfWithOpenPassword()
        {
            var result = Produce();
            var reporting = Host.GetReporting();
            var pdf = reporting.GetFileFormat("pdf");
            var properties = reporting.GetOutputFormatProperties(reporting.GetFileFormat("docx"), pdf, new Support.PropertyValueList());
            var encryption = (IFileFormatPropertiesEncryption)properties;
            encryption.Enabled = true;
            encryption.Password = "s3cret";

            var output = PathOf("report.pdf");
            new ReportingEngine().SaveProducedReport(result, pdf, output, properties);

            Assert.StartsWith("%PDF", File.ReadAllText(output).Substring(0, 4));
            // Opening without the password must fail, and opening with it must give the one-page
            // document.
            Assert.Throws<PdfSharp.Pdf.IO.PdfReaderException>(() => PdfSharp.Pdf.IO.PdfReader.Open(output, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).Dispose());
            using (var opened = PdfSharp.Pdf.IO.PdfReader.Open(output, "s3cret", PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Equal(1, opened.PageCount);
        }

        [Fact]
        public void OffersItsOutputFormatsAndSavesInThem()
        {
            // The app as Run registered it (the class is internal to the plug-in).
            var app = (IReportingApp)Activator.CreateInstance(typeof(ModuleInitializer).Assembly.GetType("JaldaRex.Reporting.ReportingApp.Word.WordApp"), Host);
            var formats = app.GetOutputFormats(null);
            // Formats are read by index, so their order is part of the check.
            Assert.Equal(new[] { "docx", "doc", "html", "pdf", "print" }, Enumerable.Range(0, formats.Count).Select(i => formats[i].Extension));
            Assert.Equal("Word Document (*.docx)", formats["docx"].Name);

            // Extension matching ignores case, so ".DOCM" is accepted.
            Assert.True(app.CanOpenExtension(".DOCM"));
            Assert.False(app.CanOpenFile("report.xlsx"));

            var reporting = Host.GetReporting();
            var docx = reporting.GetFileFormat("docx");
            var pdf = reporting.GetOutputFormatProperties(docx, reporting.GetFileFormat("pdf"), new Support.PropertyValueList());
            // PDF output offers compression and write-password settings, while html returns no
            // properties at all.
            Assert.True(pdf.UnknownSupports(out IFileFormatPropertiesCompression _));
            Assert.True(pdf.UnknownSupports(out IFileFormatPropertiesEncryptionWrite _));
            Assert.Null(reporting.GetOutputFormatProperties(docx, reporting.GetFileFormat("html"), new Support.PropertyValueList()));

            var result = Produce();
            var engine = new ReportingEngine();
            var doc = PathOf("report.doc");
            engine.SaveProducedReport(result, reporting.GetFileFormat("doc"), doc, null);
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, File.ReadAllBytes(doc).Take(4));
            // The unencrypted doc output is checked for the text in UTF-16.
            Assert.Contains("Name: Bob", System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(doc)));

            // Html goes with its pictures in the "<name>_files" folder beside it.
            var html = PathOf("report.html");
            engine.SaveProducedReport(result, reporting.GetFileFormat("html"), html, null);
            var page = File.ReadAllText(html);
            Assert.Contains("Name: Bob", page);
            // Two picture files are expected, the logo and the badge, each linked from the page by
            // its relative report_files path.
            var pictures = Directory.GetFiles(PathOf("report_files")).Select(Path.GetFileName).ToArray();
            Assert.Equal(2, pictures.Length);
            Assert.All(pictures, picture => Assert.Contains("report_files/" + picture, page));
        }
    }
}
