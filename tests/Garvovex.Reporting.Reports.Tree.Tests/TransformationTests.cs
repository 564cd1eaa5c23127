/*
 * Drives template nodes of the report tree through the request-and-response cycle that turns them
 * into content nodes. Most tests build a small template report, wrap a config whose
 * ConnectionStrings map the shared connection id to ConnectionText in a TcTransformationContext,
 * ask a node for its request with CreateContentNodeRequest, and feed a hand-built response back
 * through ApplyResponse or ApplyFailure. The config's EmptyStrategy decides what an empty answer
 * becomes, and structure nodes and later dataset pages appear as TemplateNodeRef children to be
 * expanded afterwards. The last test reads a serialized template tree back with Json.NET.
 */
using System;
using System.Linq;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Newtonsoft.Json;
using Xunit;
using Content = Garvovex.Reporting.Reports.Tree.Content;
using Template = Garvovex.Reporting.Reports.Tree.Template;
using TemplateNode = Garvovex.Printing.Trees.Template.TemplateNode;

namespace Garvovex.Reporting.Reports.Tree.Tests
{
    public class TransformationTests
    {
        private static readonly Guid Connection = Guid.NewGuid();
        private const string ConnectionText = "Navigator=IxroRa;DocumentPath=C:\\Sales.qvw";

        /// <summary>
        /// Each call gets a fresh ExecutionId; requests take their connection string from
        /// ConnectionStrings by the node's ConnectionId, so nodes must use Connection to find
        /// ConnectionText.
        /// </summary>
        private static TcTransformationConfig Config(ContentNodeEmptyStrategy emptyStrategy = ContentNodeEmptyStrategy.Unspecified)
        {
            var config = new TcTransformationConfig { ExecutionId = Guid.NewGuid(), EmptyStrategy = emptyStrategy, OutputSettings = new OfficeReportOutputSettings() };
            config.ConnectionStrings[Connection] = ConnectionText;
            return config;
        }

        /// <summary>
        /// The cell joins the report before its settings are set; the first test then finds the
        /// same settings object through report.GetSettings by node id and connection.
        /// </summary>
        private static Template.CellNode CellIn(Template.OfficeReportNode report)
        {
            var cell = new Template.CellNode("CELL1") { ConnectionId = Connection };
            report.AddChild(cell);
            cell.Settings = new CellNodeSettings { ObjectId = "CH01", Row = 2, Column = 3 };
            return cell;
        }

        [Fact]
        public void A_cell_template_asks_for_its_cell_and_turns_the_answer_into_content()
        {
            var report = new Template.OfficeReportNode();
            var cell = CellIn(report);
            var ctx = new TcTransformationContext(Config(), new Content.OfficeReportNode());

            // The request is expected to carry the settings' object id, row and column, the
            // connection string looked up by ConnectionId, and the config's ExecutionId.
            var request = Assert.IsType<CellNodeRequest>(cell.CreateContentNodeRequest(ctx));
            var content = cell.ApplyResponse((IContentNodeResponse)new CellNodeResponse(request) { RawBytes = new byte[] { 1, 2 } }, ctx).Single();

            Assert.Equal(new object[] { "CH01", 2, 3, ConnectionText, Connection, ctx.Configuration.ExecutionId },
                new object[] { request.ObjectId, request.Row, request.Column, request.ConnectionString, request.ConnectionId, request.ExecutionId });
            Assert.Same(cell.Settings, report.GetSettings("CELL1", Connection));
            var contentCell = Assert.IsType<Content.CellNode>(content);
            Assert.Same(cell, contentCell.TemplateNode);
            Assert.Equal(new byte[] { 1, 2 }, contentCell.RawBytes);
            Assert.Equal(ConnectionText, contentCell.ConnectionString);
        }

