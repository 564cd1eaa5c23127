/*
 * Drives the reporting engine and the file-format registry with a minimal line-based reporting
 * app. LineFile turns template lines into value and band tags, TestTemplate looks entities up by
 * name and logs its produce calls, and Entity and Rows supply the values, with the name field
 * reading whichever row the Rows cursor is on. ProduceTemplate is expected to write into a file
 * other than the template's and fill that file's Output. Formats registered through one
 * ReportingClass are found through another, and a static constructor registers the LineApp before
 * the registry tests run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Engine;
using JaldaRex.Reporting.Interfaces;
using TagList = JaldaRex.Reporting.Interfaces.TagList;
using PropertyValueList = JaldaRex.Reporting.Support.PropertyValueList;
using Xunit;

namespace JaldaRex.Reporting.Engine.Tests
{
    // No reporting app builds yet: a minimal line-based file and app stand in as the data source.
    // Template lines: "<title>" (single value) and "[rows]...<name>...[/rows]" (a band per row).
    class LineFile : IReportingFile
    {
        /// <summary>
        /// Template lines as read; Clone copies them into a new list, so a clone shares no list
        /// with its source.
        /// </summary>
        public readonly List<string> Lines;
        /// <summary>
        /// Produced text collects here, one string per produced value, and SaveTo writes it one
        /// string per line.
        /// </summary>
        public readonly List<string> Output = new List<string>();
        public LineFile(IEnumerable<string> lines) { Lines = lines.ToList(); }
        public IReportingFile Clone() => new LineFile(Lines);
        /// <summary>
        /// Lines before "[rows]" that start with "&lt;" become value tags named by the text inside
        /// the angle brackets; if a "[rows]" line exists, every line after it up to "[/rows]"
        /// becomes a value tag inside one band for the "rows" entity. For example, {
        /// "&lt;title&gt;", "[rows]", "&lt;name&gt;", "[/rows]" } gives a title tag followed by a
        /// rows band holding a name tag.
        /// </summary>
        public TagList GetTags(ITemplateEntityList entities)
        {
            var tags = new Support.TagList();
            ITagList list = tags;
            foreach (var line in Lines.TakeWhile(l => l != "[rows]").Where(l => l.StartsWith("<")))
                list.Add(new ValueTag(entities[line.Trim('<', '>')]));
            if (Lines.Contains("[rows]"))
            {
                var band = new BandTag(entities["rows"]);
                foreach (var line in Lines.SkipWhile(l => l != "[rows]").Skip(1).TakeWhile(l => l != "[/rows]"))
                    ((ITagList)band.Tags).Add(new ValueTag(entities[line.Trim('<', '>')]));
                list.Add(band);
            }
            return tags;
        }
        public void SaveTo(string fileName) => File.WriteAllLines(fileName, Output);
        /// <summary>
        /// Format and properties are ignored, so every save writes the plain lines.
        /// </summary>
        public void SaveToEx(string name, IFileFormat format, IFileFormatProperties properties) => SaveTo(name);
    }

    class ValueTag : ITag, ITagTemplateEntity
    {
        /// <summary>
        /// _out is set by PrepareOutput, which must run before Produce; the cast fails for any
        /// output that is not a LineFile.
        /// </summary>
        readonly ITemplateEntity _entity; LineFile _out;
        public ValueTag(ITemplateEntity entity) { _entity = entity; }
        public ITemplateEntity TemplateEntity => _entity;
        public void PrepareOutput(IReportingFile output) { _out = (LineFile)output; }
        /// <summary>
        /// Appends the entity's display value as it is at this moment, so a tag produced once per
        /// row adds one line per row.
        /// </summary>
        public void Produce() => _out.Output.Add(((ITemplateSingleValue)_entity).DataSingleValue.DisplayValue);
    }

    class BandTag : ITag, ITagDataset, ITagGroup
    {
        readonly ITemplateDataset _entity;
        readonly Support.TagList _tags = new Support.TagList();
        /// <summary>
        /// Records each First call as "First" followed by the row count, so a call with 3 is logged
        /// as "First3".
        /// </summary>
        public List<string> Calls = new List<string>();
        public BandTag(ITemplateEntity entity) { _entity = (ITemplateDataset)entity; }
        public IDataDataset Dataset => _entity.DataDataset;
        public ITemplateEntity TemplateEntity => _entity;
        public TagList Tags => _tags;
        public void First(int rowCount) => Calls.Add("First" + rowCount);
        /// <summary>
        /// The band's own output steps do nothing; only its child value tags write text.
        /// </summary>
        public void Next() { }
        public void PrepareOutput(IReportingFile output) { }
        public void Produce() { }
        public void PostPrepareOutput() { }
        public void FinalizeOutput() { }
    }

    // Data made in the test: a table of names; each field reads the cursor's current row.
    class Rows : IDataDataset, IDataDatasetCursor
    {
        /// <summary>
        /// Row is the cursor position, shared by every caller because the dataset acts as its own
        /// cursor.
        /// </summary>
        readonly string[] _names; public int Row;
        public Rows(params string[] names) { _names = names; }
        /// <summary>
        /// Reading Current at or past the end throws IndexOutOfRangeException, so it is valid only
        /// while EOF is false.
        /// </summary>
        public string Current => _names[Row];
        public bool HasFields() => true;
        /// <summary>
        /// Returns this same object after moving it back to the first row, so asking for a cursor
        /// also rewinds any earlier one.
        /// </summary>
        public IDataDatasetCursor GetCursor() { Row = 0; return this; }
        public void First() => Row = 0;
        public void Next() => Row++;
        public void Reset() => Row = 0;
        /// <summary>
        /// With no names EOF is true at once, which is the case used by the empty-dataset test.
        /// </summary>
        public bool EOF => Row >= _names.Length;
        public int RowCount => _names.Length;
        public void AddChildDataset(IDataDatasetCursor child) { }
        public bool TryOptimizeTag(ITag tag, out IDataSingleValue value) { value = null; return false; }
        // Field lists and field optimisation are not used by the engine.
        public bool HasFields(int count, bool atLeast) => throw new NotSupportedException();
        public IDataFieldList Fields => throw new NotSupportedException();
        public bool TryOptimizeSingleValue(IDataField field, out IDataSingleValue value) => throw new NotSupportedException();
        int IBaseList.Count => throw new NotSupportedException();
        int IDataEntityList.Count => throw new NotSupportedException();
        int IDataFieldList.Count => throw new NotSupportedException();
        IDataEntity IDataEntityList.this[object id] => throw new NotSupportedException();
        IDataField IDataFieldList.this[object id] => throw new NotSupportedException();
        IDataEntityList IDataEntityList.GetListOf(Guid iid) => throw new NotSupportedException();
    }

    class Entity : ITemplateSingleValue, ITemplateDataset, IDataSingleValue
    {
        /// <summary>
        /// _value is called on every read of Value or DisplayValue, so the name entity follows
        /// rows.Current as the cursor moves; _rows is set only for the band entity.
        /// </summary>
        readonly Func<string> _value; readonly Rows _rows;
        public Entity(string name, Func<string> value, Rows rows = null) { Name = name; _value = value; _rows = rows; }
        public string Name { get; }
        public IDataSingleValue DataSingleValue => this;
        public object Value => _value();
        public string DisplayValue => _value();
        public IDataDataset DataDataset => _rows;
        public ITemplateFieldList Fields => null;
    }

    class TestTemplate : ITemplate, ITemplateEntityList
    {
        readonly Dictionary<string, ITemplateEntity> _entities;
        public readonly List<string> Calls = new List<string>();
        /// <summary>
        /// Entities are keyed by Name, so duplicate names make ToDictionary throw, and the indexer
        /// throws KeyNotFoundException for a name that was not passed in.
        /// </summary>
        public TestTemplate(IReportingFile file, params ITemplateEntity[] entities) { Template_ = file; _entities = entities.ToDictionary(e => e.Name); }
        IReportingFile Template_;
        public IReportingFile Template => Template_;
        public IFileFormat Format => null;
        public string TemplateFile { get; set; }
        public ITemplateEntityList Entities => this;
        /// <summary>
        /// Bands come from the file's own tag parsing, with this template acting as the entity
        /// list.
        /// </summary>
        public TagList GetBands() => Template_.GetTags(this);
        /// <summary>
        /// Each call returns a new DataDocs that logs into the same Calls list as the template.
        /// </summary>
        public ITemplateDataDocList GetDataDocs() => new DataDocs(Calls);
        public void BeginProduce() => Calls.Add("begin");
        public void EndProduce() => Calls.Add("end");
        public int Count => _entities.Count;
        public ITemplateEntity this[object id] => _entities[(string)id];
    }

    class DataDocs : ITemplateDataDocList
    {
        readonly List<string> _calls;
        public DataDocs(List<string> calls) { _calls = calls; }
        public void BeginProduce() => _calls.Add("docs begin");
        public void EndProduce() => _calls.Add("docs end");
    }

    class LineApp : IReportingApp
    {
        public bool CanOpenFile(string fileName) => CanOpenExtension(Path.GetExtension(fileName));
        public bool CanOpenExtension(string extension) => extension == ".lines";
        public IReportingFile NewFile() => new LineFile(new string[0]);
        public IReportingFile OpenFile(string fileName) => new LineFile(File.ReadAllLines(fileName));
        public IFileFormatList GetOutputFormats(ITemplate template) => null;
        public IFileFormatProperties GetOutputFormatProperties(IFileFormat outputFormat, FileFormatBaseProperties baseProps)
            => outputFormat.Extension == "pdf" ? new PdfProperties(baseProps) : null;
    }

    class PdfProperties : BaseFileFormatProperties, IFileFormatProperties
    {
        public PdfProperties(FileFormatBaseProperties baseProps) : base(baseProps) { }
        public IFileFormatPropertiesEncryption Encryption => GetStub<IFileFormatPropertiesEncryption>();
    }

    public class ReportingEngineTests
    {
        [Fact]
        public void ProducesSingleValuesAndOneBandPassPerRow()
        {
            var rows = new Rows("Ann", "Bob", "Cid");
            var file = new LineFile(new[] { "<title>", "[rows]", "<name>", "[/rows]" });
            var template = new TestTemplate(file, new Entity("title", () => "Staff"), new Entity("rows", null, rows), new Entity("name", () => rows.Current));

            var result = (LineFile)new ReportingEngine().ProduceTemplate(template);

            // Production goes into a separate file and leaves the template's Output untouched.
            Assert.NotSame(file, result);
            Assert.Empty(file.Output);
            // The three band rows come before the title value in the output, even though the title
            // line comes first in the template.
            Assert.Equal(new[] { "Ann", "Bob", "Cid", "Staff" }, result.Output);
            // The template's begin and end calls bracket the data documents' begin and end calls.
            Assert.Equal(new[] { "begin", "docs begin", "docs end", "end" }, template.Calls);
        }

        [Fact]
        public void EmptyDatasetProducesNoRowsAndSavePathIsMadeFull()
        {
            var file = new LineFile(new[] { "[rows]", "<name>", "[/rows]" });
            var rows = new Rows();
            var template = new TestTemplate(file, new Entity("rows", null, rows), new Entity("name", () => rows.Current));
            var engine = new ReportingEngine();
            // With no rows the band produces nothing, so the saved file is expected to be empty.
            var result = engine.ProduceTemplate(template);

            var name = "engine-test-" + Guid.NewGuid().ToString("N") + ".txt";
            // A relative file name ends up under the current directory, which is where
            // Path.GetFullPath resolves it for the check.
            engine.SaveProducedReport(result, new ReportingClass().RegisterFileFormat("txt", "", false), name, null);
            var full = Path.GetFullPath(name);
            Assert.Equal(new string[0], File.ReadAllLines(full));
            File.Delete(full);
        }
    }

    public class ReportingRegistryTests
    {
        /// <summary>
        /// Runs once, before this class is first used, registering the LineApp so that later
        /// ReportingClass instances can open ".lines" files.
        /// </summary>
        static ReportingRegistryTests() => new ReportingClass().RegisterApp(new LineApp());

        [Fact]
        public void FormatsAreFoundByAnySpellingOfTheExtension()
        {
            Interfaces.Reporting reporting = new ReportingClass();
            // The same extension is registered in two spellings; the dot and the case are dropped,
            // and the second call's empty name does not replace the name "Lines" set by the first.
            reporting.RegisterFileFormat(".LINES", "Lines", true);
            reporting.RegisterFileFormat("lines", "", false);

            // Even with a leading space and dot and mixed case, the format is found, and through a
            // fresh ReportingClass instance.
            var format = new ReportingClass().GetFileFormat(" .Lines");
            Assert.Equal("lines", format.Extension);
            Assert.Equal("Lines", format.Name);
            // A null name falls back to the extension itself.
            Assert.Equal("csv", reporting.RegisterFileFormat("csv", null, false).Name);
            // An unregistered extension throws ArgumentException rather than returning null.
            Assert.Throws<ArgumentException>(() => reporting.GetFileFormat("nope"));
        }

        [Fact]
        public void OpensTemplatesThroughTheAppForTheExtension()
        {
            Interfaces.Reporting reporting = new ReportingClass();
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lines");
            File.WriteAllLines(path, new[] { "<a>" });
            try
            {
                // The ".lines" app opens the file, so the result is a LineFile holding the lines
                // written above.
                var file = (LineFile)reporting.OpenFile(path, reporting.RegisterFileFormat("lines", "Lines", false));
                Assert.Equal(new[] { "<a>" }, file.Lines);
            }
            finally { File.Delete(path); }

            // No registered app accepts ".docq", so opening fails with NotSupportedException;
            // since the file has already been deleted, the expected exception must come from the
            // app lookup and not from reading the file.
            Assert.Throws<NotSupportedException>(() => reporting.OpenFile(path, reporting.RegisterFileFormat("docq", "", false)));
        }

        [Fact]
        public void OutputPropertiesReadAndWriteTheValueList()
        {
            Interfaces.Reporting reporting = new ReportingClass();
            var lines = reporting.RegisterFileFormat("lines", "Lines", false);
            var values = new PropertyValueList();
            // This entry is the encryption setting that the produced properties are expected to
            // read.
            values.SetBool("FileFormat.Encryption.Enabled", true);

            // LineApp returns properties only for the "pdf" extension, so a "txt" output gets
            // null.
            Assert.Null(reporting.GetOutputFormatProperties(lines, reporting.RegisterFileFormat("txt", "", false), values));

            var pdf = reporting.RegisterFileFormat("pdf", "PDF", false);
            var properties = reporting.GetOutputFormatProperties(lines, pdf, values);
            // UnknownSupports reports whether the properties offer the encryption interface and
            // hands that interface out; Enabled comes from the value-list entry set above.
            Assert.True(properties.UnknownSupports(out IFileFormatPropertiesEncryption encryption));
            Assert.True(encryption.Enabled);

            // The app's own properties reach the same values through their base stubs.
            var appProperties = (PdfProperties)new LineApp().GetOutputFormatProperties(pdf, (FileFormatBaseProperties)properties);
            // A password set through the app's stub shows through the engine's encryption view,
            // while the PropertyValueList given to the engine does not take on that password.
            appProperties.Encryption.Password = "s3cret";
            Assert.Equal("s3cret", encryption.Password);
            Assert.NotEqual("s3cret", ((IPropertyValueList)values).Strings["FileFormat.Encryption.Password"]);
        }
    }
}
