// Stands in for Aspose.Cells.Style, Font, Border, BorderCollection and StyleFlag (a paid spreadsheet
// library): a detached cell format that is read from and written to ClosedXML styles.
using System;
using System.Collections.Generic;
using System.Drawing;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public class Font
    {
        public string Name { get; set; } = "Calibri";
        public double DoubleSize { get; set; } = 11;
        public int Size { get => (int)Math.Round(DoubleSize); set => DoubleSize = value; }
        public bool IsBold { get; set; }
        public bool IsItalic { get; set; }
        public bool IsStrikeout { get; set; }
        public bool IsSuperscript { get; set; }
        public bool IsSubscript { get; set; }
        public FontUnderlineType Underline { get; set; }
        public Color Color { get; set; } = Color.Black;
        internal Font Clone() => (Font)MemberwiseClone();
    }

    public class Border
    {
        public CellBorderType LineStyle { get; set; }
        public Color Color { get; set; } = Color.Black;
    }

    public class BorderCollection
    {
        readonly Dictionary<BorderType, Border> _b = new Dictionary<BorderType, Border>();
        public Border this[BorderType borderType]
        {
            get
            {
                if (!_b.TryGetValue(borderType, out var b)) _b[borderType] = b = new Border();
                return b;
            }
        }
        public void SetStyle(CellBorderType style) { foreach (BorderType t in new[] { BorderType.LeftBorder, BorderType.RightBorder, BorderType.TopBorder, BorderType.BottomBorder }) this[t].LineStyle = style; }
        public void SetColor(Color color) { foreach (BorderType t in new[] { BorderType.LeftBorder, BorderType.RightBorder, BorderType.TopBorder, BorderType.BottomBorder }) this[t].Color = color; }
        internal BorderCollection Clone()
        {
            var c = new BorderCollection();
            foreach (var kv in _b) c._b[kv.Key] = new Border { LineStyle = kv.Value.LineStyle, Color = kv.Value.Color };
            return c;
        }
    }

    public class Style
    {
        public Font Font { get; private set; } = new Font();
        public BorderCollection Borders { get; private set; } = new BorderCollection();
        /// <summary>Fill colour; Color.Empty when the cell has no fill.</summary>
        public Color ForegroundColor { get; set; } = Color.Empty;
        public Color BackgroundColor { get; set; } = Color.Empty;
        public BackgroundType Pattern { get; set; } = BackgroundType.None;
        /// <summary>Built-in number format id.</summary>
        public int Number { get; set; }
        /// <summary>Custom number format text ("" when none); takes precedence over Number when set.</summary>
        public string Custom { get; set; } = "";
        public TextAlignmentType HorizontalAlignment { get; set; } = TextAlignmentType.General;
        public TextAlignmentType VerticalAlignment { get; set; } = TextAlignmentType.Bottom;
        public bool IsTextWrapped { get; set; }
        public int IndentLevel { get; set; }
        public int RotationAngle { get; set; }
        public bool ShrinkToFit { get; set; }
        public bool IsLocked { get; set; } = true;
        public bool IsFormulaHidden { get; set; }
        public string Name { get; set; }

        public void Copy(Style style)
        {
            var c = style.Clone();
            Font = c.Font; Borders = c.Borders; ForegroundColor = c.ForegroundColor; BackgroundColor = c.BackgroundColor;
            Pattern = c.Pattern; Number = c.Number; Custom = c.Custom; HorizontalAlignment = c.HorizontalAlignment;
            VerticalAlignment = c.VerticalAlignment; IsTextWrapped = c.IsTextWrapped; IndentLevel = c.IndentLevel;
            RotationAngle = c.RotationAngle; ShrinkToFit = c.ShrinkToFit; IsLocked = c.IsLocked; IsFormulaHidden = c.IsFormulaHidden;
        }

        internal Style Clone()
        {
            var s = (Style)MemberwiseClone();
            s.Font = Font.Clone();
            s.Borders = Borders.Clone();
            return s;
        }

        internal static Color ToColor(XLColor c)
        {
            // A colour that cannot be read as RGB here comes back as Color.Empty, so a
            // theme-coloured font, fill or border reads as empty or black, where Aspose.Cells
            // reports the resolved colour. ClosedXML throws for theme colours, and the catch turns
            // that into Color.Empty.
            try { return c == null || !c.HasValue ? Color.Empty : c.Color; }
            catch { return Color.Empty; }
        }

        static XLColor ToXL(Color c) => c.IsEmpty ? XLColor.NoColor : XLColor.FromArgb(c.A, c.R, c.G, c.B);

        internal static Style From(IXLStyle x)
        {
            var s = new Style();
            var f = x.Font;
            s.Font.Name = f.FontName;
            s.Font.DoubleSize = f.FontSize;
            s.Font.IsBold = f.Bold;
            s.Font.IsItalic = f.Italic;
            s.Font.IsStrikeout = f.Strikethrough;
            s.Font.IsSuperscript = f.VerticalAlignment == XLFontVerticalTextAlignmentValues.Superscript;
            s.Font.IsSubscript = f.VerticalAlignment == XLFontVerticalTextAlignmentValues.Subscript;
            s.Font.Underline = f.Underline == XLFontUnderlineValues.Single ? FontUnderlineType.Single
                : f.Underline == XLFontUnderlineValues.Double ? FontUnderlineType.Double
                : f.Underline == XLFontUnderlineValues.SingleAccounting ? FontUnderlineType.Accounting
                : f.Underline == XLFontUnderlineValues.DoubleAccounting ? FontUnderlineType.DoubleAccounting : FontUnderlineType.None;
            var fc = ToColor(f.FontColor);
            s.Font.Color = fc.IsEmpty ? Color.Black : fc;
            if (x.Fill.PatternType != XLFillPatternValues.None)
            {
                // Every pattern other than solid is read as Gray50, whereas Aspose.Cells reports
                // the sheet's own pattern, such as a stripe or Gray25.
                s.Pattern = x.Fill.PatternType == XLFillPatternValues.Solid ? BackgroundType.Solid : BackgroundType.Gray50;
                s.ForegroundColor = ToColor(x.Fill.BackgroundColor);
                s.BackgroundColor = ToColor(x.Fill.PatternColor);
            }
            void B(BorderType t, XLBorderStyleValues st, XLColor c) { s.Borders[t].LineStyle = FromXL(st); s.Borders[t].Color = ToColor(c); }
            // Only the four outer borders are read here and written by ApplyTo. Aspose.Cells also
            // keeps the diagonal borders in its BorderCollection.
            B(BorderType.LeftBorder, x.Border.LeftBorder, x.Border.LeftBorderColor);
            B(BorderType.RightBorder, x.Border.RightBorder, x.Border.RightBorderColor);
            B(BorderType.TopBorder, x.Border.TopBorder, x.Border.TopBorderColor);
            B(BorderType.BottomBorder, x.Border.BottomBorder, x.Border.BottomBorderColor);
            s.Number = x.NumberFormat.NumberFormatId;
            s.Custom = x.NumberFormat.Format ?? "";
            s.HorizontalAlignment = FromXL(x.Alignment.Horizontal);
            s.VerticalAlignment = x.Alignment.Vertical == XLAlignmentVerticalValues.Top ? TextAlignmentType.Top
                : x.Alignment.Vertical == XLAlignmentVerticalValues.Center ? TextAlignmentType.Center
                : x.Alignment.Vertical == XLAlignmentVerticalValues.Justify ? TextAlignmentType.Justify
                : x.Alignment.Vertical == XLAlignmentVerticalValues.Distributed ? TextAlignmentType.Distributed : TextAlignmentType.Bottom;
            s.IsTextWrapped = x.Alignment.WrapText;
            s.IndentLevel = x.Alignment.Indent;
            // The OOXML value is passed on as it is, both here and in ApplyTo, so text turned
            // downward reads 91 to 180, where Aspose.Cells gives -1 to -90. For example, text
            // turned 45 degrees downward reads 135 here and -45 in Aspose.Cells.
            s.RotationAngle = x.Alignment.TextRotation;
            s.ShrinkToFit = x.Alignment.ShrinkToFit;
            s.IsLocked = x.Protection.Locked;
            s.IsFormulaHidden = x.Protection.Hidden;
            return s;
        }

        static CellBorderType FromXL(XLBorderStyleValues v)
        {
            switch (v)
            {
                case XLBorderStyleValues.Thin: return CellBorderType.Thin;
                case XLBorderStyleValues.Medium: return CellBorderType.Medium;
                case XLBorderStyleValues.Thick: return CellBorderType.Thick;
                case XLBorderStyleValues.Dashed: return CellBorderType.Dashed;
                case XLBorderStyleValues.Dotted: return CellBorderType.Dotted;
                case XLBorderStyleValues.Double: return CellBorderType.Double;
                case XLBorderStyleValues.Hair: return CellBorderType.Hair;
                case XLBorderStyleValues.MediumDashed: return CellBorderType.MediumDashed;
                case XLBorderStyleValues.DashDot: return CellBorderType.DashDot;
                case XLBorderStyleValues.MediumDashDot: return CellBorderType.MediumDashDot;
                case XLBorderStyleValues.DashDotDot: return CellBorderType.DashDotDot;
                case XLBorderStyleValues.MediumDashDotDot: return CellBorderType.MediumDashDotDot;
                case XLBorderStyleValues.SlantDashDot: return CellBorderType.SlantedDashDot;
            }
            return CellBorderType.None;
        }

        static XLBorderStyleValues ToXL(CellBorderType v)
        {
            switch (v)
            {
                case CellBorderType.Thin: return XLBorderStyleValues.Thin;
                case CellBorderType.Medium: return XLBorderStyleValues.Medium;
                case CellBorderType.Thick: return XLBorderStyleValues.Thick;
                case CellBorderType.Dashed: return XLBorderStyleValues.Dashed;
                case CellBorderType.Dotted: return XLBorderStyleValues.Dotted;
                case CellBorderType.Double: return XLBorderStyleValues.Double;
                case CellBorderType.Hair: return XLBorderStyleValues.Hair;
                case CellBorderType.MediumDashed: return XLBorderStyleValues.MediumDashed;
                case CellBorderType.DashDot: return XLBorderStyleValues.DashDot;
                case CellBorderType.MediumDashDot: return XLBorderStyleValues.MediumDashDot;
                case CellBorderType.DashDotDot: return XLBorderStyleValues.DashDotDot;
                case CellBorderType.MediumDashDotDot: return XLBorderStyleValues.MediumDashDotDot;
                case CellBorderType.SlantedDashDot: return XLBorderStyleValues.SlantDashDot;
            }
            return XLBorderStyleValues.None;
        }

        static TextAlignmentType FromXL(XLAlignmentHorizontalValues v)
        {
            switch (v)
            {
                case XLAlignmentHorizontalValues.Left: return TextAlignmentType.Left;
                case XLAlignmentHorizontalValues.Center: return TextAlignmentType.Center;
                case XLAlignmentHorizontalValues.Right: return TextAlignmentType.Right;
                case XLAlignmentHorizontalValues.Fill: return TextAlignmentType.Fill;
                case XLAlignmentHorizontalValues.Justify: return TextAlignmentType.Justify;
                case XLAlignmentHorizontalValues.CenterContinuous: return TextAlignmentType.CenterAcross;
                case XLAlignmentHorizontalValues.Distributed: return TextAlignmentType.Distributed;
            }
            return TextAlignmentType.General;
        }

        static XLAlignmentHorizontalValues ToXLH(TextAlignmentType v)
        {
            switch (v)
            {
                case TextAlignmentType.Left: return XLAlignmentHorizontalValues.Left;
                case TextAlignmentType.Center: return XLAlignmentHorizontalValues.Center;
                case TextAlignmentType.Right: return XLAlignmentHorizontalValues.Right;
                case TextAlignmentType.Fill: return XLAlignmentHorizontalValues.Fill;
                case TextAlignmentType.Justify: return XLAlignmentHorizontalValues.Justify;
                case TextAlignmentType.CenterAcross: return XLAlignmentHorizontalValues.CenterContinuous;
                case TextAlignmentType.Distributed: return XLAlignmentHorizontalValues.Distributed;
            }
            return XLAlignmentHorizontalValues.General;
        }

        static XLAlignmentVerticalValues ToXLV(TextAlignmentType v)
        {
            switch (v)
            {
                case TextAlignmentType.Top: return XLAlignmentVerticalValues.Top;
                case TextAlignmentType.Center: return XLAlignmentVerticalValues.Center;
                case TextAlignmentType.Justify: return XLAlignmentVerticalValues.Justify;
                case TextAlignmentType.Distributed: return XLAlignmentVerticalValues.Distributed;
            }
            return XLAlignmentVerticalValues.Bottom;
        }

        /// <summary>Writes this style into a ClosedXML style; with a flag, only the parts it switches on.</summary>
        internal void ApplyTo(IXLStyle x, StyleFlag flag)
        {
            bool all = flag == null || flag.All;
            bool font = all || flag.Font;
            if (font || flag.FontName) x.Font.FontName = Font.Name;
            if (font || flag.FontSize) x.Font.FontSize = Font.DoubleSize;
            if (font || flag.FontBold) x.Font.Bold = Font.IsBold;
            if (font || flag.FontItalic) x.Font.Italic = Font.IsItalic;
            if (font || flag.FontStrike) x.Font.Strikethrough = Font.IsStrikeout;
            if (font || flag.FontColor) x.Font.FontColor = ToXL(Font.Color);
            if (font || flag.FontScript)
                x.Font.VerticalAlignment = Font.IsSuperscript ? XLFontVerticalTextAlignmentValues.Superscript : Font.IsSubscript ? XLFontVerticalTextAlignmentValues.Subscript : XLFontVerticalTextAlignmentValues.Baseline;
            if (font || flag.FontUnderline)
                x.Font.Underline = Font.Underline == FontUnderlineType.Single ? XLFontUnderlineValues.Single
                    : Font.Underline == FontUnderlineType.Double ? XLFontUnderlineValues.Double
                    : Font.Underline == FontUnderlineType.Accounting ? XLFontUnderlineValues.SingleAccounting
                    : Font.Underline == FontUnderlineType.DoubleAccounting ? XLFontUnderlineValues.DoubleAccounting : XLFontUnderlineValues.None;
            if (all || flag.CellShading)
            {
                // Any pattern other than None is written as a solid fill in ForegroundColor, and
                // BackgroundColor is never written. A Gray50 fill read by From therefore comes
                // back solid, whereas Aspose.Cells writes the pattern with both of its colours.
                if (Pattern == BackgroundType.None || ForegroundColor.IsEmpty)
                    x.Fill.PatternType = XLFillPatternValues.None;
                else
                {
                    x.Fill.PatternType = XLFillPatternValues.Solid;
                    x.Fill.BackgroundColor = ToXL(ForegroundColor);
                }
            }
            bool borders = all || flag.Borders;
            if (borders || flag.LeftBorder) { x.Border.LeftBorder = ToXL(Borders[BorderType.LeftBorder].LineStyle); x.Border.LeftBorderColor = ToXL(Borders[BorderType.LeftBorder].Color); }
            if (borders || flag.RightBorder) { x.Border.RightBorder = ToXL(Borders[BorderType.RightBorder].LineStyle); x.Border.RightBorderColor = ToXL(Borders[BorderType.RightBorder].Color); }
            if (borders || flag.TopBorder) { x.Border.TopBorder = ToXL(Borders[BorderType.TopBorder].LineStyle); x.Border.TopBorderColor = ToXL(Borders[BorderType.TopBorder].Color); }
            if (borders || flag.BottomBorder) { x.Border.BottomBorder = ToXL(Borders[BorderType.BottomBorder].LineStyle); x.Border.BottomBorderColor = ToXL(Borders[BorderType.BottomBorder].Color); }
            if (all || flag.NumberFormat)
            {
                if (!string.IsNullOrEmpty(Custom)) x.NumberFormat.Format = Custom;
                else if (Number >= 0) x.NumberFormat.NumberFormatId = Number;
            }
            if (all || flag.HorizontalAlignment) x.Alignment.Horizontal = ToXLH(HorizontalAlignment);
            if (all || flag.VerticalAlignment) x.Alignment.Vertical = ToXLV(VerticalAlignment);
            if (all || flag.WrapText) x.Alignment.WrapText = IsTextWrapped;
            if (all || flag.Indent) x.Alignment.Indent = IndentLevel;
            if (all || flag.Rotation) x.Alignment.TextRotation = RotationAngle;
            if (all || flag.ShrinkToFit) x.Alignment.ShrinkToFit = ShrinkToFit;
            if (all || flag.Locked) x.Protection.Locked = IsLocked;
            if (all || flag.HideFormula) x.Protection.Hidden = IsFormulaHidden;
        }
    }


    /// <summary>Which parts of a Style a SetStyle/ApplyStyle call writes.</summary>
    public class StyleFlag
    {
        public bool All { get; set; }
        public bool Borders { get; set; }
        public bool LeftBorder { get; set; }
        public bool RightBorder { get; set; }
        public bool TopBorder { get; set; }
        public bool BottomBorder { get; set; }
        /// <summary>
        /// DiagonalDownBorder, DiagonalUpBorder and TextDirection have no effect in ApplyTo, unlike
        /// Aspose.Cells, where they write the diagonal borders and the text direction.
        /// </summary>
        public bool DiagonalDownBorder { get; set; }
        public bool DiagonalUpBorder { get; set; }
        public bool Font { get; set; }
        public bool FontSize { get; set; }
        public bool FontName { get; set; }
        public bool FontColor { get; set; }
        public bool FontBold { get; set; }
        public bool FontItalic { get; set; }
        public bool FontUnderline { get; set; }
        public bool FontStrike { get; set; }
        public bool FontScript { get; set; }
        public bool NumberFormat { get; set; }
        public bool HorizontalAlignment { get; set; }
        public bool VerticalAlignment { get; set; }
        public bool Indent { get; set; }
        public bool Rotation { get; set; }
        public bool WrapText { get; set; }
        public bool ShrinkToFit { get; set; }
        public bool TextDirection { get; set; }
        public bool CellShading { get; set; }
        public bool Locked { get; set; }
        public bool HideFormula { get; set; }
    }
}
