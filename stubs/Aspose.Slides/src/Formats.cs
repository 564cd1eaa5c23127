// Stands in for Aspose.Slides' fill, colour, line and font formats and its enums: each format
// reads and writes the DrawingML properties of the element it belongs to (a:rPr, a:tcPr, a:lnX).
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;

namespace Aspose.Slides
{
    public enum NullableBool { NotDefined = -1, False = 0, True = 1 }
    public enum FillType { NotDefined = -1, NoFill = 0, Solid = 1, Gradient = 2, Pattern = 3, Picture = 4, Group = 5 }
    public enum TextUnderlineType { NotDefined = -1, None = 0, Words = 1, Single = 2, Double = 3 }
    public enum TextAutofitType { NotDefined = -1, None = 0, Normal = 1, Shape = 2 }
    public enum FontAlignment { Default = -1, Automatic = 0, Top = 1, Center = 2, Bottom = 3, Baseline = 4 }
    public enum TextAlignment { NotDefined = -1, Left = 0, Center = 1, Right = 2, Justify = 3, JustifyLow = 4, Distributed = 5 }

    /// <summary>Element helpers: children kept in schema order, points to EMU.</summary>
    internal static class Xml
    {
        internal const double EmuPerPoint = 12700.0;
        internal static long Emu(double points) => (long)Math.Round(points * EmuPerPoint);
        internal static float Points(long? emu) => (float)((emu ?? 0) / EmuPerPoint);

        internal static readonly string[] Fills = { "noFill", "solidFill", "gradFill", "blipFill", "pattFill", "grpFill" };
        internal static readonly string[] RunOrder = { "ln", "noFill", "solidFill", "gradFill", "blipFill", "pattFill", "grpFill", "effectLst", "effectDag", "highlight", "uLnTx", "uLn", "uFillTx", "uFill", "latin", "ea", "cs", "sym", "hlinkClick", "hlinkMouseOver", "rtl", "extLst" };
        internal static readonly string[] CellOrder = { "lnL", "lnR", "lnT", "lnB", "lnTlToBr", "lnBlToTr", "cell3D", "noFill", "solidFill", "gradFill", "blipFill", "pattFill", "grpFill", "headers", "extLst" };
        internal static readonly string[] LineOrder = { "noFill", "solidFill", "gradFill", "pattFill", "prstDash", "custDash", "round", "bevel", "miter", "headEnd", "tailEnd", "extLst" };

        /// <summary>Puts child before the first sibling that the order places after it.</summary>
        internal static T InsertOrdered<T>(OpenXmlCompositeElement parent, T child, string[] order) where T : OpenXmlElement
        {
            int rank = Array.IndexOf(order, child.LocalName);
            var after = parent.ChildElements.FirstOrDefault(c => Array.IndexOf(order, c.LocalName) > rank);
            if (after != null)
                parent.InsertBefore(child, after);
            else
                parent.AppendChild(child);
            return child;
        }

        internal static void RemoveChildren(OpenXmlCompositeElement parent, params string[] names)
        {
            foreach (var c in parent.ChildElements.Where(c => names.Contains(c.LocalName)).ToList())
                c.Remove();
        }

        internal static A.RgbColorModelHex Rgb(Color color)
        {
            var rgb = new A.RgbColorModelHex { Val = $"{color.R:X2}{color.G:X2}{color.B:X2}" };
            if (color.A != 255 && color.A != 0)
                rgb.AppendChild(new A.Alpha { Val = color.A * 100000 / 255 });
            return rgb;
        }

        internal static Color ReadColor(OpenXmlElement holder)
        {
            var rgb = holder?.GetFirstChild<A.RgbColorModelHex>();
            if (rgb?.Val?.Value == null)
                return Color.Empty;
            int v = Convert.ToInt32(rgb.Val.Value, 16);
            int alpha = rgb.GetFirstChild<A.Alpha>()?.Val?.Value * 255 / 100000 ?? 255;
            return Color.FromArgb(alpha, (v >> 16) & 0xFF, (v >> 8) & 0xFF, v & 0xFF);
        }

        /// <summary>One wrapper per element, so the same shape or slide is always the same object.</summary>
        private static readonly ConditionalWeakTable<object, object> wrappers = new ConditionalWeakTable<object, object>();

        internal static T Wrap<T>(object key, Func<T> create) where T : class
            => (T)wrappers.GetValue(key, k => create());

        internal static void Forget(object key) => wrappers.Remove(key);
    }

    public class ColorFormat
    {
        private readonly Action changed;
        private Color color;
        internal ColorFormat(Color color, Action changed) { this.color = color; this.changed = changed; }

        public Color Color
        {
            get => color;
            set { color = value; changed(); }
        }
    }