        [Fact]
        public void Empty_and_failed_answers_follow_each_node_kind()
        {
            var report = new Template.OfficeReportNode();
            var cell = CellIn(report);
            var column = new Template.ColumnNode("COL1") { ConnectionId = Connection };
            report.AddChild(column);
            var ctx = new TcTransformationContext(Config(), new Content.OfficeReportNode());
            var request = (IContentNodeRequest)cell.CreateContentNodeRequest(ctx);
            // This request is unrelated to the cell but carries the bookmark "bookmark 7"; the
            // cell's error for an empty answer is expected to name the bookmark of the request the
            // answer wraps.
            var filtered = new SingleValueNodeRequest("x", Connection, ConnectionText, Guid.Empty) { Filter = new FilterSequence("bookmark 7") };

            // Each kind reacts differently: a cell throws NotSupportedException on an empty
            // answer, a column yields a ColumnNode of Unknown type with no bytes, a cell's failure
            // throws InvalidOperationException wrapping the cause, and an answer of the wrong kind
            // throws ArgumentException.
            var cellEmpty = Assert.Throws<NotSupportedException>(() => cell.ApplyResponse(new EmptyContentNodeResponse(filtered), ctx));
            var columnEmpty = Assert.IsType<Content.ColumnNode>(column.ApplyResponse(new EmptyContentNodeResponse(request), ctx).Single());
            var cellFailure = Assert.Throws<InvalidOperationException>(() => cell.ApplyFailure(new FailureContentNodeResponse(request, new TimeoutException("engine busy")), ctx));
            Assert.Throws<ArgumentException>(() => cell.ApplyResponse(new TitleNodeResponse(request), ctx));

            Assert.Contains("bookmark 7", cellEmpty.Message);
            Assert.Equal(ColumnType.Unknown, columnEmpty.DataType);
            Assert.Empty(columnEmpty.RawBytes);
            Assert.IsType<TimeoutException>(cellFailure.InnerException);
        }

        [Fact]
        public void An_empty_image_becomes_a_placeholder_of_the_node_size()
        {
            var report = new Template.OfficeReportNode();
            // The node asks for a 50.8 mm width with WidthResizeHeight; the test expects a 192 by
            // 163 pixel placeholder, while the request itself reports no aspect-ratio strategy.
            var image = new Template.ImageNode("IMG1") { ConnectionId = Connection, WidthMM = 50.8, KeepAspectRatioStrategy = KeepAspectRatioStrategy.WidthResizeHeight };
            report.AddChild(image);
            image.Settings = new ImageNodeSettings { ObjectId = "CH02" };
            // InsertMessage with a default text makes an empty image answer produce a generated
            // placeholder picture instead of an error.
            var config = Config(ContentNodeEmptyStrategy.InsertMessage);
            config.DefaultEmptyContentText = "No data";
            var ctx = new TcTransformationContext(config, new Content.OfficeReportNode());
            var request = Assert.IsType<ImageNodeRequest>(image.CreateContentNodeRequest(ctx));

            var placeholder = Assert.IsType<Content.ImageNode>(image.ApplyResponse(new EmptyContentNodeResponse(request), ctx).Single());

            using (var bitmap = new System.Drawing.Bitmap(new System.IO.MemoryStream(placeholder.RawBytes)))
                Assert.Equal(new[] { 192, 163 }, new[] { bitmap.Width, bitmap.Height });
            Assert.Equal(KeepAspectRatioStrategy.None, request.KeepAspectRatioStrategy);
        }

