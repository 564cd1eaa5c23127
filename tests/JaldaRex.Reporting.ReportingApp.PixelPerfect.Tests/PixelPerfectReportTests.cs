/*
 * Runs the reporting engine end to end over a pixel-perfect layout and checks the CSV it writes.
 * HostApp is handed to ModuleInitializer.Run in the test class's static constructor, before the
 * first test of that class. ProduceCsv opens a layout file in the "npx" format and wraps it in a
 * TestTemplate that carries a single value, a two-row dataset and two fields. ReportingEngine then
 * produces it as semicolon-separated CSV into a temporary file, which is read back and deleted.
 * The three tests feed it the plain layout, a layout whose level list names a level under an
 * unlisted one, and the same layout saved encoded, and each expects the same three lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JaldaRex.Reporting.Engine;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.PixelPerfect;
using PropertyValueList = JaldaRex.Reporting.Support.PropertyValueList;
using Xunit;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect.Tests
{
    // The host side made in the test: the process app, a template with its entities, and a dataset
    // whose cursor hands each field tag the value of the current row.
    class HostApp : Interfaces.App
    {
        /// <summary>
        /// Each call hands out a new ReportingClass, so nothing is shared through the host.
        /// </summary>
        public Interfaces.Reporting GetReporting() => new ReportingClass();
        public string GetTemporaryPath() => Path.GetTempPath();
    }

    /// <summary>
    /// Serves as both the template entity and its data: DataSingleValue returns the object itself,
    /// and DisplayValue converts the stored value with Convert.ToString, which gives an empty
    /// string for null.
    /// </summary>
    class SingleValue : ITemplateSingleValue, IDataSingleValue
    {
        readonly object _value;
        public SingleValue(string name, object value) { Name = name; _value = value; }
        public string Name { get; }
        public IDataSingleValue DataSingleValue => this;
        public object Value => _value;
        public string DisplayValue => Convert.ToString(_value);
    }

    /// <summary>
    /// Carries only a name: its data members return null and its format is empty, so the values of
    /// the "name" and "age" cells are looked up by name in Rows.TryOptimizeTag.
    /// </summary>
    class Field : ITemplateField
    {
        public Field(string name) { Name = name; }
        public string Name { get; }
        public IDataField DataField => null;
        public IDataObj DataObj => null;
        public string Format => "";
        public bool KeepSourceFormats => false;
    }

    /// <summary>
    /// Acts as template dataset, data dataset and its own cursor at once, so GetCursor returns the
    /// same object and every cursor shares one row index. First and Reset set the index back to 0
    /// and Next advances it. EOF turns true once the index reaches the row count, which for the two
    /// staff rows happens after two Next calls.
    /// </summary>
    class Rows : ITemplateDataset, IDataDataset, IDataDatasetCursor
    {
        /// <summary>
        /// One name-to-value map per row; _row indexes the current row.
        /// </summary>
        readonly Dictionary<string, object>[] _rows; int _row;
        public Rows(string name, params Dictionary<string, object>[] rows) { Name = name; _rows = rows; }
        public string Name { get; }
        public IDataDataset DataDataset => this;
        public ITemplateFieldList Fields => null;
        public bool HasFields(int numberOfFields, bool atLeast) => true;
        public IDataDatasetCursor GetCursor() => this;
        public void First() => _row = 0;
        public void Next() => _row++;
        public void Reset() => _row = 0;
        public bool EOF => _row >= _rows.Length;
        public int RowCount => _rows.Length;
        public void AddChildDataset(IDataDatasetCursor child) { }
        /// <summary>
        /// Only field tags get a value, with the tag entity's name used as the key into the current
        /// row. The Cell captures the dataset rather than a row, so it reads whichever row the
        /// cursor is on when Value is asked. For example, one Cell for "age" gives 41.5 on the
        /// first row and 29 after Next. Any other tag gets null and false.
        /// </summary>
        public bool TryOptimizeTag(ITag tag, out IDataSingleValue value)
        {
            var name = (tag as ITagField)?.TemplateEntity.Name;
            value = name == null ? null : new Cell(() => _rows[_row][name]);
            return value != null;
        }
        public bool TryOptimizeSingleValue(IDataField field, out IDataSingleValue value) { value = null; return false; }

        // The field list side of the dataset is not read by the app or the engine.
        IDataFieldList IDataDataset.Fields => throw new NotSupportedException();
        int IDataFieldList.Count => throw new NotSupportedException();
        IDataField IDataFieldList.this[object index] => throw new NotSupportedException();
        int IDataEntityList.Count => throw new NotSupportedException();
        IDataEntity IDataEntityList.this[object indexOrId] => throw new NotSupportedException();
        IDataEntityList IDataEntityList.GetListOf(Guid iid) => throw new NotSupportedException();
        int IBaseList.Count => throw new NotSupportedException();

        /// <summary>
        /// Both Value and DisplayValue call the read delegate each time, so nothing is cached
        /// between rows.
        /// </summary>
        class Cell : IDataSingleValue
        {
            readonly Func<object> _read;
            public Cell(Func<object> read) { _read = read; }
            public object Value => _read();
            public string DisplayValue => Convert.ToString(_read());
        }
    }

    /// <summary>
    /// The indexer takes an int as a position and casts any other id to string to match it by Name,
    /// giving null when no entity has that name. GetBands returns the tags the opened layout file
    /// reports for this template.
    /// </summary>
    class TestTemplate : ITemplate, ITemplateEntityList, ITemplateDataDocList
    {
        readonly ITemplateEntity[] _entities;
        public TestTemplate(IReportingFile file, IFileFormat format, params ITemplateEntity[] entities) { Template_ = file; Format = format; _entities = entities; }
        readonly IReportingFile Template_;
        public IReportingFile Template => Template_;
        public string TemplateFile { get; set; }
        public IFileFormat Format { get; }
        public ITemplateEntityList Entities => this;
        public TagList GetBands() => Template_.GetTags(this);
        public ITemplateDataDocList GetDataDocs() => this;
        public void BeginProduce() { }
        public void EndProduce() { }
        public int Count => _entities.Length;
        public ITemplateEntity this[object id] => id is int ? _entities[(int)id] : _entities.FirstOrDefault(e => e.Name == (string)id);
    }

    public class PixelPerfectReportTests
    {
        /// <summary>
        /// Registers the host app once, before the first test of this class runs.
        /// </summary>
        static PixelPerfectReportTests() => ModuleInitializer.Run(new HostApp());

        // A title label bound to a single value; a detail report over the "rows" dataset whose table
        // cells take a field by binding and a field embedded in the cell text. A level and a label
        // naming no template entity are left as designed.
        const string Layout =
@"<XtraReportsLayout ControlType=""JaldaRex.Reporting.ReportingApp.PixelPerfect.XtraReportEx, JaldaRex.Reporting.ReportingApp.PixelPerfect"" Name=""staff"">
  <Value Name=""Levels""><Item>rows</Item><Item>nope</Item></Value>
  <DetailBand Name=""Detail"">
    <XRLabel Name=""titleLabel""><Binding PropertyName=""Text"" DataMember=""title"" /></XRLabel>
    <XRLabel Name=""missingLabel"" LocationF=""0,30""><Binding PropertyName=""Text"" DataMember=""missing"" /></XRLabel>
  </DetailBand>
  <DetailReportBand Name=""rowsReport"" DataMember=""rows"">
    <DetailBand Name=""rowsDetail"">
      <XRTable Name=""table"">
        <XRTableRow Name=""tableRow"">
          <XRTableCell Name=""nameCell""><Binding PropertyName=""Text"" DataMember=""rows.name"" /></XRTableCell>
          <XRTableCell Name=""ageCell"" Text=""[rows.age!N1]"" />
        </XRTableRow>
      </XRTable>
    </DetailBand>
  </DetailReportBand>
</XtraReportsLayout>";

        /// <summary>
        /// Builds one dataset row keyed by the names the layout binds, "name" and "age". Age is a
        /// double, so the N1 format in the cell text applies to a number.
        /// </summary>
        static Dictionary<string, object> Row(string name, double age) => new Dictionary<string, object> { { "name", name }, { "age", age } };

        /// <summary>
        /// Each call creates its own ReportingClass, template and output file, so tests share no
        /// state. The output file is deleted in finally, even when production or reading throws.
        /// </summary>
        static string[] ProduceCsv(string templatePath)
        {
            Interfaces.Reporting reporting = new ReportingClass();
            var npx = reporting.GetFileFormat("npx");
            var csv = reporting.RegisterFileFormat("csv", "CSV", false);
            var template = new TestTemplate(reporting.OpenFile(templatePath, npx), npx,
                new SingleValue("title", "Staff list"), new Rows("rows", Row("Ann", 41.5), Row("Bob", 29)), new Field("name"), new Field("age"));
            var values = new PropertyValueList();
            // The separator is set before the CSV output properties are derived from the
            // npx-to-csv pair. It is ";" so that each expected line joins its columns with it.
            values.SetString("FileFormat.DelimitationCharacter.Separator", ";");
            var output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                new ReportingEngine().ProduceTemplate(template, csv, output, reporting.GetOutputFormatProperties(npx, csv, values));
                return File.ReadAllLines(output);
            }
            finally { File.Delete(output); }
        }

        /// <summary>
        /// Picks a fresh .npx path in the temp folder, lets the caller write the layout there and
        /// returns the path; the caller deletes it.
        /// </summary>
        static string WriteLayout(Action<string> write)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".npx");
            write(path);
            return path;
        }

        /// <summary>
        /// The title line ends with the separator. Each staff line holds the name and the age
        /// formatted with N1 in the current culture, so where the decimal separator is a period,
        /// 41.5 stays "41.5" and 29 becomes "29.0". Using string.Format here keeps the expectation
        /// in the same culture as the output.
        /// </summary>
        static readonly string[] Expected = { "Staff list;", string.Format("Ann;{0:N1}", 41.5), string.Format("Bob;{0:N1}", 29.0) };

        /// <summary>
        /// The expected lines carry no text from the "missing" binding, which names no template
        /// entity.
        /// </summary>
        [Fact]
        public void ProducesTheBoundValuesIntoCsv()
        {
            var path = WriteLayout(p => File.WriteAllText(p, Layout));
            try { Assert.Equal(Expected, ProduceCsv(path)); }
            finally { File.Delete(path); }
        }

        [Fact]
        public void LevelUnderAnUnlistedLevelIsLeftOut()
        {
            // The level list now names "nope.rows", a level under "nope", and no entity is named
            // "nope".
            var path = WriteLayout(p => File.WriteAllText(p, Layout.Replace("<Item>nope</Item>", "<Item>nope.rows</Item>")));
            try
            {
                // Production runs on a worker task with a one-minute limit, so a hang fails the
                // assertion instead of blocking the test run.
                var produce = Task.Run(() => ProduceCsv(path));
                Assert.True(produce.Wait(TimeSpan.FromMinutes(1)));
                Assert.Equal(Expected, produce.Result);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void OpensAnEncodedLayout()
        {
            var plain = WriteLayout(p => File.WriteAllText(p, Layout));
            // The plain layout is loaded with XtraReportEx.FromEncodedFile and written back with
            // SaveEncodedReport to a second temp path.
            var encoded = WriteLayout(p => XtraReportEx.FromEncodedFile(plain, true).SaveEncodedReport(p));
            try
            {
                // The encoded file must not start with '<', so it is not plain XML text, yet
                // producing from it must still give the same lines.
                Assert.NotEqual((byte)'<', File.ReadAllBytes(encoded)[0]);
                Assert.Equal(Expected, ProduceCsv(encoded));
            }
            finally { File.Delete(plain); File.Delete(encoded); }
        }
    }
}