    public class PatternFormat
    {
        internal PatternFormat(Color fore, Color back, Action changed)
        {
            ForeColor = new ColorFormat(fore, changed);
            BackColor = new ColorFormat(back, changed);
        }
        public ColorFormat ForeColor { get; }
        public ColorFormat BackColor { get; }
    }

    /// <summary>
    /// The fill of a run, cell or line: the values are kept here and the fill element of the
    /// current FillType is written into the owner on every change.
    /// </summary>
    public class FillFormat
    {
        private readonly OpenXmlCompositeElement owner;
        private readonly string[] order;
        private FillType fillType;

        private FillFormat(OpenXmlCompositeElement owner, string[] order)
        {
            this.owner = owner;
            this.order = order;
            var current = owner.ChildElements.FirstOrDefault(c => Xml.Fills.Contains(c.LocalName));
            switch (current?.LocalName)
            {
                case "noFill": fillType = FillType.NoFill; break;
                case "solidFill": fillType = FillType.Solid; break;
                case "gradFill": fillType = FillType.Gradient; break;
                case "blipFill": fillType = FillType.Picture; break;
                case "pattFill": fillType = FillType.Pattern; break;
                case "grpFill": fillType = FillType.Group; break;
                default: fillType = FillType.NotDefined; break;
            }
            SolidFillColor = new ColorFormat(fillType == FillType.Solid ? Xml.ReadColor(current) : Color.Empty, Write);
            PatternFormat = new PatternFormat(Xml.ReadColor(current?.GetFirstChild<A.ForegroundColor>()), Xml.ReadColor(current?.GetFirstChild<A.BackgroundColor>()), Write);
        }

        internal static FillFormat Of(OpenXmlCompositeElement owner, string[] order)
            => Xml.Wrap(owner, () => new FillFormat(owner, order));

        public FillType FillType
        {
            get => fillType;
            set { fillType = value; Write(); }
        }

        public ColorFormat SolidFillColor { get; }
        public PatternFormat PatternFormat { get; }

        private void Write()
        {
            OpenXmlElement fill;
            switch (fillType)
            {
                case FillType.NoFill:
                    fill = new A.NoFill();
                    break;
                case FillType.Solid:
                    fill = new A.SolidFill(Xml.Rgb(SolidFillColor.Color));
                    break;
                case FillType.Pattern:
                    fill = new A.PatternFill(new A.ForegroundColor(Xml.Rgb(PatternFormat.ForeColor.Color)), new A.BackgroundColor(Xml.Rgb(PatternFormat.BackColor.Color))) { Preset = A.PresetPatternValues.Percent50 };
                    break;
                case FillType.NotDefined:
                    Xml.RemoveChildren(owner, Xml.Fills);
                    return;
                default:
                    return;
            }
            Xml.RemoveChildren(owner, Xml.Fills);
            Xml.InsertOrdered(owner, fill, order);
        }
    }

    /// <summary>A cell border (a:lnL, a:lnR, a:lnT, a:lnB): width in points and its fill.</summary>
    public class LineFormat
    {
        private readonly A.LinePropertiesType line;
        internal LineFormat(A.LinePropertiesType line) { this.line = line; }

        public double Width
        {
            get => Xml.Points(line.Width?.Value);
            set => line.Width = (int)Xml.Emu(value);
        }

        public FillFormat FillFormat => FillFormat.Of(line, Xml.LineOrder);
    }

    public class FontData
    {
        public FontData(string fontName) { FontName = fontName; }
        public string FontName { get; }
    }

    /// <summary>The character properties (a:rPr) of a portion.</summary>
    public class PortionFormat
    {
        private readonly OpenXmlCompositeElement run;
        internal PortionFormat(OpenXmlCompositeElement run) { this.run = run; }

        private A.RunProperties Props
        {
            get
            {
                var rPr = run.GetFirstChild<A.RunProperties>();
                if (rPr == null)
                    rPr = run.InsertAt(new A.RunProperties(), 0);
                return rPr;
            }
        }

        private static NullableBool Get(BooleanValue v) => v == null ? NullableBool.NotDefined : v.Value ? NullableBool.True : NullableBool.False;
        private static BooleanValue Set(NullableBool v) => v == NullableBool.NotDefined ? null : new BooleanValue(v == NullableBool.True);

        public NullableBool FontBold { get => Get(Props.Bold); set => Props.Bold = Set(value); }
        public NullableBool FontItalic { get => Get(Props.Italic); set => Props.Italic = Set(value); }

