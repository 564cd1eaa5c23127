// Stands in for DevExpress XtraPrinting's brick layer (DevExpress.XtraPrinting, .BrickExporters,
// .Emf, .Native; DevExpress.Utils.DXColor; DevExpress.Data.Utils.ImageTool): the printed pieces of
// controls, the exporters that draw a brick's image, the graphics they draw on, and the image export
// of a built report through System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using DevExpress.XtraPrinting.BrickExporters;
using DevExpress.XtraPrinting.Emf;
using DevExpress.XtraReports.UI;

namespace DevExpress.Utils
{
    public static class DXColor
    {
        public static readonly Color Empty = Color.Empty;
    }
}

namespace DevExpress.Data.Utils
{
    public static class ImageTool
    {
        /// <summary>Where an image of imageSize is drawn inside clientRect for the size mode.</summary>
        public static RectangleF CalculateImageRect(RectangleF clientRect, SizeF imageSize, XtraPrinting.ImageSizeMode sizeMode)
        {
            switch (sizeMode)
            {
                case XtraPrinting.ImageSizeMode.StretchImage:
                case XtraPrinting.ImageSizeMode.Tile:
                    return clientRect;
                case XtraPrinting.ImageSizeMode.ZoomImage:
                    return Center(clientRect, Scale(imageSize, clientRect.Size, true));
                case XtraPrinting.ImageSizeMode.Squeeze:
                    return Center(clientRect, Scale(imageSize, clientRect.Size, false));
                case XtraPrinting.ImageSizeMode.CenterImage:
                    return Center(clientRect, imageSize);
                default:
                    return new RectangleF(clientRect.Location, imageSize);
            }
        }

        private static SizeF Scale(SizeF size, SizeF bounds, bool enlarge)
        {
            if (size.Width <= 0 || size.Height <= 0)
                return SizeF.Empty;
            var factor = Math.Min(bounds.Width / size.Width, bounds.Height / size.Height);
            if (!enlarge && factor > 1)
                factor = 1;
            return new SizeF(size.Width * factor, size.Height * factor);
        }

        private static RectangleF Center(RectangleF rect, SizeF size)
        {
            return new RectangleF(rect.X + (rect.Width - size.Width) / 2, rect.Y + (rect.Height - size.Height) / 2, size.Width, size.Height);
        }
    }
}

namespace DevExpress.XtraPrinting
{
    public class BrickGraphics
    {
        public Color PageBackColor { get; set; } = Color.White;
    }

    public class PrintingSystemBase
    {
        public BrickGraphics Graph { get; } = new BrickGraphics();
    }

    /// <summary>The printed piece of a control.</summary>
    public class VisualBrick
    {
        public VisualBrick(XRControl control)
        {
            Control = control;
        }

        public XRControl Control { get; }

        public Color BackColor { get; set; } = Color.Transparent;

        /// <summary>The exporter named by the brick type's BrickExporterAttribute, else the default one.</summary>
        internal BrickExporter CreateExporter()
        {
            var attribute = (BrickExporterAttribute)Attribute.GetCustomAttribute(GetType(), typeof(BrickExporterAttribute), true);
            var exporter = attribute != null ? (BrickExporter)Activator.CreateInstance(attribute.ExporterType)
                : this is ImageBrick ? new ImageBrickExporter() : new BrickExporter();
            exporter.Brick = this;
            return exporter;
        }
    }

    public class ImageBrick : VisualBrick
    {
        public ImageBrick(XRControl control) : base(control)
        {
            var picture = control as XRPictureBox;
            if (picture != null)
            {
                Image = picture.Image;
                SizeMode = picture.Sizing;
            }
        }

        public Image Image { get; set; }

        public ImageSizeMode SizeMode { get; set; } = ImageSizeMode.Normal;
    }
}

namespace DevExpress.XtraPrinting.Native
{
    public static class PSNativeMethods
    {
        /// <summary>A background colour that can be drawn: transparent becomes empty.</summary>
        public static Color ValidateBackgrColor(Color color)
        {
            return color.A == 0 ? Color.Empty : color;
        }
    }
}

