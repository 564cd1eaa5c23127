/*
 * Runs the Excel reporting app end to end. Each test writes a template workbook with ClosedXML
 * into its own temp folder and hands the reporting engine hand-made entities for the tags in it.
 * It then saves the produced report as xlsx, xls, pdf or html and reads the file back to check
 * cell text, row heights, pictures and passwords. The static constructor runs the module
 * initializer with a Host and keeps one registry for all tests. The engine looks entities up by
 * tag name in a TestTemplate, and a single Rows object serves as the band's dataset and as its
 * cursor, whose current row each Field reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using JaldaRex.Reporting.Engine;
using JaldaRex.Reporting.Interfaces;
using NPOI.HSSF.UserModel;
using Xunit;
using PropertyValueList = JaldaRex.Reporting.Support.PropertyValueList;

namespace JaldaRex.Reporting.ReportingApp.Excel.Tests
{
    // The host side, made in the test: the app registry, a template's entities and the data the
    // BI host would hand over (a BIFF file for tables, an image file, a dataset cursor).
    class Host : App
    {
        /// <summary>
        /// A new ReportingClass is returned on each call, not the static Registry.
        /// </summary>
        public Interfaces.Reporting GetReporting() => new ReportingClass();
        public string GetTemporaryPath() => Path.GetTempPath();
    }

    /// <summary>
    /// The delegate is called each time Value or DisplayValue is read, so the value is taken when
    /// the engine asks for it. DisplayValue uses the invariant culture, so 12.5 is shown as "12.5"
    /// on any machine.
    /// </summary>
    class Value : ITemplateSingleValue, IDataSingleValue
    {
        readonly Func<object> _value;
        public Value(string name, Func<object> value) { Name = name; _value = value; }
        public string Name { get; }
        public IDataSingleValue DataSingleValue => this;
        object IDataSingleValue.Value => _value();
        public string DisplayValue => Convert.ToString(_value(), System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The table's content comes only from the BIFF file path that ExportToBiff returns. Every
    /// column and entity list reports zero items and HasColumns accepts any count, so the shape of
    /// the output comes from the file alone.
    /// </summary>
    class Table : ITemplateTable, IDataTable, IExportToBiff
    {
        readonly string _biff;
        public Table(string name, string biff) { Name = name; _biff = biff; }
        public string Name { get; }
        public IDataTable DataTable => this;
        ITemplateEntityList ITemplateTable.Columns => null;
        public bool KeepSourceFormats { get; set; } = true;
        public string ExportToBiff() => _biff;
        IDataColumnList IDataTable.Columns => this;
        public bool HasColumns(int numberOfColumns, bool atLeast) => true;
        public bool IsEmpty => false;
        int IDataColumnList.Count => 0;
        IDataColumn IDataColumnList.this[object index] => null;
        int IDataEntityList.Count => 0;
        IDataEntity IDataEntityList.this[object index] => null;
        IDataEntityList IDataEntityList.GetListOf(Guid iid) => null;
        int IBaseList.Count => 0;
    }

    // A table whose properties let it grow sideways.
    class LateralTable : Table
    {
        /// <summary>
        /// Properties is exposed as the IPropertyValueList that the app reads. The ExpandLaterally
        /// flag set below is what makes the sideways test insert cells to the right of the tag.
        /// </summary>
        [Implements(typeof(IPropertyValueList))]
        public readonly PropertyValueList Properties = new PropertyValueList();
        public LateralTable(string name, string biff) : base(name, biff) { Properties.SetBool("ExcelTableTag.ExpandLaterally", true); }
    }

    /// <summary>
    /// ExportToFile returns the path of an existing image file for the app to place.
    /// </summary>
    class Image : ITemplateImage, IDataImage, IExportToFile
    {
        readonly string _file;
        public Image(string name, string file) { Name = name; _file = file; }
        public string Name { get; }
        public IDataImage DataImage => this;
        public string ExportToFile() => _file;
    }

    // A field of the band's dataset: the cursor hands its tag the current row's value.
    class Field : ITemplateField, IDataSingleValue
    {
        /// <summary>
        /// The field reads column _column of whatever row the shared Rows cursor is on, so its
        /// value changes as Next advances Row.
        /// </summary>
        readonly Rows _rows; readonly int _column;
        public Field(string name, Rows rows, int column) { Name = name; _rows = rows; _column = column; }
        public string Name { get; }
        public IDataField DataField => null;
        public IDataObj DataObj => null;
        public string Format => "";
        public bool KeepSourceFormats => false;
        /// <summary>
        /// With the three staff rows and Row at 1, column 0 gives "Bob" and column 1 gives 42.0.
        /// </summary>
        public object Value => _rows[_column];
        public string DisplayValue => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    class Rows : ITemplateDataset, IDataDataset, IDataDatasetCursor
    {
        /// <summary>
        /// Row is the one cursor position, and every Field built on this Rows shares it.
        /// </summary>
        readonly object[][] _rows; public int Row;
        public Rows(string name, params object[][] rows) { Name = name; _rows = rows; }
        public string Name { get; }
        public object this[int column] => _rows[Row][column];
        public IDataDataset DataDataset => this;
        ITemplateFieldList ITemplateDataset.Fields => null;
        IDataFieldList IDataDataset.Fields => null;
        public bool HasFields(int numberOfFields, bool atLeast) => true;
        /// <summary>
        /// Only one cursor exists. GetCursor resets Row to 0 and returns this object, so asking
        /// again restarts the iteration for every field.
        /// </summary>
        public IDataDatasetCursor GetCursor() { Row = 0; return this; }
        public void First() => Row = 0;
        public void Next() => Row++;
        public void Reset() => Row = 0;
        /// <summary>
        /// With three rows, Row reaches 3 after three calls to Next, and EOF turns true.
        /// </summary>
        public bool EOF => Row >= _rows.Length;
        public int RowCount => _rows.Length;
        public void AddChildDataset(IDataDatasetCursor child) { }
        /// <summary>
        /// A tag whose template entity is a Field is handed back as its own single value, so the
        /// band reads the row value straight from the Field. Any other tag gives null and false.
        /// </summary>
        public bool TryOptimizeTag(ITag tag, out IDataSingleValue value)
        {
            value = (tag as ITagTemplateEntity)?.TemplateEntity as Field;
            return value != null;
        }
        /// <summary>
        /// The field-based shortcut always declines.
        /// </summary>
        public bool TryOptimizeSingleValue(IDataField field, out IDataSingleValue value) { value = null; return false; }
        int IDataFieldList.Count => 0;
        IDataField IDataFieldList.this[object index] => null;
        int IDataEntityList.Count => 0;
        IDataEntity IDataEntityList.this[object index] => null;
        IDataEntityList IDataEntityList.GetListOf(Guid iid) => null;
        int IBaseList.Count => 0;
    }

    /// <summary>
    /// Entities are keyed by Name, so ToDictionary throws if two entities share a name. Lookups by
    /// an unknown name or by a non-string id give null.
    /// </summary>
    class TestTemplate : ITemplate, ITemplateEntityList, ITemplateDataDocList
    {
        readonly Dictionary<string, ITemplateEntity> _entities;
        public TestTemplate(IReportingFile file, params ITemplateEntity[] entities) { TemplateFile = file; _entities = entities.ToDictionary(e => e.Name); }
        public IReportingFile TemplateFile;
        public IReportingFile Template => TemplateFile;
        /// <summary>
        /// This explicit string property is its own auto-property, separate from the public
        /// IReportingFile field of the same name.
        /// </summary>
        string ITemplate.TemplateFile { get; set; }
        public IFileFormat Format => null;
        public ITemplateEntityList Entities => this;
        /// <summary>
        /// Bands are found by asking the opened file for its tags, with this template as the entity
        /// list.
        /// </summary>
        public TagList GetBands() => TemplateFile.GetTags(this);
        public ITemplateDataDocList GetDataDocs() => this;
        public void BeginProduce() { }
        public void EndProduce() { }
        public int Count => _entities.Count;
        // Like the host's list: a name it does not know gives no entity.
        public ITemplateEntity this[object id] => id is string s && _entities.TryGetValue(s, out var e) ? e : null;
    }

    public class ExcelAppTests : IDisposable
    {
        /// <summary>
        /// One registry is shared by all tests in the class. It is built only after the module
        /// initializer has run with a Host.
        /// </summary>
        static readonly Interfaces.Reporting Registry;
        static ExcelAppTests()
        {
            global::ModuleInitializer.Run(new Host());
            Registry = new ReportingClass();
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder. The "N"
        /// format gives the GUID without dashes.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "excel-app-" + Guid.NewGuid().ToString("N"));
        public ExcelAppTests() { Directory.CreateDirectory(_dir); }
        /// <summary>
        /// The folder is deleted recursively, and any failure to delete is ignored, so a file still
        /// held open does not fail the test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }
        string PathOf(string name) => Path.Combine(_dir, name);

        /// <summary>
        /// Always writes template.xlsx with one sheet named "Report", so a second call in the same
        /// test overwrites the first file.
        /// </summary>
        string MakeTemplate(Action<IXLWorksheet> fill)
        {
            var path = PathOf("template.xlsx");
            using (var wb = new XLWorkbook())
            {
                fill(wb.AddWorksheet("Report"));
                wb.SaveAs(path);
            }
            return path;
        }

        /// <summary>
        /// Writes a 3-row by 2-column sheet: a header row of strings, then two country rows with
        /// their numbers.
        /// </summary>
        string MakeBiff()
        {
            var wb = new HSSFWorkbook();
            var sheet = wb.CreateSheet("Data");
            var rows = new[] { new object[] { "Country", "Sales" }, new object[] { "France", 12.5 }, new object[] { "Spain", 7.0 } };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Strings become text cells and every other value is cast to double, so
                    // non-string entries must be boxed doubles. 7.0 is read back later as "7".
                    if (rows[r][c] is string s) row.CreateCell(c).SetCellValue(s);
                    else row.CreateCell(c).SetCellValue((double)rows[r][c]);
                }
            }
            var path = PathOf("table.xls");
            using (var fs = File.Create(path)) wb.Write(fs);
            return path;
        }

        /// <summary>
        /// A solid red bitmap of the given size is saved as PNG. The same path is used on every
        /// call.
        /// </summary>
        string MakePng(int width, int height)
        {
            var path = PathOf("logo.png");
            using (var bitmap = new System.Drawing.Bitmap(width, height))
            {
                using (var g = System.Drawing.Graphics.FromImage(bitmap)) g.Clear(System.Drawing.Color.Red);
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            }
            return path;
        }

        (IReportingFile produced, ReportingEngine engine) Produce(string templatePath, params ITemplateEntity[] entities)
        {
            // The engine is returned along with the produced file because SaveProducedReport is
            // called on the same engine that produced it.
            var file = Registry.OpenFile(templatePath, Registry.GetFileFormat("xlsx"));
            var template = new TestTemplate(file, entities);
            var engine = new ReportingEngine();
            return (engine.ProduceTemplate(template), engine);
        }

        [Fact]
        public void ProducesValueTableImageAndBandIntoXlsx()
        {
            // A1 holds a value tag, A3 a table, A5 an image, and rows 7 to 9 hold a band with two
            // field tags between its open and close markers. "End" at A11 marks the bottom.
            var template = MakeTemplate(ws =>
            {
                ws.Cell("A1").Value = "<title>";
                ws.Cell("A3").Value = "<sales>";
                ws.Cell("A5").Value = "<logo>";
                ws.Cell("A7").Value = "<staff>";
                ws.Cell("A8").Value = "<name>";
                ws.Cell("B8").Value = "<age>";
                ws.Cell("A9").Value = "</staff>";
                ws.Cell("A11").Value = "End";
            });
            var staff = new Rows("staff", new object[] { "Ann", 31.0 }, new object[] { "Bob", 42.0 }, new object[] { "Cid", 27.0 });
            var (produced, engine) = Produce(template,
                new Value("title", () => "Quarterly report"),
                new Table("sales", MakeBiff()),
                new Image("logo", MakePng(40, 30)),
                staff,
                new Field("name", staff, 0),
                new Field("age", staff, 1));

            var output = PathOf("out.xlsx");
            engine.SaveProducedReport(produced, Registry.GetFileFormat("xlsx"), output, null);

            using (var wb = new XLWorkbook(output))
            {
                var ws = wb.Worksheet(1);
                // Maps each used cell's address to its invariant-culture text, so numbers compare
                // as "12.5" and "7".
                var cells = ws.CellsUsed().ToDictionary(c => c.Address.ToString(), c => c.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal("Quarterly report", cells["A1"]);
                // The 3-row table fills A3:B5, so one template row becomes three and everything
                // below it moves down by two.
                Assert.Equal(new[] { "Country", "Sales", "France", "12.5", "Spain", "7" }, new[] { cells["A3"], cells["B3"], cells["A4"], cells["B4"], cells["A5"], cells["B5"] });
                var names = ws.Column(1).CellsUsed().Select(c => c.GetString()).ToList();
                // The band's exact rows depend on how its marker rows are handled, so Ann is found
                // by searching column A instead of at a fixed address.
                var ann = names.IndexOf("Ann");
                // On failure, the message dumps every cell so the whole sheet layout is visible.
                Assert.True(ann > 0, string.Join("|", cells.Select(kv => kv.Key + "=" + kv.Value)));
                Assert.Equal(new[] { "Ann", "Bob", "Cid" }, names.Skip(ann).Take(3));
                var annRow = ws.Column(1).CellsUsed().First(c => c.GetString() == "Ann").Address.RowNumber;
                Assert.Equal(new[] { 31.0, 42.0, 27.0 }, Enumerable.Range(annRow, 3).Select(r => ws.Cell(r, 2).GetDouble()));
                // No cell may still hold tag text, so every tag, band marker included, has been
                // replaced or removed.
                Assert.DoesNotContain(cells.Values, v => v.Contains("<"));
                // "End" stays the last name in column A, so all band rows were inserted above it.
                Assert.Equal("End", names.Last());
                // The image tag's row moved down by the two rows the table added.
                Assert.Equal("A7", Assert.Single(ws.Pictures).TopLeftCell.Address.ToString());
            }
        }

        [Fact]
        public void BandRepeatsTheTextAndHeightOfItsRowsForEachRecord()
        {
            // Row 2 opens the band, row 3 is its body with a fixed "years" text between two
            // fields, and row 4 closes it.
            var template = MakeTemplate(ws =>
            {
                ws.Cell("A2").Value = "<staff>";
                ws.Cell("A3").Value = "<name>";
                ws.Cell("B3").Value = "years";
                ws.Cell("C3").Value = "<age>";
                ws.Row(3).Height = 30;
                ws.Cell("A4").Value = "</staff>";
            });
            var staff = new Rows("staff", new object[] { "Ann", 31.0 }, new object[] { "Bob", 42.0 });
            var (produced, engine) = Produce(template, staff, new Field("name", staff, 0), new Field("age", staff, 1));
            var output = PathOf("band.xlsx");
            engine.SaveProducedReport(produced, Registry.GetFileFormat("xlsx"), output, null);

            using (var wb = new XLWorkbook(output))
            {
                var ws = wb.Worksheet(1);
                // Both marker rows are gone: Ann's record lands in row 2 and Bob's in row 3, each
                // repeating the literal "years".
                Assert.Equal(new[] { "Ann", "years", "31", "Bob", "years", "42" }, new[] { "A2", "B2", "C2", "A3", "B3", "C3" }.Select(a => ws.Cell(a).GetString()));
                // Each generated row copies the 30-point height of template row 3.
                Assert.Equal(new[] { 30.0, 30.0 }, new[] { ws.Row(2).Height, ws.Row(3).Height });
            }
        }

        [Fact]
        public void ValueBesideATableThatGrowsSidewaysMovesRight()
        {
            // The sales tag at A3 sits left of the title tag at B3.
            var template = MakeTemplate(ws => { ws.Cell("A3").Value = "<sales>"; ws.Cell("B3").Value = "<title>"; });
            var (produced, engine) = Produce(template, new Value("title", () => "Quarterly report"), new LateralTable("sales", MakeBiff()));
            var output = PathOf("lateral.xlsx");
            engine.SaveProducedReport(produced, Registry.GetFileFormat("xlsx"), output, null);

            // The 2-column table takes A3:B3, so the title is shifted from B3 to C3 instead of
            // being overwritten.
            using (var wb = new XLWorkbook(output))
                Assert.Equal(new[] { "Country", "Sales", "Quarterly report" }, new[] { "A3", "B3", "C3" }.Select(a => wb.Worksheet(1).Cell(a).GetString()));
        }

        /// <summary>
        /// A1 gets the given text and A2 a title tag, which the tests below read back.
        /// </summary>
        string MakeSmallTemplate(string text) => MakeTemplate(ws => { ws.Cell("A1").Value = text; ws.Cell("A2").Value = "<title>"; });

        [Fact]
        public void SavesPdfThatOpensOnlyWithItsPassword()
        {
            var (produced, engine) = Produce(MakeSmallTemplate("Secret"), new Value("title", () => "Quarterly report"));
            var values = new PropertyValueList();
            values.SetBool("FileFormat.Encryption.Enabled", true);
            // Encryption is switched on through the value list before the pdf properties are made.
            // The password is then set on the encryption interface those properties expose.
            var properties = Registry.GetOutputFormatProperties(Registry.GetFileFormat("xlsx"), Registry.GetFileFormat("pdf"), values);
            Assert.True(properties.UnknownSupports(out IFileFormatPropertiesEncryption encryption));
            encryption.Password = "open-me";

            var output = PathOf("out.pdf");
            engine.SaveProducedReport(produced, Registry.GetFileFormat("pdf"), output, properties);

            // The file must start with the PDF header bytes.
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(output), 0, 4));
            // Without a password, pdftotext must fail with a non-zero exit code.
            Assert.NotEqual(0, PdfToText(output, null, out _));
            // With the right password, it must succeed and give both the template's literal text
            // and the replaced value.
            Assert.Equal(0, PdfToText(output, "open-me", out var text));
            Assert.Contains("Secret", text);
            Assert.Contains("Quarterly report", text);
        }

        [Fact]
        public void SavesHtmlWithItsPicturesInItsFilesFolder()
        {
            // The value tag goes in A1 and the image tag in A3.
            var template = MakeTemplate(ws => { ws.Cell("A1").Value = "<title>"; ws.Cell("A3").Value = "<logo>"; });
            var (produced, engine) = Produce(template, new Value("title", () => "Quarterly report"), new Image("logo", MakePng(40, 30)));

            var output = PathOf("page.html");
            engine.SaveProducedReport(produced, Registry.GetFileFormat("html"), output, null);

            var html = File.ReadAllText(output);
            Assert.Contains("Quarterly report", html);
            // The zip the composer makes holds the page and its "<name>_files" folder only.
            var picture = System.Text.RegularExpressions.Regex.Match(html, "<img[^>]* src=\"([^\"]+)\"", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
            Assert.StartsWith("page_files/", picture);
            Assert.True(File.Exists(PathOf(picture)), picture);
        }

        static int PdfToText(string pdf, string password, out string text)
        {
            // -upw passes the user password. The pdf path is quoted so spaces survive, and "-"
            // sends the text to standard output.
            var args = (password == null ? "" : "-upw " + password + " ") + "\"" + pdf + "\" -";
            using (var p = Process.Start(new ProcessStartInfo("pdftotext", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                text = p.StandardOutput.ReadToEnd();
                // Standard error is drained and discarded; only the exit code and the extracted
                // text are returned.
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        [Fact]
        public void LeavesUnknownTagsAsWritten()
        {
            // An unknown tag in A1 sits beside a known title tag in A2.
            var (produced, engine) = Produce(MakeSmallTemplate("<nosuchentity>"), new Value("title", () => "Quarterly report"));
            var output = PathOf("unknown.xlsx");
            engine.SaveProducedReport(produced, Registry.GetFileFormat("xlsx"), output, null);

            using (var wb = new XLWorkbook(output))
            {
                // The unknown tag keeps its literal text while the known tag in the next cell is
                // still replaced.
                Assert.Equal("<nosuchentity>", wb.Worksheet(1).Cell("A1").GetString());
                Assert.Equal("Quarterly report", wb.Worksheet(1).Cell("A2").GetString());
            }
        }

        [Fact]
        public void SingleValuesKeepTheTextAroundThemAndTakeTheClosedForm()
        {
            // A1 has text before an open tag, and A2 uses the self-closing form.
            var template = MakeTemplate(ws => { ws.Cell("A1").Value = "$<total>"; ws.Cell("A2").Value = "<total/>"; });
            var (produced, engine) = Produce(template, new Value("total", () => "12"));
            var output = PathOf("values.xlsx");
            engine.SaveProducedReport(produced, Registry.GetFileFormat("xlsx"), output, null);

            using (var wb = new XLWorkbook(output))
            {
                // The "$" around the tag is kept, giving "$12".
                Assert.Equal("$12", wb.Worksheet(1).Cell("A1").GetString());
                Assert.Equal("12", wb.Worksheet(1).Cell("A2").GetString());
            }
        }

        [Fact]
        public void OffersEncryptionForWorkbooksAndPagesForPdfOnly()
        {
            var xlsx = Registry.GetFileFormat("xlsx");
            var values = new PropertyValueList();

            // The same value list is passed to every call, so properties made from it write their
            // settings back into it.
            var pdf = Registry.GetOutputFormatProperties(xlsx, Registry.GetFileFormat("pdf"), values);
            Assert.True(pdf.UnknownSupports(out IFileFormatPropertiesEncryption _));
            Assert.True(pdf.UnknownSupports(out IFileFormatPropertiesCustomPages pages));
            pages.PageRange = "2-3";
            // Setting PageRange on the pdf properties stores "2-3" in that list under the
            // CustomPages key.
            Assert.Equal("2-3", ((IPropertyValueList)values).Strings["FileFormat.CustomPages.PageRange"]);

            var workbook = Registry.GetOutputFormatProperties(xlsx, xlsx, values);
            // An xlsx-to-xlsx save offers writing an encrypted workbook.
            Assert.True(workbook.UnknownSupports(out IFileFormatPropertiesEncryptionWrite _));
            // The app's own objects: a workbook takes passwords, only pdf takes a page range.
            var app = new ExcelApp(new Host());
            // ExcelApp is asked directly whether its objects for xlsx and pdf carry the password
            // and page-range interfaces.
            var forXlsx = app.GetOutputFormatProperties(xlsx, (FileFormatBaseProperties)workbook);
            Assert.True(forXlsx is IFileFormatPropertiesEncryptionWrite);
            Assert.False(forXlsx is IFileFormatPropertiesCustomPages);
            Assert.True(app.GetOutputFormatProperties(Registry.GetFileFormat("pdf"), (FileFormatBaseProperties)pdf) is IFileFormatPropertiesCustomPages);

            // Html output has no format properties, so the registry returns null.
            Assert.Null(Registry.GetOutputFormatProperties(xlsx, Registry.GetFileFormat("html"), values));
        }

        [Fact]
        public void SavesWorkbooksThatOpenOnlyWithTheirPassword()
        {
            // Each pass opens a fresh template and engine. Both formats are read back through
            // ReadA2, which picks its reader by extension.
            foreach (var ext in new[] { "xlsx", "xls" })
            {
                var (produced, engine) = Produce(MakeSmallTemplate("Locked"), new Value("title", () => "Quarterly report"));
                var values = new PropertyValueList();
                values.SetBool("FileFormat.Encryption.Enabled", true);
                var properties = Registry.GetOutputFormatProperties(Registry.GetFileFormat("xlsx"), Registry.GetFileFormat(ext), values);
                Assert.True(properties.UnknownSupports(out IFileFormatPropertiesEncryption encryption));
                encryption.Password = "open-me";
                var output = PathOf("locked." + ext);
                engine.SaveProducedReport(produced, Registry.GetFileFormat(ext), output, properties);

                Assert.Equal("Quarterly report", ReadA2(output, "open-me"));
                // A wrong password must throw. For xlsx it throws UnauthorizedAccessException from
                // ReadA2, and for xls whatever the Aspose loader throws.
                Assert.ThrowsAny<Exception>(() => ReadA2(output, "wrong"));
            }
        }

        /// <summary>
        /// Returns the text of A2 from a password-protected workbook. It uses Aspose.Cells for
        /// .xls; for any other path it decrypts with NPOI and reads the result with ClosedXML.
        /// </summary>
        static string ReadA2(string path, string password)
        {
            var bytes = File.ReadAllBytes(path);
            if (path.EndsWith(".xls"))
            {
                // NPOI 2.7.2 reads no encrypted BIFF; the replacement library's reader decrypts it.
                var wb = new Aspose.Cells.Workbook(path, new Aspose.Cells.LoadOptions { Password = password });
                // Aspose's cell indexes start at zero, so [1, 0] is A2.
                return wb.Worksheets[0].Cells[1, 0].StringValue;
            }
            // NPOI finds its agile decryptor by name, in an assembly that must be loaded first.
            GC.KeepAlive(typeof(NPOI.POIFS.Crypt.Agile.AgileDecryptor));
            // An encrypted xlsx is an OLE compound file that holds the encryption info and the
            // encrypted package, so POIFS opens it from the raw bytes.
            var fs = new NPOI.POIFS.FileSystem.POIFSFileSystem(new MemoryStream(bytes));
            var decryptor = NPOI.POIFS.Crypt.Decryptor.GetInstance(new NPOI.POIFS.Crypt.EncryptionInfo(fs));
            // A wrong password fails here, before any decryption is attempted.
            if (!decryptor.VerifyPassword(password)) throw new UnauthorizedAccessException();
            var plain = new MemoryStream();
            // Copies the decrypted package in 8 KB chunks until Read returns 0.
            using (var s = decryptor.GetDataStream(fs)) { var buf = new byte[8192]; int n; while ((n = s.Read(buf, 0, buf.Length)) > 0) plain.Write(buf, 0, n); }
            // The stream is rewound so ClosedXML reads the package from its start.
            plain.Position = 0;
            using (var wb = new XLWorkbook(plain)) return wb.Worksheet(1).Cell("A2").GetString();
        }
    }
}
