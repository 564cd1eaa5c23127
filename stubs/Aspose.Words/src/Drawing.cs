// Stands in for Aspose.Words.Drawing: Shape (a DrawingML picture or drawing inside a run, inline or
// anchored) with its size, position, wrapping, alternative text and ImageData. The shape keeps its
// WordprocessingML run (w:r/w:drawing) and reads and writes it through DocumentFormat.OpenXml.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Drawing
{
    /// <summary>
    /// Models a picture as a WordprocessingML run (w:r/w:drawing) holding either a wp:inline or a
    /// wp:anchor element, and reads and writes it with DocumentFormat.OpenXml instead of keeping
    /// its own fields. Each property finds the first matching element, such as the extent, the
    /// docPr, the position or the wrap, and changes nothing when that element is missing. Sizes and
    /// offsets are stored in EMUs at 12700 per point, so 72 pt becomes 914400. NewInline and
    /// NewAnchor build the run from an XML string whose relationship id comes from
    /// Document.AddImage. ImageData.SetImage saves the picture as PNG and points the existing blip
    /// at it.
    /// </summary>
    public enum RelativeHorizontalPosition { Margin = 0, Page = 1, Column = 2, Default = 2, Character = 3, LeftMargin = 4, RightMargin = 5, InsideMargin = 6, OutsideMargin = 7 }
    public enum RelativeVerticalPosition { Margin = 0, Page = 1, Paragraph = 2, Default = 2, Line = 3, TopMargin = 4, BottomMargin = 5, InsideMargin = 6, OutsideMargin = 7 }
    public enum WrapType { None = 3, Inline = 0, TopBottom = 1, Square = 2, Tight = 4, Through = 5 }
    public enum WrapSide { Both = 0, Default = 0, Left = 1, Right = 2, Largest = 3 }
    public enum HorizontalAlignment { None = 0, Default = 0, Left = 1, Center = 2, Right = 3, Inside = 4, Outside = 5 }
    public enum VerticalAlignment { None = 0, Default = 0, Top = 1, Center = 2, Bottom = 3, Inside = 4, Outside = 5, Inline = -1 }

    public class Shape : CompositeNode
    {
        internal W.Run Element;

        internal Shape(DocumentBase doc, W.Run element) : base(doc) { Element = element; }

        internal override Node CloneSelf() => new Shape(Document, (W.Run)Element.CloneNode(true));

        private DW.Inline Inline => Element.Descendants<DW.Inline>().FirstOrDefault();
        private DW.Anchor Anchor => Element.Descendants<DW.Anchor>().FirstOrDefault();
        private DW.Extent Extent => Inline?.Extent ?? Anchor?.GetFirstChild<DW.Extent>();
        private DW.DocProperties DocProperties => ((OpenXmlElement)Inline ?? Anchor)?.GetFirstChild<DW.DocProperties>();
        private A.Blip Blip => Element.Descendants<A.Blip>().FirstOrDefault();

        internal const double EmuPerPoint = 12700;

        public bool IsImage => Element.Descendants<PIC.Picture>().Any() && Blip != null;

        public ImageData ImageData => new ImageData(this);

        /// <summary>The description of the drawing (wp:docPr/@descr).</summary>
        public string AlternativeText
        {
            get => DocProperties?.Description?.Value ?? "";
            set { var p = DocProperties; if (p != null) p.Description = value; }
        }

        public double Width
        {
            get => (Extent?.Cx?.Value ?? 0) / EmuPerPoint;
            set => SetSize((long)Math.Round(value * EmuPerPoint), null);
        }

        public double Height
        {
            get => (Extent?.Cy?.Value ?? 0) / EmuPerPoint;
            set => SetSize(null, (long)Math.Round(value * EmuPerPoint));
        }

        private void SetSize(long? cx, long? cy)
        {
            var ext = Extent;
            if (ext == null) return;
            if (cx.HasValue) ext.Cx = cx.Value;
            if (cy.HasValue) ext.Cy = cy.Value;
            foreach (var x in Element.Descendants<A.Extents>())
            {
                if (cx.HasValue) x.Cx = cx.Value;
                if (cy.HasValue) x.Cy = cy.Value;
            }
        }

        public double Left
        {
            get => Offset(Anchor?.HorizontalPosition) / EmuPerPoint;
            set { var h = Anchor?.HorizontalPosition; if (h != null) { h.RemoveAllChildren(); h.AppendChild(new DW.PositionOffset(((long)Math.Round(value * EmuPerPoint)).ToString(CultureInfo.InvariantCulture))); } }
        }

        public double Top
        {
            get => Offset(Anchor?.VerticalPosition) / EmuPerPoint;
            set { var v = Anchor?.VerticalPosition; if (v != null) { v.RemoveAllChildren(); v.AppendChild(new DW.PositionOffset(((long)Math.Round(value * EmuPerPoint)).ToString(CultureInfo.InvariantCulture))); } }
        }

        private static long Offset(OpenXmlElement position)
        {
            var text = position?.GetFirstChild<DW.PositionOffset>()?.Text;
            return long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        }

        public RelativeHorizontalPosition RelativeHorizontalPosition
        {
            get => ParseEnum(Anchor?.HorizontalPosition?.RelativeFrom?.InnerText, RelativeHorizontalPosition.Column);
            set { var h = Anchor?.HorizontalPosition; if (h != null) h.SetAttribute(new OpenXmlAttribute("relativeFrom", "", Camel(value.ToString()))); }
        }

        public RelativeVerticalPosition RelativeVerticalPosition
        {
            get => ParseEnum(Anchor?.VerticalPosition?.RelativeFrom?.InnerText, RelativeVerticalPosition.Paragraph);
            set { var v = Anchor?.VerticalPosition; if (v != null) v.SetAttribute(new OpenXmlAttribute("relativeFrom", "", Camel(value.ToString()))); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get => ParseEnum(Anchor?.HorizontalPosition?.GetFirstChild<DW.HorizontalAlignment>()?.Text, HorizontalAlignment.None);
            set
            {
                var h = Anchor?.HorizontalPosition;
                if (h == null || value == HorizontalAlignment.None) return;
                h.RemoveAllChildren();
                h.AppendChild(new DW.HorizontalAlignment(Camel(value.ToString())));
            }
        }

        public VerticalAlignment VerticalAlignment
        {
            get => ParseEnum(Anchor?.VerticalPosition?.GetFirstChild<DW.VerticalAlignment>()?.Text, Anchor == null ? VerticalAlignment.Inline : VerticalAlignment.None);
            set
            {
                var v = Anchor?.VerticalPosition;
                if (v == null || value == VerticalAlignment.None || value == VerticalAlignment.Inline) return;
                v.RemoveAllChildren();
                v.AppendChild(new DW.VerticalAlignment(Camel(value.ToString())));
            }
        }

        /// <summary>
        /// This property can only be read in this stub, unlike in Aspose.Words, where WrapType can
        /// also be set.
        /// </summary>
        public WrapType WrapType
        {
            get
            {
                var a = Anchor;
                if (a == null) return WrapType.Inline;
                if (a.GetFirstChild<DW.WrapSquare>() != null) return WrapType.Square;
                if (a.GetFirstChild<DW.WrapTight>() != null) return WrapType.Tight;
                if (a.GetFirstChild<DW.WrapThrough>() != null) return WrapType.Through;
                if (a.GetFirstChild<DW.WrapTopBottom>() != null) return WrapType.TopBottom;
                return WrapType.None;
            }
        }

        public WrapSide WrapSide
        {
            get
            {
                var text = Anchor?.Elements().FirstOrDefault(e => e.LocalName.StartsWith("wrap"))?.GetAttributes().FirstOrDefault(x => x.LocalName == "wrapText").Value;
                switch (text)
                {
                    case "left": return WrapSide.Left;
                    case "right": return WrapSide.Right;
                    case "largest": return WrapSide.Largest;
                    default: return WrapSide.Both;
                }
            }
            set
            {
                var wrap = Anchor?.Elements().FirstOrDefault(e => e.LocalName == "wrapSquare" || e.LocalName == "wrapTight" || e.LocalName == "wrapThrough");
                wrap?.SetAttribute(new OpenXmlAttribute("wrapText", "", value == WrapSide.Both ? "bothSides" : Camel(value.ToString())));
            }
        }

        public bool AspectRatioLocked
        {
            get => Element.Descendants<A.GraphicFrameLocks>().FirstOrDefault()?.NoChangeAspect?.Value ?? false;
            set { foreach (var l in Element.Descendants<A.GraphicFrameLocks>()) l.NoChangeAspect = value; }
        }

        internal void SetBlip(string relationshipId)
        {
            var blip = Blip;
            if (blip == null) throw new InvalidOperationException("The shape holds no picture.");
            blip.Embed = relationshipId;
        }

        private static string Camel(string s) => char.ToLowerInvariant(s[0]) + s.Substring(1);

        private static T ParseEnum<T>(string text, T fallback) where T : struct
            => !string.IsNullOrEmpty(text) && Enum.TryParse(text, true, out T v) ? v : fallback;

        // ---- building new pictures (DocumentBuilder.InsertImage) ----

        private const string Ns = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" "
            + "xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" "
            + "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" "
            + "xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" "
            + "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";

        private static string Graphic(string relId, long cx, long cy, int id) =>
            "<wp:cNvGraphicFramePr><a:graphicFrameLocks noChangeAspect=\"1\"/></wp:cNvGraphicFramePr>"
            + "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic>"
            + "<pic:nvPicPr><pic:cNvPr id=\"" + id + "\" name=\"Picture " + id + "\"/><pic:cNvPicPr/></pic:nvPicPr>"
            + "<pic:blipFill><a:blip r:embed=\"" + relId + "\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
            + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"" + cx + "\" cy=\"" + cy + "\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr>"
            + "</pic:pic></a:graphicData></a:graphic>";

        internal static Shape NewInline(Document doc, string relId, double widthPt, double heightPt)
        {
            long cx = (long)Math.Round(widthPt * EmuPerPoint), cy = (long)Math.Round(heightPt * EmuPerPoint);
            int id = doc.NextShapeId();
            var xml = "<w:r " + Ns + "><w:drawing><wp:inline distT=\"0\" distB=\"0\" distL=\"0\" distR=\"0\">"
                + "<wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/><wp:effectExtent l=\"0\" t=\"0\" r=\"0\" b=\"0\"/>"
                + "<wp:docPr id=\"" + id + "\" name=\"Picture " + id + "\"/>"
                + Graphic(relId, cx, cy, id) + "</wp:inline></w:drawing></w:r>";
            return new Shape(doc, new W.Run(xml));
        }

        internal static Shape NewAnchor(Document doc, string relId, RelativeHorizontalPosition horzPos, double left, RelativeVerticalPosition vertPos, double top, double widthPt, double heightPt, WrapType wrapType)
        {
            long cx = (long)Math.Round(widthPt * EmuPerPoint), cy = (long)Math.Round(heightPt * EmuPerPoint);
            int id = doc.NextShapeId();
            string wrap;
            const string polygon = "<wp:wrapPolygon edited=\"0\"><wp:start x=\"0\" y=\"0\"/><wp:lineTo x=\"0\" y=\"21600\"/><wp:lineTo x=\"21600\" y=\"21600\"/><wp:lineTo x=\"21600\" y=\"0\"/><wp:lineTo x=\"0\" y=\"0\"/></wp:wrapPolygon>";
            switch (wrapType)
            {
                case WrapType.Square: wrap = "<wp:wrapSquare wrapText=\"bothSides\"/>"; break;
                case WrapType.Tight: wrap = "<wp:wrapTight wrapText=\"bothSides\">" + polygon + "</wp:wrapTight>"; break;
                case WrapType.Through: wrap = "<wp:wrapThrough wrapText=\"bothSides\">" + polygon + "</wp:wrapThrough>"; break;
                case WrapType.TopBottom: wrap = "<wp:wrapTopAndBottom/>"; break;
                default: wrap = "<wp:wrapNone/>"; break;
            }
            var xml = "<w:r " + Ns + "><w:drawing><wp:anchor distT=\"0\" distB=\"0\" distL=\"114300\" distR=\"114300\" simplePos=\"0\" relativeHeight=\"" + (251658240 + id) + "\" behindDoc=\"" + (wrapType == WrapType.None ? "0" : "0") + "\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\">"
                + "<wp:simplePos x=\"0\" y=\"0\"/>"
                + "<wp:positionH relativeFrom=\"" + Camel(horzPos.ToString()) + "\"><wp:posOffset>" + (long)Math.Round(left * EmuPerPoint) + "</wp:posOffset></wp:positionH>"
                + "<wp:positionV relativeFrom=\"" + Camel(vertPos.ToString()) + "\"><wp:posOffset>" + (long)Math.Round(top * EmuPerPoint) + "</wp:posOffset></wp:positionV>"
                + "<wp:extent cx=\"" + cx + "\" cy=\"" + cy + "\"/><wp:effectExtent l=\"0\" t=\"0\" r=\"0\" b=\"0\"/>"
                + wrap
                + "<wp:docPr id=\"" + id + "\" name=\"Picture " + id + "\"/>"
                + Graphic(relId, cx, cy, id) + "</wp:anchor></w:drawing></w:r>";
            return new Shape(doc, new W.Run(xml));
        }
    }

    public class ImageData
    {
        private readonly Shape shape;
        internal ImageData(Shape shape) { this.shape = shape; }

        /// <summary>Puts the picture into the document (as png) and points the shape at it.</summary>
        public void SetImage(Image image)
        {
            // Only an Image is accepted here; Aspose.Words also has SetImage overloads that take a
            // Stream or a file name.
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                shape.SetBlip(((Document)shape.Document).AddImage(ms.ToArray(), "image/png"));
            }
        }
    }

    internal static class ImageHelper
    {
        internal static string ContentType(string fileName)
        {
            switch (Path.GetExtension(fileName).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": return "image/jpeg";
                case ".gif": return "image/gif";
                case ".bmp": return "image/bmp";
                case ".tif": case ".tiff": return "image/tiff";
                case ".emf": return "image/x-emf";
                case ".wmf": return "image/x-wmf";
                default: return "image/png";
            }
        }
    }
}