        [Fact]
        public void A_dataset_becomes_one_step_per_row_that_selects_its_row()
        {
            var report = new Template.OfficeReportNode();
            var dataset = new Template.DatasetNode("DS1") { ConnectionId = Connection };
            var field = new Template.DatasetFieldNode("F1") { ConnectionId = Connection };
            var value = new Template.SingleValueNode("V1") { ConnectionId = Connection };
            report.AddChild(dataset);
            dataset.AddChild(field);
            dataset.AddChild(value);
            dataset.Settings = new DatasetNodeSettings { ObjectId = "TB01" };
            field.Settings = new DatasetFieldNodeSettings { ObjectId = "LB01", TemplateParentId = "DS1" };
            var parent = new Content.OfficeReportNode { Filter = new FilterSequence("bm") };
            var ctx = new TcTransformationContext(Config(), parent);

            var request = Assert.IsType<DatasetNodeRequest>(dataset.CreateContentNodeRequest(ctx));
            // Builds one page of 3 with a single dataset field Country, one row per country, and
            // the optional field object LB01 mapped to Sales with a descriptive value such as "FR
            // sales".
            DatasetNodeResponse Page(DatasetNodeRequest pageRequest, params string[] countries) => new DatasetNodeResponse(pageRequest)
            {
                TotalPages = 3,
                DatasetFieldIds = new[] { "Country" },
                DatasetFieldValues = countries.Select(c => new[] { new FilterFieldValue(c, FilterFieldValueType.Text) }).ToArray(),
                OptionalDatasetFieldNodeObjects = new[] { new DatasetNodeResponse.ObjectMap("LB01", "Sales") },
                OptionalFieldValues = countries.Select(c => new[] { new DescriptiveFilterFieldValue(c.Length, c + " sales") }).ToArray()
            };
            // Two rows, IT and FR, give two DatasetStepNode children with RowIndex 0 and 1.
            var content = Assert.IsType<Content.DatasetNode>(dataset.ApplyResponse((IContentNodeResponse)Page(request, "IT", "FR"), ctx).Single());

            Assert.Equal(new object[] { "TB01", 0, "LB01" }, new object[] { request.ObjectId, request.Page, request.OptionalDatasetFieldNodeObjectIds.Single() });
            Assert.Same(dataset, content.TemplateNode);
            Assert.Equal(ConnectionText, content.ConnectionString);
            var steps = content.Children.OfType<Content.DatasetStepNode>().ToArray();
            Assert.Equal(new[] { 0, 1 }, steps.Select(st => st.RowIndex));
            var second = steps[1];
            // Each step keeps the parent's bookmark "bm" and adds one filter selecting its own
            // row's Country value, so row 1 selects FR.
            Assert.Equal("bm", second.Filter.InitialBookmarkId);
            Assert.Equal(new FilterField("Country", Connection, true, new[] { new FilterFieldValue("FR", FilterFieldValueType.Text) }), second.Filter.Filters.Single().Fields.Single());
            // The field child shows the row's optional value, and the other template child becomes
            // a reference to the unchanged SingleValueNode.
            Assert.Equal("FR sales", Assert.IsType<Content.DatasetFieldNode>(second.Children[0]).DisplayValue);
            Assert.Same(value, Assert.IsType<TemplateNodeRef>(second.Children.Single(c => !(c is Content.DatasetFieldNode))).Target);

            // Page 0 of 3 is done, so the two remaining pages appear as TemplateNodeRef children;
            // the second of them asks for page 2, and its single row restarts RowIndex at 0.
            var nextPages = content.Children.OfType<TemplateNodeRef>().Select(r => (Garvovex.Printing.Trees.Template.OnlineTemplateNode)r.Target).ToArray();
            var thirdPage = Assert.IsType<DatasetNodeRequest>(nextPages[1].CreateContentNodeRequest(ctx));
            var thirdPageContent = nextPages[1].ApplyResponse(Page(thirdPage, "DE"), ctx).ToArray();

            Assert.Equal(2, nextPages.Length);
            Assert.Equal(2, thirdPage.Page);
            Assert.Equal(0, Assert.IsType<Content.DatasetStepNode>(thirdPageContent.Single()).RowIndex);
        }

