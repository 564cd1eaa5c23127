// Stands in for the empty presentation Aspose.Slides starts from: a 4:3 deck with one theme, one
// slide master, one custom layout and one empty slide, written as PresentationML.
using System.IO;
using System.Text;
using DocumentFormat.OpenXml.Packaging;

namespace Aspose.Slides
{
    internal static class BlankDeck
    {
        private const string Ns = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\"";
        private const string Tree = "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/></p:spTree></p:cSld>";

        private static string Colors(string name, params string[] rgb)
        {
            var names = new[] { "dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink" };
            var sb = new StringBuilder($"<a:clrScheme name=\"{name}\">");
            for (int i = 0; i < names.Length; i++)
                sb.Append($"<a:{names[i]}><a:srgbClr val=\"{rgb[i]}\"/></a:{names[i]}>");
            return sb.Append("</a:clrScheme>").ToString();
        }

        private static string Theme =>
            $"<a:theme {Ns} name=\"Office Theme\"><a:themeElements>" +
            Colors("Office", "000000", "FFFFFF", "44546A", "E7E6E6", "4472C4", "ED7D31", "A5A5A5", "FFC000", "5B9BD5", "70AD47", "0563C1", "954F72") +
            "<a:fontScheme name=\"Office\"><a:majorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:majorFont>" +
            "<a:minorFont><a:latin typeface=\"Calibri\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/></a:minorFont></a:fontScheme>" +
            "<a:fmtScheme name=\"Office\"><a:fillStyleLst>" +
            "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>" +
            "</a:fillStyleLst><a:lnStyleLst>" +
            "<a:ln w=\"6350\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln><a:ln w=\"12700\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln><a:ln w=\"19050\"><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:ln>" +
            "</a:lnStyleLst><a:effectStyleLst><a:effectStyle><a:effectLst/></a:effectStyle><a:effectStyle><a:effectLst/></a:effectStyle><a:effectStyle><a:effectLst/></a:effectStyle></a:effectStyleLst>" +
            "<a:bgFillStyleLst><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill><a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill></a:bgFillStyleLst>" +
            "</a:fmtScheme></a:themeElements></a:theme>";

        private static string Master =>
            $"<p:sldMaster {Ns}>{Tree}" +
            "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>" +
            "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>";

        /// <summary>
        /// A new deck here gets a single custom layout, so looking up a standard layout type such
        /// as Title or Blank on its master finds nothing, whereas a new Aspose.Slides presentation
        /// comes with the standard set of layouts.
        /// </summary>
        private static string Layout => $"<p:sldLayout {Ns} type=\"cust\" preserve=\"1\">{Tree.Replace("<p:cSld>", "<p:cSld name=\"Custom\">")}<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>";

        private static string Slide => $"<p:sld {Ns}>{Tree}<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>";

        private static string Deck =>
            $"<p:presentation {Ns} saveSubsetFonts=\"1\"><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst>" +
            "<p:sldIdLst><p:sldId id=\"256\" r:id=\"rId2\"/></p:sldIdLst><p:sldSz cx=\"9144000\" cy=\"6858000\" type=\"screen4x3\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>";

        private static void Feed(OpenXmlPart part, string xml)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                part.FeedData(ms);
        }

        internal static byte[] Create()
        {
            using (var ms = new MemoryStream())
            {
                using (var doc = PresentationDocument.Create(ms, DocumentFormat.OpenXml.PresentationDocumentType.Presentation))
                {
                    var presentation = doc.AddPresentationPart();
                    var master = presentation.AddNewPart<SlideMasterPart>("rId1");
                    var layout = master.AddNewPart<SlideLayoutPart>("rId1");
                    var theme = master.AddNewPart<ThemePart>("rId2");
                    layout.AddPart(master, "rId1");
                    presentation.AddPart(theme, "rId3");
                    var slide = presentation.AddNewPart<SlidePart>("rId2");
                    slide.AddPart(layout, "rId1");
                    Feed(theme, Theme);
                    Feed(master, Master);
                    Feed(layout, Layout);
                    Feed(slide, Slide);
                    Feed(presentation, Deck);
                }
                return ms.ToArray();
            }
        }
    }
}
