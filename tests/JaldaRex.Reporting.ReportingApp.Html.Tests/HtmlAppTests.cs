/*
 * Runs the Html reporting app end to end. A Host is passed to the module initializer, a template
 * page is written to a temporary file, opened through the registry's ".html" format, produced with
 * ReportingEngine and saved, and then the saved page text is checked. Single and Field read their
 * values from delegates, Table and Biff hand over workbooks written with NPOI, and Rows acts as
 * its own band cursor. In the pages, tags are written %%name%%, and %%name%%...%%/name%% surrounds
 * a band.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldaRex.Reporting.Engine;
using JaldaRex.Reporting.Interfaces;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using TagList = JaldaRex.Reporting.Interfaces.TagList;
using Xunit;

namespace HtmlAppTests
{
    // The host side made in the test: the process app, the template and its entities, and the data
    // behind them (a BIFF file for tables, a row cursor for bands).
    class Host : App
    {
        public Reporting GetReporting() => new ReportingClass();
        public string GetTemporaryPath() => Path.GetTempPath();
    }

    class Single : ITemplateSingleValue, IDataSingleValue
    {
        readonly Func<string> _value;
        public Single(string name, Func<string> value) { Name = name; _value = value; }
        public string Name { get; }
        public IDataSingleValue DataSingleValue => this;
        public object Value => _value();
        public string DisplayValue => _value();
    }

    class Field : ITemplateField, IDataSingleValue
    {
        /// <summary>
        /// The delegate runs on every read, so a Field over rows.Current gives the current row's
        /// name.
        /// </summary>
        readonly Func<string> _value;
        public Field(string name, Func<string> value) { Name = name; _value = value; }
        public string Name { get; }
        public object Value => _value();
        public string DisplayValue => _value();
        public IDataField DataField => null;
        public IDataObj DataObj => null;
        public string Format => "";
        public bool KeepSourceFormats => false;
    }

    // A column whose data the BI host hands over as a BIFF file.
    class Biff : ITemplateColumn, IDataColumn, IExportToBiff
    {
        readonly string _file;
        public Biff(string name, string file) { Name = name; _file = file; }
        public string Name { get; }
        public string ExportToBiff() => _file;
        public IDataTable DataTable => null;
        public IDataColumn DataColumn => this;
        /// <summary>
        /// Setters are ignored, so KeepSourceFormats stays false for a column.
        /// </summary>
        public bool KeepSourceFormats { get => false; set { } }
        public ITemplateTable Table => null;
        public string Format { get => ""; set { } }
        public string ID => Name;
        public int Index => 0;
        public DataType DataType => throw new NotSupportedException();
        public string ExportToCsv() => throw new NotSupportedException();
        IDataTable IDataColumn.DataTable => throw new NotSupportedException();
    }

    // A table the BI host hands over as a BIFF file, kept with its sheet formats.
    class Table : ITemplateTable, IDataTable, IExportToBiff
    {
        readonly string _file;
        public Table(string name, string file) { Name = name; _file = file; }
        public string Name { get; }
        public string ExportToBiff() => _file;
        public IDataTable DataTable => this;
        public ITemplateEntityList Columns => null;
        /// <summary>
        /// KeepSourceFormats is fixed at true and its setter is ignored; the table test expects the
        /// sheet's own bold, border and alignment in the page.
        /// </summary>
        public bool KeepSourceFormats { get => true; set { } }
        public bool IsEmpty => false;
        // Column lists are not read by the Html app.
        IDataColumnList IDataTable.Columns => throw new NotSupportedException();
        public bool HasColumns(int count, bool atLeast) => throw new NotSupportedException();
        int IDataColumnList.Count => throw new NotSupportedException();
        int IDataEntityList.Count => throw new NotSupportedException();
        int IBaseList.Count => throw new NotSupportedException();
        IDataColumn IDataColumnList.this[object index] => throw new NotSupportedException();
        IDataEntity IDataEntityList.this[object id] => throw new NotSupportedException();
        IDataEntityList IDataEntityList.GetListOf(Guid iid) => throw new NotSupportedException();
    }

    class Rows : ITemplateDataset, IDataDataset, IDataDatasetCursor
    {
        /// <summary>
        /// _row is the cursor position; GetCursor does not rewind it, only First and Reset set it
        /// back to 0.
        /// </summary>
        readonly string[] _names; int _row;
        public Rows(string name, params string[] names) { Name = name; _names = names; }
        public string Name { get; }
        public string Current => _names[_row];
        public IDataDataset DataDataset => this;
        public ITemplateFieldList Fields => null;
        public bool HasFields() => true;
        public IDataDatasetCursor GetCursor() => this;
        public void First() => _row = 0;
        public void Next() => _row++;
        public void Reset() => _row = 0;
        public bool EOF => _row >= _names.Length;
        public int RowCount => _names.Length;
        public void AddChildDataset(IDataDatasetCursor child) { }
        // A field of this band reads the current row.
        public bool TryOptimizeTag(ITag tag, out IDataSingleValue value)
        {
            // A field tag whose template entity is a Field is answered by that Field, whose
            // delegate reads the current row; any other tag gets null and false.
            value = (tag as ITagField)?.TemplateEntity as Field;
            return value != null;
        }
        public bool HasFields(int count, bool atLeast) => throw new NotSupportedException();
        IDataFieldList IDataDataset.Fields => throw new NotSupportedException();
        public bool TryOptimizeSingleValue(IDataField field, out IDataSingleValue value) => throw new NotSupportedException();
        int IBaseList.Count => throw new NotSupportedException();
        int IDataEntityList.Count => throw new NotSupportedException();
        int IDataFieldList.Count => throw new NotSupportedException();
        IDataEntity IDataEntityList.this[object id] => throw new NotSupportedException();
        IDataField IDataFieldList.this[object id] => throw new NotSupportedException();
        IDataEntityList IDataEntityList.GetListOf(Guid iid) => throw new NotSupportedException();
    }

    // Unknown names give no entity.
    class Template : ITemplate, ITemplateEntityList, ITemplateDataDocList
    {
        readonly Dictionary<string, ITemplateEntity> _entities;
        /// <summary>
        /// Entities are keyed by Name, so duplicate names make ToDictionary throw.
        /// </summary>
        public Template(IReportingFile file, params ITemplateEntity[] entities) { this.Template_ = file; _entities = entities.ToDictionary(e => e.Name); }
        IReportingFile Template_;
        IReportingFile ITemplate.Template => Template_;
        public IFileFormat Format => null;
        public string TemplateFile { get; set; }
        public ITemplateEntityList Entities => this;
        public TagList GetBands() => Template_.GetTags(this);
        /// <summary>
        /// The template serves as its own data document list, with Begin and End doing nothing.
        /// </summary>
        public ITemplateDataDocList GetDataDocs() => this;
        public void BeginProduce() { }
        public void EndProduce() { }
        public int Count => _entities.Count;
        /// <summary>
        /// The id is cast to string, so a non-string id throws InvalidCastException.
        /// </summary>
        public ITemplateEntity this[object id] => _entities.TryGetValue((string)id, out var e) ? e : null;
    }

    public class HtmlReportTests
    {
        /// <summary>
        /// Runs once, before the first test in this class, passing a new Host to
        /// ModuleInitializer.Run.
        /// </summary>
        static HtmlReportTests() => global::ModuleInitializer.Run(new Host());

        static string Temp(string extension, string text = null)
        {
            // A fresh GUID makes each path unique, so tests never share files; text, when given,
            // is written at once.
            var path = Path.Combine(Path.GetTempPath(), "html-app-" + Guid.NewGuid().ToString("N") + extension);
            if (text != null) File.WriteAllText(path, text);
            return path;
        }

        // Header row in bold with a bottom border, then a text row and a number row; skip leaves out
        // the first columns.
        static string MakeXls(int skip = 0)
        {
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet("Data");
            var header = workbook.CreateCellStyle();
            var bold = workbook.CreateFont();
            bold.IsBold = true;
            header.SetFont(bold);
            header.BorderBottom = BorderStyle.Thin;
            // The rows are a header row, a text row and a number row; with skip 1 only the second
            // column is kept, so MakeXls(1) gives Qty, 12 and 3.
            var data = new object[,] { { "Item", "Qty" }, { "Pear & Plum", 12.0 }, { "Apple", 3.0 } };
            for (int r = 0; r < 3; r++)
            {
                var row = sheet.CreateRow(r);
                // Sheet column c takes data column c + skip, so skip 0 writes both columns and
                // skip 1 writes one.
                for (int c = 0; c < 2 - skip; c++)
                {
                    var cell = row.CreateCell(c);
                    var value = data[r, c + skip];
                    // Doubles are set as numeric cells and strings as text cells; the table test
                    // expects these to come out right- and left-aligned.
                    if (value is double d) cell.SetCellValue(d); else cell.SetCellValue((string)value);
                    if (r == 0) cell.CellStyle = header;
                }
            }
            var path = Temp(".xls");
            // Disposing the stream flushes the workbook to disk before the path is returned.
            using (var stream = File.Create(path)) workbook.Write(stream);
            return path;
        }

        // Opens the template through the registry, produces it with the reporting engine and saves it
        // as html; returns the saved page.
        static string Produce(string templateText, params ITemplateEntity[] entities)
        {
            Reporting reporting = new ReportingClass();
            // The lookup accepts the extension with its leading dot.
            var format = reporting.GetFileFormat(".html");
            var template = Temp(".html", templateText);
            var output = Temp(".html");
            // The finally block deletes both temporary pages whether or not producing and saving
            // succeed; the saved text is read before that happens.
            try
            {
                var engine = new ReportingEngine();
                // The opened page becomes the template's file, and entities may be passed in any
                // order because Template keys them by name.
                var result = engine.ProduceTemplate(new Template(reporting.OpenFile(template, format), entities));
                engine.SaveProducedReport(result, format, output, null);
                return File.ReadAllText(output);
            }
            finally { File.Delete(template); File.Delete(output); }
        }

        [Fact]
        public void ProducesValuesTableAndRepeatedBand()
        {
            var xls = MakeXls();
            // The first argument is the band name matched by %%staff%%, and the rest are its rows.
            var rows = new Rows("staff", "Ann", "Bob & Co");
            var html = Produce(
                "<html><body><h1>%%title%%</h1>\r\n%%sales%%\r\n<ul>%%staff%%<li>%%name%%</li>%%/staff%%</ul></body></html>",
                new Single("title", () => "Sales & Staff"), new Table("sales", xls), rows, new Field("name", () => rows.Current));
            // The workbook file is needed only during production, so it is removed right after.
            File.Delete(xls);

            // Values are HTML-escaped, so & becomes &amp;.
            Assert.Contains("<h1>Sales &amp; Staff</h1>", html);
            // The band's content repeats once per row and the band markers disappear.
            Assert.Contains("<ul><li>Ann</li><li>Bob &amp; Co</li></ul>", html);
            // No tag markers remain once every known tag has been replaced.
            Assert.DoesNotContain("%%", html);

            // The sheet comes out as a table with the sheet's own formats.
            var cells = html.Split(new[] { "<td " }, StringSplitOptions.None).Skip(1).ToArray();
            // Splitting on "<td " leaves one piece per cell: 2 columns by 3 rows gives 6, in row
            // order Item, Qty, Pear & Plum, 12, Apple, 3.
            Assert.Equal(6, cells.Length);
            // The generated table starts with collapsed borders and no cell spacing.
            Assert.StartsWith("<table cellspacing=0 style=\"border-collapse:collapse;\">", html.Substring(html.IndexOf("<table")));
            Assert.EndsWith(">Item</td>\r\n", cells[0]);
            // Only the header cell carries the bold font and the thin bottom border set on the
            // header style.
            Assert.Contains("Font-weight: bold;", cells[0]);
            Assert.Contains("Border-Bottom:1px solid #000000;", cells[0]);
            Assert.EndsWith(">Pear &amp; Plum</td>\r\n", cells[2]);
            Assert.DoesNotContain("bold", cells[2]);
            // Text cells align left and numeric cells right, and 12.0 prints as 12.
            Assert.Contains("text-align:left;", cells[2]);
            Assert.Contains("text-align:right;", cells[3]);
            Assert.Contains(">12</td>", cells[3]);
            Assert.Contains(">3</td>", cells[5]);
        }

        [Fact]
        public void UnknownTagStaysAndEmptyBandIsRemoved()
        {
            // Rows("staff") has no names, so the band is empty; %%nope%% matches no entity because
            // Template returns null for unknown names.
            var html = Produce("<p>%%nope%% %%title%%</p><ul>%%staff%%<li>%%name%%</li>%%/staff%%</ul>",
                new Single("title", () => "T"), new Rows("staff"), new Field("name", () => "x"));

            // An unknown tag is left as written, and an empty band is removed along with its
            // markers and content; any leading byte-order mark is trimmed before comparing.
            Assert.Equal("<p>%%nope%% T</p><ul></ul>", html.TrimStart('\uFEFF'));
        }

        [Fact]
        public void ColumnsInTableRowRepeatTheRowPerValue()
        {
            // items has both columns and quantities only the Qty column; the expected output takes
            // the item values from the first column of the two-column sheet.
            string items = MakeXls(), quantities = MakeXls(1);
            var html = Produce("<table><tr><td>%%qty%%</td><td>%%item%%</td></tr></table>",
                new Biff("item", items), new Biff("qty", quantities));
            File.Delete(items); File.Delete(quantities);

            // The row holding the tags is repeated once per sheet row, three times in all, and
            // each tag takes its value from the same row of its own column, header row included.
            Assert.Equal("<table><tr><td>Qty</td><td>Item</td></tr><tr><td>12</td><td>Pear &amp; Plum</td></tr><tr><td>3</td><td>Apple</td></tr></table>",
                html.TrimStart('\uFEFF'));
        }
    }
}
