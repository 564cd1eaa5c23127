/*
 * Runs report composition end to end. A container built from Engine.Reporting's assembly modules,
 * with the HTML app's module initializer run against it, provides the composer keyed by the
 * template root type. Report builds the content tree the way the scheduler does: each template
 * node creates its request, a canned response is applied to it, and the content nodes it returns
 * are attached. ComposeHtml composes into a memory stream, opens the result as a zip and returns
 * the single .html entry. The tests cover tag matching, which connection answers a node, failure
 * on an unknown format, and pre-rendered reports.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Autofac;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Xunit;
using Content = Garvovex.Reporting.Reports.Tree.Content;
using Template = Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Tests
{
    public class OfficeReportComposerTests
    {
        /// <summary>
        /// Two connections with distinct ids and texts, so a test can tell which connection's
        /// document answered a node.
        /// </summary>
        static readonly Guid Connection = Guid.NewGuid();
        const string ConnectionText = "Navigator=IxroRa;DocumentPath=C:\\Sales.qvw";
        static readonly Guid OtherConnection = Guid.NewGuid();
        const string OtherConnectionText = "Navigator=SelneTro;DocumentPath=C:\\Stock.qvf";

        // The engine's container: Engine.Reporting's modules, the composer looked up by the template root type.
        static IComposer Composer(out IContainer container, Type rootType)
        {
            var builder = new ContainerBuilder();
            builder.RegisterAssemblyModules(typeof(Module).Assembly);
            container = builder.Build();
            // The HTML app's module initializer runs against the built container before the
            // composer is resolved from it.
            global::JaldaRex.Reporting.ReportingApp.Html.ModuleInitializer.Run(container.Resolve<JaldaRex.Reporting.Interfaces.App>());
            // Composers are keyed by the template root node type, so an office report and an
            // entity report get different composers.
            return container.ResolveKeyed<IComposer>(rootType);
        }

        static TcTransformationContext Context(ContentNode parent)
        {
            // Both connection texts are registered by id, so a node carrying either ConnectionId
            // can find its text.
            var config = new TcTransformationConfig { ExecutionId = Guid.NewGuid(), OutputSettings = new OfficeReportOutputSettings() };
            config.ConnectionStrings[Connection] = ConnectionText;
            config.ConnectionStrings[OtherConnection] = OtherConnectionText;
            return new TcTransformationContext(config, parent);
        }

        static void Add(ContentNode parent, System.Collections.Generic.IEnumerable<ContentNode> nodes)
        {
            // Only parentless nodes are attached to the given parent; a node that ApplyResponse
            // already placed elsewhere keeps its parent.
            foreach (var node in nodes.ToArray())
                if (node.Parent == null) parent.AddChild(node);
        }

        // A report with a title value and a staff band; the content comes from the template nodes'
        // own answers, as the scheduler assembles it.
        static Content.OfficeReportNode Report(params string[] staff)
        {
            var report = new Template.OfficeReportNode { ReportFormat = "html" };
            var title = new Template.SingleValueNode("title") { ConnectionId = Connection };
            var dataset = new Template.DatasetNode("staff") { ConnectionId = Connection };
            var field = new Template.DatasetFieldNode("name") { ConnectionId = Connection };
            report.AddChild(title);
            report.AddChild(dataset);
            dataset.AddChild(field);
            title.Settings = new SingleValueNodeSettings { ObjectId = "V1" };
            dataset.Settings = new DatasetNodeSettings { ObjectId = "TB01" };
            // TemplateParentId "staff" ties the field to the dataset named staff, so the field is
            // filled once per dataset row.
            field.Settings = new DatasetFieldNodeSettings { ObjectId = "LB01", TemplateParentId = "staff" };

            var content = new Content.OfficeReportNode { TemplateNode = report, ReportFormat = "html" };
            var ctx = Context(content);
            var titleRequest = title.CreateContentNodeRequest(ctx);
            // The title contains '&', so the composition test can check that the value is escaped
            // in the HTML.
            Add(content, title.ApplyResponse((IContentNodeResponse)new SingleValueNodeResponse(titleRequest) { Value = "Sales & Staff", DisplayValue = "Sales & Staff" }, ctx));
            var request = (Garvovex.Reporting.Engine.Messages.Requests.DatasetNodeRequest)dataset.CreateContentNodeRequest(ctx);
            // One row per staff name; the ObjectMap links field object LB01 to column "Name". Each
            // name is also paired with its length as the descriptive value: Report("Ann", "Bob &
            // Co") gives rows (3, "Ann") and (8, "Bob & Co").
            Add(content, dataset.ApplyResponse((IContentNodeResponse)new DatasetNodeResponse(request)
            {
                TotalPages = 1,
                DatasetFieldIds = new[] { "Name" },
                DatasetFieldValues = staff.Select(s => new[] { new FilterFieldValue(s, FilterFieldValueType.Text) }).ToArray(),
                OptionalDatasetFieldNodeObjects = new[] { new DatasetNodeResponse.ObjectMap("LB01", "Name") },
                OptionalFieldValues = staff.Select(s => new[] { new DescriptiveFilterFieldValue(s.Length, s) }).ToArray()
            }, ctx));
            return content;
        }

        static string ComposeHtml(string templateText, Content.OfficeReportNode content, out CompositionMeta meta)
        {
            var composer = Composer(out var container, typeof(Template.OfficeReportNode));
            using (container)
            using (var output = new MemoryStream())
            {
                meta = composer.Compose(output,
                    new Garvovex.Printing.Trees.Template.Template { TemplateSourceBinary = Encoding.UTF8.GetBytes(templateText) },
                    new ContentTree(content), new OfficeReportOutputSettings { OutputFormat = "html" });
                // The stream is rewound so the zip reader starts at the archive's first byte.
                output.Position = 0;
                using (var zip = new ZipArchive(output))
                using (var reader = new StreamReader(zip.Entries.Single(e => e.Name.EndsWith(".html")).Open()))
                    return reader.ReadToEnd().TrimStart('\uFEFF');
            }
        }

        // Tag names find their template entities whatever their case.
        [Fact]
        public void Composes_an_office_report_through_the_html_app()
        {
            // %%Title%% differs in case from the node "title" and is still filled.
            // %%staff%%…%%/staff%% repeats its body once per row, giving two list items.
            var html = ComposeHtml("<h1>%%Title%%</h1><ul>%%staff%%<li>%%name%%</li>%%/staff%%</ul>", Report("Ann", "Bob & Co"), out var meta);

            Assert.Equal("<h1>Sales &amp; Staff</h1><ul><li>Ann</li><li>Bob &amp; Co</li></ul>", html);
            // The HTML output comes back as a zip archive, hence the .zip extension in the
            // metadata.
            Assert.Equal(".zip", meta.FileExtension);
        }
    
        // A table and its caption are one object of the document: the table comes through its BIFF
        // export, the caption as a value; a value of another connection comes from that connection's
        // own document.
        [Fact]
        public void Each_entity_finds_its_object_in_the_document_of_its_connection()
        {
            // A one-row workbook made with NPOI ("Item", 12.0) serves as the bytes of the table's
            // export.
            var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
            var row = workbook.CreateSheet("Data").CreateRow(0);
            row.CreateCell(0).SetCellValue("Item");
            row.CreateCell(1).SetCellValue(12.0);
            byte[] sheet;
            using (var stream = new MemoryStream()) { workbook.Write(stream); sheet = stream.ToArray(); }

            var content = Report();
            var table = new Template.TableNode("sales") { ConnectionId = Connection };
            var caption = new Template.TitleNode("caption") { ConnectionId = Connection };
            var stock = new Template.SingleValueNode("stock") { ConnectionId = OtherConnection };
            content.TemplateNode.AddChild(table);
            content.TemplateNode.AddChild(caption);
            content.TemplateNode.AddChild(stock);
            // Table and caption share object id TB02, so they are two views of one document
            // object.
            table.Settings = new TableNodeSettings { ObjectId = "TB02", KeepSourceFormats = true };
            caption.Settings = new TitleNodeSettings { ObjectId = "TB02" };
            stock.Settings = new SingleValueNodeSettings { ObjectId = "V1" };
            var ctx = Context(content);
            Add(content, table.ApplyResponse((IContentNodeResponse)new TableNodeResponse(table.CreateContentNodeRequest(ctx))
                { RawBytes = sheet, ExportedFormat = Garvovex.Reporting.Engine.Messages.Requests.TableExportedFormat.Biff }, ctx));
            Add(content, caption.ApplyResponse((IContentNodeResponse)new TitleNodeResponse(caption.CreateContentNodeRequest(ctx)) { Value = "Sales 2026", DisplayValue = "Sales 2026" }, ctx));
            // The stock node uses the other connection, so its "7 left" comes from a different
            // document than the title.
            Add(content, stock.ApplyResponse((IContentNodeResponse)new SingleValueNodeResponse(stock.CreateContentNodeRequest(ctx)) { Value = 7, DisplayValue = "7 left" }, ctx));

            var html = ComposeHtml("<h2>%%caption%%</h2><div>%%sales%%</div><p>%%title%%: %%stock%%</p>", content, out _);

            Assert.StartsWith("<h2>Sales 2026</h2><div>", html);
            Assert.Contains(">Item</td>", html);
            // The numeric cell 12.0 is rendered as "12" in the table cell.
            Assert.Contains(">12</td>", html);
            Assert.EndsWith("</div><p>Sales &amp; Staff: 7 left</p>", html);
        }

        // An output format no app registered fails the composition, and its temporary folders go.
        [Fact]
        public void An_unknown_output_format_fails_and_leaves_no_temporary_folder()
        {
            var composer = Composer(out var container, typeof(Template.OfficeReportNode));
            // Subfolders of the reporting temp folder are listed before composing; the folder may
            // not exist yet, giving an empty list.
            var temp = Path.Combine(Path.GetTempPath(), "Reporting", "Temp");
            var before = Directory.Exists(temp) ? Directory.GetDirectories(temp) : new string[0];
            using (container)
                Assert.Throws<ArgumentException>(() => composer.Compose(new MemoryStream(),
                    new Garvovex.Printing.Trees.Template.Template { TemplateSourceBinary = Encoding.UTF8.GetBytes("%%title%%") },
                    new ContentTree(Report()), new OfficeReportOutputSettings { OutputFormat = "nope" }));

            // The same set afterwards shows the failed composition left no folder of its own
            // behind.
            Assert.Equal(before, Directory.GetDirectories(temp));
        }

        // An entity report arrives already rendered: its bytes are the file, its format the extension.
        [Fact]
        public void A_something_report_is_copied_as_rendered()
        {
            var composer = Composer(out var container, typeof(Template.SomethingReportNode));
            using (container)
            using (var output = new MemoryStream())
            {
                // Output settings are resolved by the same root-type key as composers, one
                // settings type per report kind.
                Assert.IsType<SomethingReportOutputSettings>(container.ResolveKeyed<ReportOutputSettings>(typeof(Template.SomethingReportNode)));
                Assert.IsType<OfficeReportOutputSettings>(container.ResolveKeyed<ReportOutputSettings>(typeof(Template.OfficeReportNode)));

                // An empty template is enough here: the content node already holds the rendered
                // bytes.
                var meta = composer.Compose(output, new Garvovex.Printing.Trees.Template.Template(),
                    new ContentTree(new Content.SomethingReportNode { ReportFormat = "png", RawBytes = new byte[] { 1, 2, 3 } }),
                    new SomethingReportOutputSettings { OutputFormat = "png" });

                // The bytes are copied unchanged, and the extension comes from the output format.
                Assert.Equal(new byte[] { 1, 2, 3 }, output.ToArray());
                Assert.Equal("png", meta.FileExtension);
            }
        }
    }
}