namespace DevExpress.XtraPrinting.BrickExporters
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class BrickExporterAttribute : Attribute
    {
        public BrickExporterAttribute(Type exporterType)
        {
            ExporterType = exporterType;
        }

        public Type ExporterType { get; }
    }

    public class BrickExporter
    {
        public VisualBrick Brick { get; internal set; }

        /// <summary>Draws the brick's content into clientRect.</summary>
        public void Draw(IGraphics gr, RectangleF clientRect)
        {
            // Only the client content is drawn, and no back colour or border of the brick is drawn
            // around it here.
            DrawClientContent(gr, clientRect);
        }

        protected virtual void DrawClientContent(IGraphics gr, RectangleF clientRect)
        {
        }
    }

    public class ImageBrickExporter : BrickExporter
    {
        protected ImageBrick ImageBrick
        {
            get { return (ImageBrick)Brick; }
        }

        protected Image Image
        {
            get { return ImageBrick.Image; }
        }

        protected ImageSizeMode SizeMode
        {
            get { return ImageBrick.SizeMode; }
        }

        /// <summary>The image's size in the units of gr (points: 72 per inch, images at 96 dpi).</summary>
        protected SizeF GetResolutionImageSize(IGraphics gr)
        {
            // gr is not read. The size is always in points at the image's own dpi, or 96 when it
            // reports none, whatever unit gr draws in: a 192-pixel-wide image at 96 dpi gives 144
            // points.
            var image = ImageBrick.Image;
            if (image == null)
                return SizeF.Empty;
            var dpiX = image.HorizontalResolution > 0 ? image.HorizontalResolution : 96f;
            var dpiY = image.VerticalResolution > 0 ? image.VerticalResolution : 96f;
            return new SizeF(image.Width * 72f / dpiX, image.Height * 72f / dpiY);
        }

        protected override void DrawClientContent(IGraphics gr, RectangleF clientRect)
        {
            var image = ImageBrick.Image;
            if (image == null)
                return;
            var rect = Data.Utils.ImageTool.CalculateImageRect(clientRect, GetResolutionImageSize(gr), SizeMode);
            gr.DrawImage(image, rect, ImageBrick.BackColor);
        }
    }
}

namespace DevExpress.XtraPrinting.Emf
{
    /// <summary>A surface bricks draw on.</summary>
    public interface IGraphics
    {
        PrintingSystemBase PrintingSystem { get; }
        void DrawImage(Image image, RectangleF rect, Color backColor);
    }

    /// <summary>Drawing on a System.Drawing surface.</summary>
    public class GdiGraphics : IGraphics
    {
        private readonly Graphics graphics;

        public GdiGraphics(Graphics graphics, PrintingSystemBase printingSystem)
        {
            this.graphics = graphics;
            PrintingSystem = printingSystem;
        }

        public PrintingSystemBase PrintingSystem { get; }

        public void DrawImage(Image image, RectangleF rect, Color backColor)
        {
            if (!backColor.IsEmpty && backColor.A > 0)
                using (var brush = new SolidBrush(backColor))
                    graphics.FillRectangle(brush, rect);
            graphics.DrawImage(image, rect);
        }
    }

    /// <summary>Writes a built report as one image of its text lines and pictures.</summary>
    internal static class ImageRenderer
    {
        public static void Write(ReportDocument document, string path, ImageExportOptions options, Watermark watermark)
        {
            // The report is drawn as a grid of its rows' text in one sans-serif font with its
            // images stacked below, not by its controls' positions, fonts or colours.
            float scale = options.Resolution / 96f;
            using (var font = new Font(FontFamily.GenericSansSerif, 10f * scale, GraphicsUnit.Pixel))
            using (var probe = new Bitmap(1, 1))
            using (var measure = Graphics.FromImage(probe))
            {
                int columns = document.Rows.Count == 0 ? 0 : document.Rows.Max(r => r.Length);
                var widths = Enumerable.Range(0, columns)
                    .Select(c => document.Rows.Where(r => r.Length > c).Max(r => measure.MeasureString(r[c].Text, font).Width))
                    .ToArray();
                float margin = 20 * scale, gap = 8 * scale, lineHeight = font.GetHeight(measure) + 2 * scale;
                float width = Math.Max(200 * scale, margin * 2 + widths.Sum() + gap * Math.Max(0, columns - 1));
                float height = margin * 2 + lineHeight * document.Rows.Count + document.Images.Sum(i => i.Height * scale + lineHeight);
                width = Math.Max(width, document.Images.Select(i => i.Width * scale + 2 * margin).DefaultIfEmpty(0).Max());

                using (var bitmap = new Bitmap((int)Math.Ceiling(width), (int)Math.Ceiling(Math.Max(height, 50 * scale))))
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    bitmap.SetResolution(options.Resolution, options.Resolution);
                    graphics.Clear(Color.White);
                    var surface = new GdiGraphics(graphics, new PrintingSystemBase());
                    if (watermark?.Image != null)
                        surface.DrawImage(watermark.Image, Data.Utils.ImageTool.CalculateImageRect(new RectangleF(0, 0, bitmap.Width, bitmap.Height), watermark.Image.Size, ImageSizeMode.ZoomImage), Color.Empty);

                    float y = margin;
                    foreach (var row in document.Rows)
                    {
                        float x = margin;
                        for (int c = 0; c < row.Length; c++)
                        {
                            graphics.DrawString(row[c].Text, font, Brushes.Black, x, y);
                            x += widths[c] + gap;
                        }
                        y += lineHeight;
                    }
                    foreach (var image in document.Images)
                    {
                        surface.DrawImage(image, new RectangleF(margin, y, image.Width * scale, image.Height * scale), Color.Empty);
                        y += image.Height * scale + lineHeight;
                    }
                    bitmap.Save(path, options.Format ?? ImageFormat.Png);
                }
            }
        }
    }
}
