// Stands in for Aspose.Slides' shapes: one wrapper per PresentationML shape element of a slide's
// shape tree (p:sp AutoShape, p:pic PictureFrame, p:grpSp GroupShape, p:graphicFrame Table or
// Chart), with position and size in points, alternative text and placeholder kind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public enum PlaceholderType
    {
        Title, Body, CenteredTitle, Subtitle, DateAndTime, SlideNumber, Footer, Header, Object,
        Chart, Table, ClipArt, Diagram, Media, SlideImage, Picture
    }

    public interface IShape
    {
        float X { get; set; }
        float Y { get; set; }
        float Width { get; set; }
        float Height { get; set; }
        string AlternativeText { get; }
    }

    public class Placeholder
    {
        internal Placeholder(PlaceholderType type) { Type = type; }
        public PlaceholderType Type { get; }
    }

    public class Shape : IShape
    {
        internal readonly OpenXmlCompositeElement Element;
        private readonly Slide slide;

        internal Shape(OpenXmlCompositeElement element, Slide slide)
        {
            Element = element;
            this.slide = slide;
        }

        internal static Shape Of(OpenXmlCompositeElement e, Slide slide)
            => Xml.Wrap(e, () =>
            {
                switch (e)
                {
                    case P.Shape _: return new AutoShape(e, slide);
                    case P.Picture _: return new PictureFrame(e, slide);
                    case P.GroupShape _: return new GroupShape(e, slide);
                    case P.GraphicFrame _ when e.Descendants<A.Table>().Any(): return new Table(e, slide);
                    case P.GraphicFrame _ when e.Descendants<C.ChartReference>().Any(): return new Charts.Chart(e, slide);
                    default: return new Shape(e, slide);
                }
            });

        internal static bool IsShape(OpenXmlElement e)
            => e is P.Shape || e is P.Picture || e is P.GroupShape || e is P.GraphicFrame || e is P.ConnectionShape;

        public ISlide Slide => slide;
        public Presentation Presentation => slide.Presentation;

        private OpenXmlCompositeElement NonVisual => (OpenXmlCompositeElement)Element.FirstChild;

        /// <summary>
        /// Alternative text can only be read in this stub, unlike Aspose.Slides, where it can also
        /// be set.
        /// </summary>
        public string AlternativeText => NonVisual.GetFirstChild<P.NonVisualDrawingProperties>()?.Description?.Value ?? "";

        public Placeholder Placeholder
        {
            get
            {
                var ph = NonVisual.GetFirstChild<P.ApplicationNonVisualDrawingProperties>()?.PlaceholderShape;
                if (ph == null)
                    return null;
                return new Placeholder(PlaceholderTypeOf(ph.Type?.InnerText));
            }
        }

        private static PlaceholderType PlaceholderTypeOf(string type)
        {
            switch (type)
            {
                case "title": return PlaceholderType.Title;
                case "body": return PlaceholderType.Body;
                case "ctrTitle": return PlaceholderType.CenteredTitle;
                case "subTitle": return PlaceholderType.Subtitle;
                case "dt": return PlaceholderType.DateAndTime;
                case "sldNum": return PlaceholderType.SlideNumber;
                case "ftr": return PlaceholderType.Footer;
                case "hdr": return PlaceholderType.Header;
                case "chart": return PlaceholderType.Chart;
                case "tbl": return PlaceholderType.Table;
                case "clipArt": return PlaceholderType.ClipArt;
                case "dgm": return PlaceholderType.Diagram;
                case "media": return PlaceholderType.Media;
                case "sldImg": return PlaceholderType.SlideImage;
                case "pic": return PlaceholderType.Picture;
                default: return PlaceholderType.Object;
            }
        }

        /// <summary>a:xfrm of the shape properties, p:xfrm of a graphic frame.</summary>
        private OpenXmlCompositeElement Transform(bool create)
        {
            if (Element is P.GraphicFrame frame)
            {
                if (frame.Transform == null && create)
                    frame.Transform = new P.Transform(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = 0, Cy = 0 });
                return frame.Transform;
            }
            var props = (OpenXmlCompositeElement)Element.ChildElements.FirstOrDefault(c => c.LocalName == "spPr" || c.LocalName == "grpSpPr");
            var xfrm = (OpenXmlCompositeElement)props?.ChildElements.FirstOrDefault(c => c.LocalName == "xfrm");
            if (xfrm == null && create && props != null)
            {
                xfrm = Element is P.GroupShape ? (OpenXmlCompositeElement)new A.TransformGroup() : new A.Transform2D();
                xfrm.Append(new A.Offset { X = 0, Y = 0 }, new A.Extents { Cx = 0, Cy = 0 });
                props.InsertAt(xfrm, 0);
            }
            return xfrm;
        }

        private A.Offset Offset(bool create) => Transform(create)?.GetFirstChild<A.Offset>();
        private A.Extents Extents(bool create) => Transform(create)?.GetFirstChild<A.Extents>();

        public float X { get => Xml.Points(Offset(false)?.X); set => Offset(true).X = Xml.Emu(value); }
        public float Y { get => Xml.Points(Offset(false)?.Y); set => Offset(true).Y = Xml.Emu(value); }
        public float Width { get => Xml.Points(Extents(false)?.Cx); set => Extents(true).Cx = Xml.Emu(value); }
        public float Height { get => Xml.Points(Extents(false)?.Cy); set => Extents(true).Cy = Xml.Emu(value); }
    }

    public class AutoShape : Shape
    {
        internal AutoShape(OpenXmlCompositeElement element, Slide slide) : base(element, slide) { }

        /// <summary>Null when the shape has no text body.</summary>
        public TextFrame TextFrame => TextFrame.Of(Element.GetFirstChild<P.TextBody>());
    }

    public class GroupShape : Shape
    {
        internal GroupShape(OpenXmlCompositeElement element, Slide slide) : base(element, slide) { }
        public IShapeCollection Shapes => new ShapeCollection(Element, (Slide)Slide);
    }

    public class ShapeLock
    {
        private readonly P.Picture picture;
        internal ShapeLock(P.Picture picture) { this.picture = picture; }

        private A.PictureLocks Locks
        {
            get
            {
                var nv = picture.NonVisualPictureProperties.NonVisualPictureDrawingProperties;
                return nv.PictureLocks ?? (nv.PictureLocks = new A.PictureLocks());
            }
        }

        public bool SizeLocked { get => Locks.NoResize?.Value ?? false; set => Locks.NoResize = value; }
        public bool AspectRatioLocked { get => Locks.NoChangeAspect?.Value ?? false; set => Locks.NoChangeAspect = value; }
    }

    public interface IPPImage { }

    /// <summary>An image added to the presentation: kept as PNG until a picture shows it.</summary>
    public class PPImage : IPPImage
    {
        internal readonly byte[] Png;
        internal PPImage(byte[] png) { Png = png; }
    }

    public class ImageCollection
    {
        /// <summary>
        /// The collection keeps nothing in this stub and only turns the image into PNG bytes,
        /// whereas Aspose.Slides adds the image to the presentation's image collection.
        /// </summary>
        public IPPImage AddImage(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                return new PPImage(ms.ToArray());
            }
        }
    }

    /// <summary>The picture of a picture frame: setting the image stores it in the slide and points the blip at it.</summary>
    public class SlidesPicture
    {
        private readonly PictureFrame frame;
        internal SlidesPicture(PictureFrame frame) { this.frame = frame; }

        public IPPImage Image
        {
            // Reading the image gives null in this stub, unlike Aspose.Slides, which returns the
            // picture's image.
            get => null;
            set
            {
                var slidePart = ((Slide)frame.Slide).Part;
                var part = slidePart.AddImagePart(ImagePartType.Png);
                using (var ms = new MemoryStream(((PPImage)value).Png))
                    part.FeedData(ms);
                var pic = (P.Picture)frame.Element;
                var blip = pic.BlipFill.Blip ?? (pic.BlipFill.Blip = new A.Blip());
                blip.Embed = slidePart.GetIdOfPart(part);
            }
        }
    }

    public class PictureFillFormat
    {
        internal PictureFillFormat(PictureFrame frame) { Picture = new SlidesPicture(frame); }
        public SlidesPicture Picture { get; }
    }

    public class PictureFrame : Shape
    {
        internal PictureFrame(OpenXmlCompositeElement element, Slide slide) : base(element, slide) { }

        public ShapeLock ShapeLock => new ShapeLock((P.Picture)Element);
        public PictureFillFormat PictureFormat => new PictureFillFormat(this);
    }

    public interface IShapeCollection : IEnumerable<IShape>
    {
        int Count { get; }
        IShape this[int index] { get; }
        int IndexOf(IShape shape);
        void Remove(IShape shape);
        ITable AddTable(float x, float y, double[] columnWidth, double[] rowHeight);
    }

    /// <summary>The shapes of a slide's shape tree or of a group, in document order.</summary>
    public class ShapeCollection : IShapeCollection
    {
        private readonly OpenXmlCompositeElement tree;
        private readonly Slide slide;

        internal ShapeCollection(OpenXmlCompositeElement tree, Slide slide)
        {
            this.tree = tree;
            this.slide = slide;
        }

        private List<IShape> Items
            => tree.ChildElements.Where(Shape.IsShape).Select(e => (IShape)Shape.Of((OpenXmlCompositeElement)e, slide)).ToList();

        public int Count => Items.Count;
        public IShape this[int index] => Items[index];
        public int IndexOf(IShape shape) => Items.IndexOf(shape);

        public void Remove(IShape shape)
        {
            if (shape is Shape s && s.Element.Parent == tree)
                s.Element.Remove();
        }

        /// <summary>A table of the given column widths and row heights (points), each cell with one empty portion.</summary>
        public ITable AddTable(float x, float y, double[] columnWidth, double[] rowHeight)
        {
            int id = slide.NextShapeId();
            string cell = "<a:tc><a:txBody><a:bodyPr/><a:lstStyle/><a:p><a:r><a:rPr lang=\"en-US\"/><a:t></a:t></a:r></a:p></a:txBody><a:tcPr/></a:tc>";
            string grid = string.Concat(columnWidth.Select(w => $"<a:gridCol w=\"{Xml.Emu(w)}\"/>"));
            string rows = string.Concat(rowHeight.Select(h => $"<a:tr h=\"{Xml.Emu(h)}\">" + string.Concat(Enumerable.Repeat(cell, columnWidth.Length)) + "</a:tr>"));
            string xml =
                "<p:graphicFrame xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\">" +
                $"<p:nvGraphicFramePr><p:cNvPr id=\"{id}\" name=\"Table {id}\"/><p:cNvGraphicFramePr><a:graphicFrameLocks noGrp=\"1\"/></p:cNvGraphicFramePr><p:nvPr/></p:nvGraphicFramePr>" +
                $"<p:xfrm><a:off x=\"{Xml.Emu(x)}\" y=\"{Xml.Emu(y)}\"/><a:ext cx=\"{Xml.Emu(columnWidth.Sum())}\" cy=\"{Xml.Emu(rowHeight.Sum())}\"/></p:xfrm>" +
                "<a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/table\"><a:tbl><a:tblPr firstRow=\"1\" bandRow=\"1\"/>" +
                $"<a:tblGrid>{grid}</a:tblGrid>{rows}</a:tbl></a:graphicData></a:graphic></p:graphicFrame>";
            var frame = new P.GraphicFrame(xml);
            var ext = tree.ChildElements.FirstOrDefault(c => c.LocalName == "extLst");
            if (ext != null) tree.InsertBefore(frame, ext); else tree.AppendChild(frame);
            return (ITable)Shape.Of(frame, slide);
        }

        public IEnumerator<IShape> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
