/*
 * Drives the IxroRa navigator end to end on a four-row JSON document. Each test writes the
 * document to a temporary file, builds an Autofac container from the common, navigator and IxroRa
 * modules, and opens a navigator on that file. Requests go through a ContentRequestExecutor, and
 * each must yield exactly one response of the expected type. The tests cover filtered formulas,
 * table exports, a field search, a variable and images, then diagnosis, metadata and the cached
 * layout, then datasets under a fixed Year filter.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Engine.Navigator.IxroRa.QV11.Cache.Definitions;
using Garvovex.JaldaRex.Engine.Consumer;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Engine.Navigator.IxroRa.QV11.Tests
{
    public class NavigatorTests
    {
        /// <summary>
        /// The rows are North 10 and South 20 in 2020, East 30 and West 40 in 2021. All rows sum to
        /// 100, North plus East to 40, and the 2021 rows, which bookmark BM01 selects, to 70. TB01
        /// and CH01 sit on sheet SH01; CH02 and ST01 sit on SH02.
        /// </summary>
        private static readonly JObject Document = JObject.Parse(@"{
            rows: [
                { Region: 'North', Year: 2020, Amount: 10 },
                { Region: 'South', Year: 2020, Amount: 20 },
                { Region: 'East', Year: 2021, Amount: 30 },
                { Region: 'West', Year: 2021, Amount: 40 }
            ],
            variables: { vTarget: '75' },
            bookmarks: [ { id: 'BM01', name: 'Year 2021', selections: { Year: [ 2021 ] } } ],
            sheets: [ { id: 'SH01', name: 'Sales', objects: [
                { id: 'TB01', type: 'table', title: 'Rows', columns: [ 'Region', 'Amount' ] },
                { id: 'CH01', type: 'chart', title: 'By year', columns: [ 'Year', '=Sum(Amount)' ] }
            ] }, { id: 'SH02', name: 'Detail', objects: [
                { id: 'CH02', type: 'chart', title: 'By region', columns: [ 'Region', '=Sum(Amount)' ] },
                { id: 'ST01', type: 'straight', title: 'Regions', columns: [ 'Region', '=Sum(Amount)' ] }
            ] } ]
        }");

        /// <summary>
        /// Writes the document to a file of its own, builds the Engine's navigator modules and opens the
        /// navigator on the file's plain path; the body gets the container, the connection string and an
        /// executor over the navigator, which is closed afterwards.
        /// </summary>
        private static void WithDocument(Action<IContainer, string, ContentRequestExecutor> body)
        {
            // A fresh Guid in "N" form (32 hex digits, no hyphens) gives each call its own file,
            // so two calls never share or delete the same document.
            var path = Path.Combine(Path.GetTempPath(), "ixrora-" + Guid.NewGuid().ToString("N") + ".qvw");
            File.WriteAllText(path, Document.ToString());
            // The same string opens the navigator here and is passed to every request and to the
            // diagnosis.
            var connectionString = "Navigator=IxroRa;DocumentPath=" + path;
            var builder = new ContainerBuilder();
            builder.RegisterModule<Garvovex.JaldaRex.Common.CommonModule>();
            builder.RegisterModule<global::Engine.Navigator.Module>();
            builder.RegisterModule(new global::Engine.Navigator.IxroRa.Module());
            // The container lives only for this call. It is disposed after the finally block has
            // closed the navigator and deleted the file.
            using (var container = builder.Build())
            {
                // The navigator comes from a factory delegate registered by the modules, called
                // with the connection string and no cancellation.
                var navigator = container.Resolve<Func<string, CancellationToken, IContentNavigator>>()(connectionString, CancellationToken.None);
                try
                {
                    // A new executor wraps the opened navigator for each call; the tests read its
                    // Responses list.
                    body(container, connectionString, new ContentRequestExecutor(navigator));
                }
                finally
                {
                    // Runs even when an assertion in the body throws. The file is deleted only
                    // after Close, once the navigator is done with it.
                    navigator.Close();
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void Engine_opens_a_document_of_the_stand_in_host_and_resolves_filtered_content()
        {
            // Every filter field and request in this test carries this one id.
            var connectionId = Guid.NewGuid();
            WithDocument((container, connectionString, executor) =>
            {
                // Builds one Filter holding the given fields, plus an optional bookmark id.
                // Filter(null) with no fields selects nothing and so leaves all four rows in play.
                FilterSequence Filter(string bookmark, params FilterField[] fields) => new FilterSequence(new[] { new Filter(fields) }, bookmark);
                // Sets the filter on the request, then empties the executor's Responses so earlier
                // answers don't count. It processes the request, asserts that exactly one response
                // of type T came back, and returns it.
                T Answer<T>(BaseContentRequest request, FilterSequence filter)
                {
                    request.Filter = filter;
                    executor.Responses.Clear();
                    executor.Process(request);
                    return Assert.IsType<T>(Assert.Single(executor.Responses));
                }

                FormulaNodeRequest Formula(string formula) => new FormulaNodeRequest(connectionId, connectionString, Guid.NewGuid()) { Formula = formula };
                // Selects North and East as text values; under this filter Sum(Amount) is 10 + 30
                // = 40.
                var region = new FilterField("Region", connectionId, false, new[] { new FilterFieldValue("North", FilterFieldValueType.Text), new FilterFieldValue("East", FilterFieldValueType.Text) });
                var regions = Filter(null, region);

                // With no selection the sum is 10 + 20 + 30 + 40 = 100. The region filter gives
                // 40, and bookmark BM01 (Year 2021) gives 30 + 40 = 70.
                Assert.Equal(100.0, Answer<FormulaNodeResponse>(Formula("Sum(Amount)"), Filter(null)).Value);
                Assert.Equal(40.0, Answer<FormulaNodeResponse>(Formula("Sum(Amount)"), regions).Value);
                Assert.Equal(70.0, Answer<FormulaNodeResponse>(Formula("Sum(Amount)"), Filter("BM01")).Value);

                // TB01's export under the region filter, read back from RawBytes as a workbook.
                // The first sheet holds the header row, then East and North in that order. Row 3
                // is empty, so exactly the two selected rows are exported.
                var table = Answer<TableNodeResponse>(new TableNodeRequest(@"O\TB01", connectionId, connectionString, Guid.NewGuid()), regions);
                var cells = new Aspose.Cells.Workbook(new MemoryStream(table.RawBytes)).Worksheets[0].Cells;
                Assert.Equal(new[] { "Region", "East", "North" }, Enumerable.Range(0, 3).Select(r => cells[r, 0].StringValue));
                Assert.Equal(new[] { "Amount", "30", "10" }, Enumerable.Range(0, 3).Select(r => cells[r, 1].StringValue));
                Assert.Equal("", cells[3, 0].StringValue);

                // Searching Region for "th" under the North-and-East filter returns North and
                // South. South lies outside the filter, so the search runs over all of the field's
                // values; East and West drop out because they lack "th".
                var values = Answer<FieldFiltredValuesResponse>(new FieldFiltredValuesRequest(connectionId, @"F\Region", connectionString, Guid.NewGuid()) { FilterText = "th" }, regions);
                Assert.Equal(new[] { "North", "South" }, values.Values.Select(v => v.DisplayValue));
                // The search's own selection doesn't stay under the next request on the same filter.
                Assert.Equal(40.0, Answer<FormulaNodeResponse>(Formula("Sum(Amount)"), regions).Value);

                // The variable's node id is V\ plus its name, and its display value is the
                // document's text 75.
                var target = Answer<SingleValueNodeResponse>(new SingleValueNodeRequest(@"V\vTarget", connectionId, connectionString, Guid.NewGuid()), Filter(null));
                Assert.Equal("75", target.DisplayValue);

                // Fit keeps CH01's aspect ratio inside 300 by 200, so only one side needs to reach
                // the box; the assertion accepts either side.
                var image = Answer<ImageNodeResponse>(new ImageNodeRequest(@"O\CH01", connectionId, connectionString, Guid.NewGuid()) { Width = 300, Height = 200, KeepAspectRatioStrategy = KeepAspectRatioStrategy.Fit, FallbackStrategy = FallbackStrategy.FallbackToBestFit }, regions);
                using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(image.RawBytes)))
                    Assert.True(bitmap.Width == 300 || bitmap.Height == 200);

                // An unknown field fails the whole filter (the navigator's MissingFieldException
                // leaves it unapplied), also the part on a known field: no content comes back.
                var unknown = Filter(null, new FilterField("Country", connectionId, true, new[] { new FilterFieldValue("Italy", FilterFieldValueType.Text) }), region);
                Answer<EmptyContentNodeResponse>(Formula("Sum(Amount)"), unknown);
            });
        }

        [Fact]
        public void Engine_diagnoses_a_document_of_the_stand_in_host_by_its_path_and_gives_its_connection_cache()
        {
            WithDocument((container, connectionString, executor) =>
            {
                // Every step passes but the host's licence, which stays in force.
                var parsed = container.Resolve<Func<string, ConnectionString>>()(connectionString);
                // The diagnosis fills this log, keyed by step, with each step's outcome.
                var log = new DiagnoseResponseMessage.EngineLog();
                // The parsed connection string chooses the diagnoser. It then runs on that string,
                // with the raw string in the request and a callback that does nothing.
                container.Resolve<global::Engine.Navigator.ConnectionStringDiagnoserFactory>()(parsed).PerformDiagnosis(parsed, new DiagnoseRequestMessage(Guid.NewGuid(), connectionString), log, l => { });
                Assert.Contains(DiagnoseStep.IxroRaDocumentIsAccessible, log.Keys);
                // Exactly one step failed, and it is the licence check.
                Assert.Equal(DiagnoseStep.IxroRaLicenseIsValid, Assert.Single(log, step => !step.Value.Success).Key);

                // Nothing has been processed yet in this test, so Single below sees only the
                // metadata answer.
                executor.Process(new IxroRaDocumentMetadataRequest(Guid.NewGuid(), connectionString, Guid.NewGuid()));
                var response = Assert.IsType<IxroRaDocumentMetadataResponse>(Assert.Single(executor.Responses));

                // Fields are sorted by id, each listing its distinct values in sorted order: the
                // four amounts, the four regions alphabetically and the two years, 2020 once
                // although two rows hold it.
                Assert.Equal(new[] { @"F\Amount 10 20 30 40", @"F\Region East North South West", @"F\Year 2020 2021" },
                    response.Metadata.Fields.OrderBy(f => f.Id).Select(f => f.Id + " " + string.Join(" ", f.Values.Select(v => v.DisplayValue))));
                // Objects appear under O\Document\ and sheets under S\Document\, each followed by
                // its title or sheet name. Sorting the strings puts every object before every
                // sheet.
                Assert.Equal(new[] { @"O\Document\CH01 By year", @"O\Document\CH02 By region", @"O\Document\ST01 Regions", @"O\Document\TB01 Rows", @"S\Document\SH01 Sales", @"S\Document\SH02 Detail" }, response.Metadata.Objects.Select(o => o.Id + " " + o.Name).OrderBy(o => o));
                Assert.Contains(response.Metadata.Variables, v => v.Name == "vTarget");

                // The cache is the document's layout, with the objects' table columns added.
                var layout = BaseElement.Deserialize(null, new MemoryStream(response.Cache)).AllProperties;
                Assert.Equal(new[] { "Year 2021" }, layout.DocInternals.Bookmarks.Select(b => b.Name));
                // Fields keep the order of the rows' keys, Region, Year, Amount. The metadata
                // above is in id order only because the test sorted it.
                Assert.Equal(new[] { "Region", "Year", "Amount" }, layout.FieldProperties.Select(f => f.Name));
                Assert.Contains(layout.VariableProperties, v => v.Name == "vTarget");
                // Each object's first table column is the first entry of its columns array. The
                // pool lists CH01, CH02, ST01, TB01, which is by id rather than the sheets' order
                // of TB01, CH01, CH02, ST01.
                Assert.Equal(new[] { "CH01 Year", "CH02 Region", "ST01 Region", "TB01 Region" }, layout.DocInternals.ObjectPool.AllSheetObjectProperties.Select(o => o.GetFrame().ObjectId + " " + o.DbGetTableInfo.ColumnNames[0]));
            });
        }

        [Fact]
        public void Engine_resolves_datasets_and_table_exports_of_tables_and_charts_and_an_image_on_another_sheet()
        {
            var connectionId = Guid.NewGuid();
            WithDocument((container, connectionString, executor) =>
            {
                T Answer<T>(BaseContentRequest request)
                {
                    // Every request in this test gets the same filter: Year 2021 as a number, with
                    // no bookmark. That leaves only East 30 and West 40.
                    request.Filter = new FilterSequence(new[] { new Filter(new[] { new FilterField("Year", connectionId, false, new[] { new FilterFieldValue("2021", FilterFieldValueType.Number) }) }) }, null);
                    executor.Responses.Clear();
                    executor.Process(request);
                    return Assert.IsType<T>(Assert.Single(executor.Responses));
                }

                // TB01's dataset from row 0 with no optional fields; its field ids are its columns
                // with an F\ prefix.
                var dataset = Answer<DatasetNodeResponse>(new DatasetNodeRequest(connectionId, connectionString, @"O\TB01", 0, null, Guid.NewGuid()));
                Assert.Equal(new[] { @"F\Region", @"F\Amount" }, dataset.DatasetFieldIds);
                // Each row joins its values, taking StringValue and falling back to DoubleValue
                // where the string is null, which gives East|30 and West|40.
                Assert.Equal(new[] { "East|30", "West|40" }, dataset.DatasetFieldValues.Select(row => string.Join("|", row.Select(v => (object)v.StringValue ?? v.DoubleValue))));

                // A straight table's dataset (its field, and its expression from the host's table and cells); a straight table's and a chart's table export.
                var straight = Answer<DatasetNodeResponse>(new DatasetNodeRequest(connectionId, connectionString, @"O\ST01", 0, new[] { @"O\Document\ST01.med.Sum(Amount)" }, Guid.NewGuid()));
                // There is one row per region, so Sum(Amount) per region equals that row's amount:
                // East 30 and West 40, as a number and as display text alike.
                Assert.Equal(new[] { "East|30|30", "West|40|40" }, straight.DatasetFieldValues.Zip(straight.OptionalFieldValues, (d, o) => d[0].StringValue + "|" + o[0].DoubleValue + "|" + o[0].DisplayValue));
                // Exports of ST01 and CH01, each checked with its header row first. CH01 groups by
                // year, and only 2021 passes the filter, so its row is 30 + 40 = 70.
                foreach (var (id, header, rows) in new[] { (@"O\ST01", "Region", new[] { "East|30", "West|40" }), (@"O\CH01", "Year", new[] { "2021|70" }) })
                {
                    var cells = new Aspose.Cells.Workbook(new MemoryStream(Answer<TableNodeResponse>(new TableNodeRequest(id, connectionId, connectionString, Guid.NewGuid())).RawBytes)).Worksheets[0].Cells;
                    // Reading MaxDataRow + 1 rows covers every row with data, so any extra row
                    // would fail the comparison.
                    Assert.Equal(new[] { header + "|Sum(Amount)" }.Concat(rows), Enumerable.Range(0, cells.MaxDataRow + 1).Select(r => cells[r, 0].StringValue + "|" + cells[r, 1].StringValue));
                }

                // CH02 sits on the second sheet, SH02, and must still render within 300 by 200.
                var image = Answer<ImageNodeResponse>(new ImageNodeRequest(@"O\CH02", connectionId, connectionString, Guid.NewGuid()) { Width = 300, Height = 200, KeepAspectRatioStrategy = KeepAspectRatioStrategy.Fit, FallbackStrategy = FallbackStrategy.FallbackToBestFit });
                using (var bitmap = new System.Drawing.Bitmap(new MemoryStream(image.RawBytes)))
                    Assert.True(bitmap.Width == 300 || bitmap.Height == 200);
            });
        }
    }
}