        public TextUnderlineType FontUnderline
        {
            get
            {
                var u = Props.Underline;
                if (u == null) return TextUnderlineType.NotDefined;
                if (u.Value == A.TextUnderlineValues.None) return TextUnderlineType.None;
                if (u.Value == A.TextUnderlineValues.Double) return TextUnderlineType.Double;
                if (u.Value == A.TextUnderlineValues.Words) return TextUnderlineType.Words;
                return TextUnderlineType.Single;
            }
            set
            {
                switch (value)
                {
                    case TextUnderlineType.None: Props.Underline = A.TextUnderlineValues.None; break;
                    case TextUnderlineType.Single: Props.Underline = A.TextUnderlineValues.Single; break;
                    case TextUnderlineType.Double: Props.Underline = A.TextUnderlineValues.Double; break;
                    case TextUnderlineType.Words: Props.Underline = A.TextUnderlineValues.Words; break;
                    default: Props.Underline = null; break;
                }
            }
        }

        /// <summary>Font size in points (a:rPr/@sz holds hundredths).</summary>
        public float FontHeight
        {
            get => Props.FontSize == null ? float.NaN : Props.FontSize.Value / 100f;
            set => Props.FontSize = (int)Math.Round(value * 100);
        }

        public FontData LatinFont
        {
            get { var l = Props.GetFirstChild<A.LatinFont>(); return l == null ? null : new FontData(l.Typeface); }
            set
            {
                Xml.RemoveChildren(Props, "latin");
                if (value != null)
                    Xml.InsertOrdered(Props, new A.LatinFont { Typeface = value.FontName }, Xml.RunOrder);
            }
        }

        public FillFormat FillFormat => FillFormat.Of(Props, Xml.RunOrder);
    }

    /// <summary>The paragraph properties (a:pPr) the app sets: horizontal and font alignment.</summary>
    public class ParagraphFormat
    {
        private readonly A.Paragraph paragraph;
        internal ParagraphFormat(A.Paragraph paragraph) { this.paragraph = paragraph; }

        private A.ParagraphProperties Props
            => paragraph.ParagraphProperties ?? paragraph.InsertAt(new A.ParagraphProperties(), 0);

        public TextAlignment Alignment
        {
            get
            {
                var a = paragraph.ParagraphProperties?.Alignment;
                if (a == null) return TextAlignment.NotDefined;
                if (a.Value == A.TextAlignmentTypeValues.Center) return TextAlignment.Center;
                if (a.Value == A.TextAlignmentTypeValues.Right) return TextAlignment.Right;
                if (a.Value == A.TextAlignmentTypeValues.Justified) return TextAlignment.Justify;
                if (a.Value == A.TextAlignmentTypeValues.Distributed) return TextAlignment.Distributed;
                if (a.Value == A.TextAlignmentTypeValues.JustifiedLow) return TextAlignment.JustifyLow;
                return TextAlignment.Left;
            }
            set
            {
                switch (value)
                {
                    case TextAlignment.Left: Props.Alignment = A.TextAlignmentTypeValues.Left; break;
                    case TextAlignment.Center: Props.Alignment = A.TextAlignmentTypeValues.Center; break;
                    case TextAlignment.Right: Props.Alignment = A.TextAlignmentTypeValues.Right; break;
                    case TextAlignment.Justify: Props.Alignment = A.TextAlignmentTypeValues.Justified; break;
                    case TextAlignment.JustifyLow: Props.Alignment = A.TextAlignmentTypeValues.JustifiedLow; break;
                    case TextAlignment.Distributed: Props.Alignment = A.TextAlignmentTypeValues.Distributed; break;
                    default: Props.Alignment = null; break;
                }
            }
        }

        public FontAlignment FontAlignment
        {
            get
            {
                var a = paragraph.ParagraphProperties?.FontAlignment;
                if (a == null) return FontAlignment.Default;
                if (a.Value == A.TextFontAlignmentValues.Top) return FontAlignment.Top;
                if (a.Value == A.TextFontAlignmentValues.Center) return FontAlignment.Center;
                if (a.Value == A.TextFontAlignmentValues.Bottom) return FontAlignment.Bottom;
                if (a.Value == A.TextFontAlignmentValues.Baseline) return FontAlignment.Baseline;
                return FontAlignment.Automatic;
            }
            set
            {
                switch (value)
                {
                    case FontAlignment.Automatic: Props.FontAlignment = A.TextFontAlignmentValues.Automatic; break;
                    case FontAlignment.Top: Props.FontAlignment = A.TextFontAlignmentValues.Top; break;
                    case FontAlignment.Center: Props.FontAlignment = A.TextFontAlignmentValues.Center; break;
                    case FontAlignment.Bottom: Props.FontAlignment = A.TextFontAlignmentValues.Bottom; break;
                    case FontAlignment.Baseline: Props.FontAlignment = A.TextFontAlignmentValues.Baseline; break;
                    default: Props.FontAlignment = null; break;
                }
            }
        }
    }
}
