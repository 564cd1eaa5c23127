/*
 * Drives PowerpointApp through ReportingEngine against a presentation template built in code, then
 * checks the written files with the Open XML SDK, ClosedXML, PdfSharp and NPOI. Fake builds Castle
 * DynamicProxy interface proxies whose members answer from a table keyed by method name. Entities
 * uses these proxies to describe a single value, a BIFF table, an image, two chart columns and a
 * dataset whose cursor walks the given names. Each test instance gets its own temp directory,
 * created in the constructor and removed in Dispose, and the template, BIFF files and outputs all
 * go there. Produce builds the template, opens it as pptx and produces it; the tests then save the
 * result as pptx or pdf, optionally with an open password, and inspect slides, tables, pictures,
 * charts, encryption and the app's format list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Castle.DynamicProxy;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Engine;
using JaldaRex.Reporting.Interfaces;
using NPOI.HSSF.UserModel;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using P = DocumentFormat.OpenXml.Presentation;
using PropertyValueList = JaldaRex.Reporting.Support.PropertyValueList;
using TagList = JaldaRex.Reporting.Interfaces.TagList;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint.Tests
{
    /// <summary>Interface fakes: each member answers from a table by its method name, others give defaults.</summary>
    static class Fake
    {
        /// <summary>
        /// One ProxyGenerator serves every fake; Castle caches the generated proxy types per
        /// generator.
        /// </summary>
        static readonly ProxyGenerator Generator = new ProxyGenerator();

        /// <summary>
        /// Because the table key is the bare method name, property getters are listed as "get_Name"
        /// and the like, and overloads share one entry.
        /// </summary>
        class Answers : IInterceptor
        {
            public Dictionary<string, Func<IInvocation, object>> Members = new Dictionary<string, Func<IInvocation, object>>();
            public object Target;
            public void Intercept(IInvocation inv)
            {
                // Calls are decided in order. If a target is set and implements the called
                // method's declaring interface, the call is forwarded to it by reflection.
                // Otherwise a table entry answers. Failing both, a non-void method returns a
                // default instance for value types or null for reference types, and a void method
                // does nothing.
                if (Target != null && inv.Method.DeclaringType.IsInstanceOfType(Target))
                    inv.ReturnValue = inv.Method.Invoke(Target, inv.Arguments);
                else if (Members.TryGetValue(inv.Method.Name, out var answer))
                    inv.ReturnValue = answer(inv);
                else if (inv.Method.ReturnType != typeof(void))
                    inv.ReturnValue = inv.Method.ReturnType.IsValueType ? Activator.CreateInstance(inv.Method.ReturnType) : null;
            }
        }

        /// <summary>
        /// Copies the pairs into the table, with a later duplicate name replacing an earlier one.
        /// It then creates a proxy of T that also implements the extra interfaces in more, or none
        /// when more is null. The dataset entity uses a target this way: a PropertyValueList
        /// answers its IPropertyValueList calls.
        /// </summary>
        public static T Of<T>(object target, Type[] more, params (string name, Func<IInvocation, object> answer)[] members)
        {
            var answers = new Answers { Target = target };
            foreach (var (name, answer) in members)
                answers.Members[name] = answer;
            return (T)Generator.CreateInterfaceProxyWithoutTarget(typeof(T), more ?? Type.EmptyTypes, answers);
        }

        /// <summary>
        /// Short form with no target and no extra interfaces.
        /// </summary>
        public static T Of<T>(params (string name, Func<IInvocation, object> answer)[] members) => Of<T>(null, null, members);
    }

    class TestApp : App
    {
        public Interfaces.Reporting GetReporting() => new ReportingClass();
        public string GetTemporaryPath() => Path.GetTempPath();
    }

    /// <summary>
    /// Entities are keyed by name, so two with the same name make ToDictionary throw. The indexer
    /// answers only string ids and gives null for an unknown name or any other id type; the lookup
    /// for "nobody" from the first slide therefore yields null.
    /// </summary>
    class TestTemplate : ITemplate, ITemplateEntityList, ITemplateDataDocList
    {
        readonly Dictionary<string, ITemplateEntity> entities;
        public TestTemplate(IReportingFile file, IEnumerable<ITemplateEntity> entities) { Template_ = file; this.entities = entities.ToDictionary(e => e.Name); }
        readonly IReportingFile Template_;
        public IReportingFile Template => Template_;
        public string TemplateFile { get; set; }
        public IFileFormat Format => null;
        public ITemplateEntityList Entities => this;
        public TagList GetBands() => Template_.GetTags(this);
        public ITemplateDataDocList GetDataDocs() => this;
        public void BeginProduce() { }
        public void EndProduce() { }
        public int Count => entities.Count;
        public ITemplateEntity this[object id] => id is string s && entities.TryGetValue(s, out var e) ? e : null;
    }

    public class PowerpointAppTests : IDisposable
    {
        /// <summary>
        /// Name of the user-defined tag that MakeTemplate puts on slide 2 with the value "rows".
        /// </summary>
        const string PageKey = "44332289-40E9-43C3-AD03-9686630E1631";
        /// <summary>
        /// Declared on each XML fragment's root so the fragment parses on its own when passed as
        /// outer XML to an Open XML element constructor.
        /// </summary>
        const string Ns = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:c=\"http://schemas.openxmlformats.org/drawingml/2006/chart\"";

        static PowerpointAppTests() => global::ModuleInitializer.Run(new TestApp());

        /// <summary>
        /// Unique per instance, and xUnit creates a new instance for each test, so tests never see
        /// each other's files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ppt-app-" + Guid.NewGuid().ToString("N"));
        public PowerpointAppTests() => Directory.CreateDirectory(dir);
        public void Dispose() => Directory.Delete(dir, true);

        string PathOf(string name) => Path.Combine(dir, name);

        /// <summary>
        /// Writes rows into Sheet1 of a legacy .xls workbook with NPOI, one cell per value: doubles
        /// become numeric cells and any other value must be a string. Each row is created on first
        /// use, so rows may differ in length. For example, ("Ann", 10.0) becomes text "Ann" in A1
        /// and the number 10 in B1.
        /// </summary>
        string Biff(string name, params object[][] rows)
        {
            var book = new HSSFWorkbook();
            var sheet = book.CreateSheet("Sheet1");
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                {
                    var cell = (sheet.GetRow(r) ?? sheet.CreateRow(r)).CreateCell(c);
                    if (rows[r][c] is double d) cell.SetCellValue(d); else cell.SetCellValue((string)rows[r][c]);
                }
            var path = PathOf(name);
            using (var fs = File.Create(path))
                book.Write(fs);
            return path;
        }

        /// <summary>
        /// Replaces the part's content with the UTF-8 bytes of the given XML.
        /// </summary>
        static void Feed(OpenXmlPart part, string xml)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                part.FeedData(ms);
        }

        /// <summary>
        /// Builds an .xlsx in memory with ClosedXML and lets the caller fill Sheet1. It then embeds
        /// the workbook in the chart under relationship "rId1", the id that the chart XML's
        /// externalData element points to.
        /// </summary>
        static void FeedWorkbook(ChartPart chart, Action<IXLWorksheet> fill)
        {
            using (var wb = new XLWorkbook())
            using (var ms = new MemoryStream())
            {
                fill(wb.AddWorksheet("Sheet1"));
                wb.SaveAs(ms);
                // SaveAs leaves the stream at its end, so it is rewound before FeedData reads it.
                ms.Position = 0;
                chart.AddNewPart<EmbeddedPackagePart>("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "rId1").FeedData(ms);
            }
        }

        /// <summary>
        /// A rectangle text shape whose id also sets its vertical offset, so shapes do not overlap:
        /// id 2 sits at y = 800000 EMU and id 3 at 1200000. The text argument is inserted as raw
        /// paragraph content and must already be escaped run XML.
        /// </summary>
        static string Sp(int id, string text) =>
            $"<p:sp {Ns}><p:nvSpPr><p:cNvPr id=\"{id}\" name=\"Text {id}\"/><p:cNvSpPr/><p:nvPr/></p:nvSpPr>" +
            $"<p:spPr><a:xfrm><a:off x=\"0\" y=\"{id * 400000}\"/><a:ext cx=\"4000000\" cy=\"400000\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>" +
            $"<p:txBody><a:bodyPr/><a:lstStyle/><a:p>{text}</a:p></p:txBody></p:sp>";

        /// <summary>
        /// Slide 1: a title with the tag split over two runs, an unknown tag, a table whose second row
        /// holds the table tag, a picture tagged in its alternative text and a column chart whose
        /// workbook holds the category and value tags. Slide 2 repeats per row of "rows".
        /// </summary>
        string MakeTemplate()
        {
            var path = PathOf("template.pptx");
            // Aspose.Slides writes a blank deck with one slide and its layout, which the Open XML
            // SDK then edits in place.
            using (var blank = new Aspose.Slides.Presentation())
                blank.Save(path, Aspose.Slides.Export.SaveFormat.Pptx);
            using (var doc = PresentationDocument.Open(path, true))
            {
                var pp = doc.PresentationPart;
                var slide1 = (SlidePart)pp.GetPartById(pp.Presentation.SlideIdList.Elements<P.SlideId>().First().RelationshipId);
                var tree = slide1.Slide.CommonSlideData.ShapeTree;
                // The "<title>" tag is split over two runs with different formatting, "&lt;ti" and
                // "tle&gt;". The test expects "Report: Q3", so the tag has to be found across the
                // joined run text.
                tree.Append(new P.Shape(Sp(2, "<a:r><a:rPr lang=\"en-US\"/><a:t>Report: &lt;ti</a:t></a:r><a:r><a:rPr lang=\"en-US\" b=\"1\"/><a:t>tle&gt;</a:t></a:r>")));
                // No entity has this name, and the test expects "<nobody>" to remain as text.
                tree.Append(new P.Shape(Sp(3, "<a:r><a:rPr lang=\"en-US\"/><a:t>&lt;nobody&gt;</a:t></a:r>")));

                // One table cell holding a single run whose text is inserted as raw XML.
                string Tc(string t) => $"<a:tc><a:txBody><a:bodyPr/><a:lstStyle/><a:p><a:r><a:rPr lang=\"en-US\"/><a:t>{t}</a:t></a:r></a:p></a:txBody><a:tcPr/></a:tc>";
                // Two columns and two rows. The header row stays, and the second row's first cell
                // holds "<data>"; the test expects that row to become one row per BIFF row: Ann,10
                // / Bob,20 / Cid,30.
                tree.Append(new P.GraphicFrame(
                    $"<p:graphicFrame {Ns}><p:nvGraphicFramePr><p:cNvPr id=\"4\" name=\"Table\"/><p:cNvGraphicFramePr/><p:nvPr/></p:nvGraphicFramePr>" +
                    "<p:xfrm><a:off x=\"0\" y=\"2000000\"/><a:ext cx=\"4000000\" cy=\"740000\"/></p:xfrm><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/table\">" +
                    "<a:tbl><a:tblPr/><a:tblGrid><a:gridCol w=\"2000000\"/><a:gridCol w=\"2000000\"/></a:tblGrid>" +
                    $"<a:tr h=\"370000\">{Tc("Name")}{Tc("Amount")}</a:tr><a:tr h=\"370000\">{Tc("&lt;data&gt;")}{Tc("")}</a:tr></a:tbl></a:graphicData></a:graphic></p:graphicFrame>"));

                // A 2x2 PNG fills the picture at first. The logo entity later supplies a 96x48
                // image, and the test checks the new pixel size and the frame width.
                var image = slide1.AddImagePart(ImagePartType.Png, "rIdPic");
                using (var bmp = new Bitmap(2, 2))
                using (var ms = new MemoryStream()) { bmp.Save(ms, ImageFormat.Png); ms.Position = 0; image.FeedData(ms); }
                // The tag "<logo>" sits in the picture's descr attribute, its alternative text,
                // and the frame starts 500000 EMU wide.
                tree.Append(new P.Picture(
                    $"<p:pic {Ns}><p:nvPicPr><p:cNvPr id=\"5\" name=\"Logo\" descr=\"&lt;logo&gt;\"/><p:cNvPicPr><a:picLocks noChangeAspect=\"1\"/></p:cNvPicPr><p:nvPr/></p:nvPicPr>" +
                    "<p:blipFill><a:blip r:embed=\"rIdPic\"/><a:stretch><a:fillRect/></a:stretch></p:blipFill>" +
                    "<p:spPr><a:xfrm><a:off x=\"5000000\" y=\"0\"/><a:ext cx=\"500000\" cy=\"500000\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr></p:pic>"));

                // The chart's embedded workbook holds the series name in B1 and the tags "<cat>"
                // and "<val>" in A2 and B2. The chart XML refers to those single cells, and its
                // cached category point holds the tag text as well.
                var chart = slide1.AddNewPart<ChartPart>("rIdChart");
                FeedWorkbook(chart, ws =>
                {
                    ws.Cell("B1").Value = "Sales";
                    ws.Cell("A2").Value = "<cat>";
                    ws.Cell("B2").Value = "<val>";
                });
                Feed(chart,
                    $"<c:chartSpace {Ns}><c:chart><c:plotArea><c:layout/><c:barChart><c:barDir val=\"col\"/><c:grouping val=\"clustered\"/><c:varyColors val=\"0\"/>" +
                    "<c:ser><c:idx val=\"0\"/><c:order val=\"0\"/><c:tx><c:strRef><c:f>Sheet1!$B$1</c:f></c:strRef></c:tx>" +
                    "<c:cat><c:strRef><c:f>Sheet1!$A$2</c:f><c:strCache><c:ptCount val=\"1\"/><c:pt idx=\"0\"><c:v>&lt;cat&gt;</c:v></c:pt></c:strCache></c:strRef></c:cat>" +
                    "<c:val><c:numRef><c:f>Sheet1!$B$2</c:f></c:numRef></c:val></c:ser><c:axId val=\"1\"/><c:axId val=\"2\"/></c:barChart>" +
                    "<c:catAx><c:axId val=\"1\"/><c:scaling><c:orientation val=\"minMax\"/></c:scaling><c:delete val=\"0\"/><c:axPos val=\"b\"/><c:crossAx val=\"2\"/></c:catAx>" +
                    "<c:valAx><c:axId val=\"2\"/><c:scaling><c:orientation val=\"minMax\"/></c:scaling><c:delete val=\"0\"/><c:axPos val=\"l\"/><c:crossAx val=\"1\"/></c:valAx>" +
                    "</c:plotArea></c:chart><c:externalData r:id=\"rId1\"/></c:chartSpace>");
                tree.Append(new P.GraphicFrame(
                    $"<p:graphicFrame {Ns}><p:nvGraphicFramePr><p:cNvPr id=\"6\" name=\"Chart\"/><p:cNvGraphicFramePr/><p:nvPr/></p:nvGraphicFramePr>" +
                    "<p:xfrm><a:off x=\"4500000\" y=\"3000000\"/><a:ext cx=\"4000000\" cy=\"3000000\"/></p:xfrm>" +
                    "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/chart\"><c:chart r:id=\"rIdChart\"/></a:graphicData></a:graphic></p:graphicFrame>"));

                // Slide 2 is added by hand: it shares slide 1's layout, carries a tag list whose
                // PageKey tag has the value "rows", and holds one text shape with "<name>". The
                // tests expect one copy per name and no copy when there are no names.
                var slide2 = pp.AddNewPart<SlidePart>();
                slide2.AddPart(slide1.SlideLayoutPart);
                var tags = slide2.AddNewPart<UserDefinedTagsPart>("rIdTags");
                Feed(tags, $"<p:tagLst {Ns}><p:tag name=\"{PageKey}\" val=\"rows\"/></p:tagLst>");
                Feed(slide2, $"<p:sld {Ns}><p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>" +
                    Sp(2, "<a:r><a:rPr lang=\"en-US\"/><a:t>Name: &lt;name&gt;</a:t></a:r>") +
                    "</p:spTree><p:custDataLst><p:tags r:id=\"rIdTags\"/></p:custDataLst></p:cSld></p:sld>");
                // Without this entry the part exists in the package but is not one of the deck's
                // slides.
                pp.Presentation.SlideIdList.Append(new P.SlideId { Id = 257, RelationshipId = pp.GetIdOfPart(slide2) });
            }
            return path;
        }

        /// <summary>The template's entities: single value, BIFF table, image, chart columns and a dataset of names with its field.</summary>
        List<ITemplateEntity> Entities(params string[] names)
        {
            // Shared cursor position, captured by the cursor's members and by Current.
            int row = 0;
            var table = Biff("table.xls", new object[] { "Ann", 10.0 }, new object[] { "Bob", 20.0 }, new object[] { "Cid", 30.0 });
            // Each column file starts with a header line followed by three values; the test
            // expects the chart to show only the three values.
            var months = Biff("months.xls", new object[] { "Month" }, new object[] { "Jan" }, new object[] { "Feb" }, new object[] { "Mar" });
            var sales = Biff("sales.xls", new object[] { "Sales" }, new object[] { 1.0 }, new object[] { 2.0 }, new object[] { 3.0 });
            var png = PathOf("logo.png");
            // 96x48 pixels at 96 dpi, one inch by half an inch.
            using (var bmp = new Bitmap(96, 48)) { bmp.SetResolution(96, 96); bmp.Save(png, ImageFormat.Png); }

            // The returned value reads names[row] on every call, so it follows the cursor rather
            // than keeping the row it was made on.
            IDataSingleValue Current() => Fake.Of<IDataSingleValue>(("get_Value", i => names[row]), ("get_DisplayValue", i => names[row]));
            // First and Reset go back to row 0 and Next advances. EOF is true once row reaches the
            // name count, so with no names the cursor is at its end from the start. TryOptimizeTag
            // writes a fresh current value into the out argument at index 1 and reports success
            // only for field tags.
            var cursor = Fake.Of<IDataDatasetCursor>(
                ("First", i => row = 0), ("Next", i => row++), ("Reset", i => row = 0),
                ("get_EOF", i => row >= names.Length), ("get_RowCount", i => names.Length),
                ("TryOptimizeTag", i => { i.SetArgumentValue(1, Current()); return i.Arguments[0] is ITagField; }));
            // GetCursor always returns the same cursor, so every caller shares its row.
            var dataset = Fake.Of<IDataDataset>(("GetCursor", i => cursor));

            // A column entity whose data also implements IExportToBiff and answers ExportToBiff
            // with the path of the prepared .xls file.
            ITemplateEntity Column(string name, string biff)
                => Fake.Of<ITemplateColumn>(("get_Name", i => name),
                    ("get_DataColumn", i => Fake.Of<IDataColumn>(null, new[] { typeof(IExportToBiff) }, ("ExportToBiff", j => biff))));
            // "title" yields "Q3"; "data" is a table kept in source formats and exported from
            // table.xls; "logo" exports the PNG path; "cat" and "val" feed the chart; "rows" is
            // the dataset; "name" is the field shown on slide 2.
            return new List<ITemplateEntity>
            {
                Fake.Of<ITemplateSingleValue>(("get_Name", i => "title"),
                    ("get_DataSingleValue", i => Fake.Of<IDataSingleValue>(("get_Value", j => "Q3"), ("get_DisplayValue", j => "Q3")))),
                Fake.Of<ITemplateTable>(("get_Name", i => "data"), ("get_KeepSourceFormats", i => true),
                    ("get_DataTable", i => Fake.Of<IDataTable>(null, new[] { typeof(IExportToBiff) }, ("ExportToBiff", j => table)))),
                Fake.Of<ITemplateImage>(("get_Name", i => "logo"),
                    ("get_DataImage", i => Fake.Of<IDataImage>(null, new[] { typeof(IExportToFile) }, ("ExportToFile", j => png)))),
                Column("cat", months),
                Column("val", sales),
                Fake.Of<ITemplateDataset>(new PropertyValueList(), new[] { typeof(IPropertyValueList) }, ("get_Name", i => "rows"), ("get_DataDataset", i => dataset)),
                Fake.Of<ITemplateField>(("get_Name", i => "name"), ("get_DataField", i => Fake.Of<IDataField>())),
            };
        }

        /// <summary>
        /// A new ReportingClass on every access, so calls share nothing through it.
        /// </summary>
        static Interfaces.Reporting Reporting => new ReportingClass();

        /// <summary>The output properties of the format, with encryption on and the open password set through them.</summary>
        static IFileFormatPropertiesClonable OpenPassword(IFileFormat output, string password)
        {
            // Derived for pptx as source and the given format as output, starting from an empty
            // value list.
            var properties = Reporting.GetOutputFormatProperties(Reporting.GetFileFormat("pptx"), output, new PropertyValueList());
            var encryption = properties.UnknownAs<IFileFormatPropertiesEncryption>();
            encryption.Enabled = true;
            encryption.Password = password;
            return properties;
        }

        /// <summary>
        /// Builds a fresh template file on every call, opens it as pptx and produces it with
        /// entities for the given names; with no names the dataset is empty.
        /// </summary>
        IReportingFile Produce(params string[] names)
        {
            var template = MakeTemplate();
            var file = Reporting.OpenFile(template, Reporting.GetFileFormat("pptx"));
            return new ReportingEngine().ProduceTemplate(new TestTemplate(file, Entities(names)));
        }

        /// <summary>
        /// Joins the text of every paragraph on the slide with "|". Each copy of slide 2 has one
        /// paragraph, so its text is exactly, for example, "Name: Ann".
        /// </summary>
        static string Text(SlidePart slide) => string.Join("|", slide.Slide.Descendants<A.Paragraph>().Select(p => p.InnerText));

        [Fact]
        public void ProducesPptxWithValuesTableImageChartAndOneSlidePerRow()
        {
            var output = PathOf("report.pptx");
            new ReportingEngine().SaveProducedReport(Produce("Ann", "Bob", "Cid"), Reporting.GetFileFormat("pptx"), output, null);

            using (var doc = PresentationDocument.Open(output, false))
            {
                var pp = doc.PresentationPart;
                var slides = pp.Presentation.SlideIdList.Elements<P.SlideId>().Select(id => (SlidePart)pp.GetPartById(id.RelationshipId)).ToList();
                // Slide 1 plus one copy of slide 2 for each of the three names.
                Assert.Equal(4, slides.Count);
                Assert.Equal(new[] { "Name: Ann", "Name: Bob", "Name: Cid" }, slides.Skip(1).Select(Text));

                var first = slides[0];
                Assert.Contains("Report: Q3", Text(first));
                Assert.Contains("<nobody>", Text(first));

                var rows = first.Slide.Descendants<A.TableRow>().Select(r => string.Join(",", r.Elements<A.TableCell>().Select(c => c.InnerText))).ToList();
                // The header row stays and the tagged row is replaced by one row per BIFF row,
                // with 10.0 shown as "10".
                Assert.Equal(new[] { "Name,Amount", "Ann,10", "Bob,20", "Cid,30" }, rows);

                var pic = first.Slide.Descendants<P.Picture>().Single();
                var picture = (ImagePart)first.GetPartById(pic.BlipFill.Blip.Embed);
                using (var s = picture.GetStream())
                using (var bmp = new Bitmap(s))
                    Assert.Equal(new Size(96, 48), bmp.Size);
                // The frame width follows the new image rather than the template's 500000 EMU: 96
                // pixels at 96 dpi is one inch, or 72 points, and 72 × 12700 = 914400 EMU.
                Assert.Equal(72 * 12700L, pic.ShapeProperties.Transform2D.Extents.Cx.Value);

                var chart = first.ChartParts.Single();
                var ser = chart.ChartSpace.Descendants<C.BarChartSeries>().Single();
                // The one-cell category reference A2 grows to A2:A4 for three values, and the
                // cached points take the month names.
                Assert.Equal("Sheet1!$A$2:$A$4", ser.GetFirstChild<C.CategoryAxisData>().Descendants<C.Formula>().Single().Text);
                Assert.Equal(new[] { "Jan", "Feb", "Mar" }, ser.GetFirstChild<C.CategoryAxisData>().Descendants<C.StringPoint>().Select(p => p.InnerText));
                Assert.Equal(new[] { "1", "2", "3" }, ser.GetFirstChild<C.Values>().Descendants<C.NumericPoint>().Select(p => p.InnerText));
                // The embedded workbook is rewritten as well: the third value, 3, lands in B4, two
                // rows below the tag's B2.
                using (var wb = new XLWorkbook(chart.EmbeddedPackagePart.GetStream()))
                    Assert.Equal(3.0, wb.Worksheet(1).Cell("B4").GetDouble());
            }
        }

        [Fact]
        public void BubbleChartTakesXAndSizeFromTheirOwnColumns()
        {
            // A chart-only deck: its bubble series refers to single cells A2, B2 and C2, which
            // hold the "<x>", "<y>" and "<size>" tags.
            var path = PathOf("bubble.pptx");
            using (var blank = new Aspose.Slides.Presentation())
                blank.Save(path, Aspose.Slides.Export.SaveFormat.Pptx);
            using (var doc = PresentationDocument.Open(path, true))
            {
                var pp = doc.PresentationPart;
                var slide = (SlidePart)pp.GetPartById(pp.Presentation.SlideIdList.Elements<P.SlideId>().First().RelationshipId);
                var chart = slide.AddNewPart<ChartPart>("rIdChart");
                FeedWorkbook(chart, ws =>
                {
                    ws.Cell("A2").Value = "<x>";
                    ws.Cell("B2").Value = "<y>";
                    ws.Cell("C2").Value = "<size>";
                });
                string Ref(string name, string cell) => $"<c:{name}><c:numRef><c:f>Sheet1!{cell}</c:f></c:numRef></c:{name}>";
                string Ax(int id, int cross, string pos) => $"<c:valAx><c:axId val=\"{id}\"/><c:scaling><c:orientation val=\"minMax\"/></c:scaling><c:delete val=\"0\"/><c:axPos val=\"{pos}\"/><c:crossAx val=\"{cross}\"/></c:valAx>";
                Feed(chart,
                    $"<c:chartSpace {Ns}><c:chart><c:plotArea><c:layout/><c:bubbleChart><c:varyColors val=\"0\"/><c:ser><c:idx val=\"0\"/><c:order val=\"0\"/>" +
                    Ref("xVal", "$A$2") + Ref("yVal", "$B$2") + Ref("bubbleSize", "$C$2") + "</c:ser><c:axId val=\"1\"/><c:axId val=\"2\"/></c:bubbleChart>" +
                    Ax(1, 2, "b") + Ax(2, 1, "l") + "</c:plotArea></c:chart><c:externalData r:id=\"rId1\"/></c:chartSpace>");
                slide.Slide.CommonSlideData.ShapeTree.Append(new P.GraphicFrame(
                    $"<p:graphicFrame {Ns}><p:nvGraphicFramePr><p:cNvPr id=\"6\" name=\"Chart\"/><p:cNvGraphicFramePr/><p:nvPr/></p:nvGraphicFramePr>" +
                    "<p:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"4000000\" cy=\"3000000\"/></p:xfrm>" +
                    "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/chart\"><c:chart r:id=\"rIdChart\"/></a:graphicData></a:graphic></p:graphicFrame>"));
            }

            ITemplateEntity Column(string name, double first, double second)
            {
                // Each column file has its name as a header followed by two values.
                var biff = Biff(name + ".xls", new object[] { name }, new object[] { first }, new object[] { second });
                return Fake.Of<ITemplateColumn>(("get_Name", i => name),
                    ("get_DataColumn", i => Fake.Of<IDataColumn>(null, new[] { typeof(IExportToBiff) }, ("ExportToBiff", j => biff))));
            }
            var file = Reporting.OpenFile(path, Reporting.GetFileFormat("pptx"));
            var report = new ReportingEngine().ProduceTemplate(new TestTemplate(file, new[] { Column("x", 1, 2), Column("y", 3, 4), Column("size", 7, 8) }));
            var output = PathOf("bubble-report.pptx");
            new ReportingEngine().SaveProducedReport(report, Reporting.GetFileFormat("pptx"), output, null);

            using (var doc = PresentationDocument.Open(output, false))
            {
                var ser = doc.PresentationPart.SlideParts.Single().ChartParts.Single().ChartSpace.Descendants<C.BubbleChartSeries>().Single();
                string Points<T>() where T : DocumentFormat.OpenXml.OpenXmlElement => string.Join(",", ser.GetFirstChild<T>().Descendants<C.NumericPoint>().Select(p => p.InnerText));
                // Each series part takes its own column, so x gives 1,2, y gives 3,4 and size
                // gives 7,8.
                Assert.Equal("1,2", Points<C.XValues>());
                Assert.Equal("3,4", Points<C.YValues>());
                Assert.Equal("7,8", Points<C.BubbleSize>());
            }
        }

        [Fact]
        public void SavesPdfWithOpenPassword()
        {
            // One name gives two slides, the first slide plus one row copy, hence two PDF pages
            // below.
            var report = Produce("Ann");
            var pdf = Reporting.GetFileFormat("pdf");
            var output = PathOf("report.pdf");
            new ReportingEngine().SaveProducedReport(report, pdf, output, OpenPassword(pdf, "s3cret"));

            // Opening without the password must throw, and opening with it must succeed.
            Assert.ThrowsAny<Exception>(() => PdfSharp.Pdf.IO.PdfReader.Open(output, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import));
            using (var opened = PdfSharp.Pdf.IO.PdfReader.Open(output, "s3cret", PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                Assert.Equal(2, opened.PageCount);
        }

        [Fact]
        public void EmptyDatasetRemovesItsSlideAndPptxPasswordEncryptsThePackage()
        {
            // With no names the dataset is empty, so its slide is removed and one slide is left.
            var report = Produce();
            var pptx = Reporting.GetFileFormat("pptx");
            var plain = PathOf("plain.pptx");
            new ReportingEngine().SaveProducedReport(report, pptx, plain, null);
            using (var doc = PresentationDocument.Open(plain, false))
                Assert.Single(doc.PresentationPart.Presentation.SlideIdList.Elements<P.SlideId>());

            var locked = PathOf("locked.pptx");
            new ReportingEngine().SaveProducedReport(report, pptx, locked, OpenPassword(pptx, "s3cret"));
            using (var stream = File.OpenRead(locked))
            {
                // The encrypted output is read as an OLE compound file. Its encryption info gives
                // a decryptor that must reject a wrong password, accept the right one and yield
                // the plain package, still a one-slide deck.
                var fs = new NPOI.POIFS.FileSystem.POIFSFileSystem(stream);
                var decryptor = NPOI.POIFS.Crypt.Decryptor.GetInstance(new NPOI.POIFS.Crypt.EncryptionInfo(fs));
                Assert.False(decryptor.VerifyPassword("wrong"));
                Assert.True(decryptor.VerifyPassword("s3cret"));
                var plainPackage = new MemoryStream();
                decryptor.GetDataStream(fs).CopyTo(plainPackage);
                using (var doc = PresentationDocument.Open(plainPackage, false))
                    Assert.Single(doc.PresentationPart.Presentation.SlideIdList.Elements<P.SlideId>());
            }
        }

        [Fact]
        public void OffersPptxPdfAndPrintWithTheirProperties()
        {
            var app = new PowerpointApp(new TestApp());
            IFileFormatList formats = app.GetOutputFormats(null);
            // Exactly pptx, pdf and print, in that order; CanOpenFile is false even for a .PPTX
            // name.
            Assert.Equal(new[] { "pptx", "pdf", "print" }, Enumerable.Range(0, formats.Count).Select(i => formats[i].Extension));
            Assert.False(app.CanOpenFile("deck.PPTX"));

            var values = new PropertyValueList();
            // Base properties derived for pptx to pdf. From these the app returns PDF properties
            // for pdf, standard properties for pptm and null for print.
            var baseProps = (FileFormatBaseProperties)Reporting.GetOutputFormatProperties(Reporting.GetFileFormat("pptx"), Reporting.GetFileFormat("pdf"), values);
            Assert.IsType<PowerpointApp.PDFFileFormatProperties>(app.GetOutputFormatProperties(Reporting.GetFileFormat("pdf"), baseProps));
            Assert.IsType<PowerpointApp.StandardFileFormatProperties>(app.GetOutputFormatProperties(Reporting.GetFileFormat("pptm"), baseProps));
            Assert.Null(app.GetOutputFormatProperties(Reporting.GetFileFormat("print"), baseProps));
        }
    }
}