        [Fact]
        public void An_empty_table_can_fail_its_report_branch()
        {
            var report = new Template.OfficeReportNode();
            var table = new Template.TableNode("TB1") { ConnectionId = Connection };
            report.AddChild(table);
            table.Settings = new TableNodeSettings { ObjectId = "TB01" };
            var root = new Content.ReportTreeRootNode();
            var reportContent = new Content.OfficeReportNode { TemplateNode = report };
            root.AddChild(reportContent);
            // The context's parent is the report content placed under a root, so a failure can
            // replace that branch in the root.
            var ctx = new TcTransformationContext(Config(ContentNodeEmptyStrategy.FailChildBranch), reportContent);
            var request = (IContentNodeRequest)table.CreateContentNodeRequest(ctx);

            var contents = table.ApplyResponse(new EmptyContentNodeResponse(request), ctx);

            // Under FailChildBranch the empty table yields nothing and its report content in the
            // root is swapped for a FailedReportNode that keeps the template and names TB01 in its
            // error.
            Assert.Empty(contents);
            var failed = Assert.IsType<Content.FailedReportNode>(root.Children.Single());
            Assert.Same(report, failed.TemplateNode);
            Assert.Contains("TB01", failed.GenerationException.Message);

            // With the EmptyNode strategy the same empty answer yields a TableNode of Unknown
            // format instead.
            var emptyNode = table.ApplyResponse(new EmptyContentNodeResponse(request), new TcTransformationContext(Config(ContentNodeEmptyStrategy.EmptyNode), reportContent)).Single();
            Assert.Equal(TableExportedFormat.Unknown, Assert.IsType<Content.TableNode>(emptyNode).ExportedFormat);
        }

        [Fact]
        public void A_failed_entity_report_becomes_a_failed_report_node()
        {
            var node = new Template.SomethingReportNode { ObjectId = "CH09", ConnectionId = Connection };
            // This context has no parent, and its output settings are replaced before the request
            // is made so the request is built with the png format.
            var ctx = new TcTransformationContext(Config(), null);
            ctx.Configuration.OutputSettings = new SomethingReportOutputSettings { OutputFormat = "png" };
            var request = Assert.IsType<SomethingReportNodeRequest>(node.CreateContentNodeRequest(ctx));

            // Unlike the cell, a failed entity report becomes a FailedReportNode carrying the
            // cause instead of throwing.
            var failed = node.ApplyFailure(new FailureContentNodeResponse(request, new Exception("render failed")), ctx).Single();
            var produced = node.ApplyResponse((IContentNodeResponse)new SomethingReportNodeResponse(request) { ReportFormat = "png", RawBytes = new byte[] { 9 } }, ctx).Single();

            Assert.Equal("render failed", Assert.IsType<Content.FailedReportNode>(failed).GenerationException.Message);
            Assert.Equal("png", Assert.IsType<Content.SomethingReportNode>(produced).ReportFormat);
        }

        [Fact]
        public void Structure_nodes_leave_their_children_as_references()
        {
            var report = new Template.OfficeReportNode();
            var root = new Template.ReportTreeRootNode(new TemplateNode[] { report });

            // The root expands into one content root whose only child is a reference to the
            // report, parented to that content root; the template root's constructor also sets the
            // report's Parent.
            var content = Assert.IsType<Content.ReportTreeRootNode>(root.CreateContentNodes(new TcTransformationContext(Config(), null)).Single());

            var reference = Assert.IsType<TemplateNodeRef>(content.Children.Single());
            Assert.Same(report, reference.Target);
            Assert.Same(content, reference.Parent);
            Assert.Same(root, report.Parent);
        }

        [Fact]
        public void A_template_tree_read_back_keeps_parents_and_settings()
        {
            var report = new Template.OfficeReportNode();
            CellIn(report);
            // TypeNameHandling writes each object's type so the node subclasses come back, and
            // PreserveReferencesHandling writes ids so parent links resolve to the same read-back
            // objects.
            var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects, PreserveReferencesHandling = PreserveReferencesHandling.Objects };

            var json = JsonConvert.SerializeObject(new Template.ReportTreeRootNode(new TemplateNode[] { report }), settings);
            var readBack = (Template.OfficeReportNode)((TemplateNode)JsonConvert.DeserializeObject(json, settings)).Children.Single();

            var cell = Assert.IsType<Template.CellNode>(readBack.Children.Single());
            Assert.Same(readBack, cell.Parent);
            Assert.Equal(new object[] { "CH01", 2, Connection }, new object[] { cell.ObjectId, cell.Settings.Row, cell.ConnectionId });
        }
    }
}
