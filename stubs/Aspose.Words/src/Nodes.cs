// Stands in for Aspose.Words' Section, Body, Paragraph and Run nodes with their formatting
// (Font, ParagraphFormat, ListFormat). Formatting lives in the WordprocessingML property elements
// (w:pPr, w:rPr) of DocumentFormat.OpenXml that each node carries.
using System;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public class Section : CompositeNode
    {
        internal W.SectionProperties Properties;

        public Section(DocumentBase doc) : base(doc) { }

        public Body Body => children.OfType<Body>().FirstOrDefault();

        internal override Node CloneSelf() => new Section(Document) { Properties = (W.SectionProperties)Properties?.CloneNode(true) };
    }

    public class Body : CompositeNode
    {
        public Body(DocumentBase doc) : base(doc) { }

        public Paragraph LastParagraph => children.OfType<Paragraph>().LastOrDefault();

        internal override Node CloneSelf() => new Body(Document);
    }

    public class Paragraph : CompositeNode
    {
        internal W.ParagraphProperties Properties;

        public Paragraph(DocumentBase doc) : base(doc) { }

        public RunCollection Runs => new RunCollection(this);

        public bool IsListItem => Properties?.NumberingProperties?.NumberingId != null;

        public ListFormat ListFormat => new ListFormat(this);

        public ParagraphFormat ParagraphFormat => new ParagraphFormat(this);

        internal W.ParagraphProperties EnsureProperties()
            => Properties ?? (Properties = new W.ParagraphProperties());

        /// <summary>
        /// Ends with \a when the paragraph is the last one of a cell, with \f when it is the last
        /// one of a section's body, else with \r.
        /// </summary>
        public override string GetText()
        {
            string end = ControlChar.ParagraphBreak;
            if (parent is Tables.Cell && parent.LastChild == this) end = ControlChar.Cell;
            else if (parent is Body && parent.LastChild == this) end = ControlChar.SectionBreak;
            return base.GetText() + end;
        }

        internal override Node CloneSelf() => new Paragraph(Document) { Properties = (W.ParagraphProperties)Properties?.CloneNode(true) };
    }

    public class Run : Node
    {
        internal W.RunProperties Properties;

        public Run(DocumentBase doc) : base(doc) { Text = ""; }

        public Run(DocumentBase doc, string text) : base(doc) { Text = text ?? ""; }

        public string Text { get; set; }

        public Font Font => new Font(this);

        public override string GetText() => Text;

        internal override Node CloneSelf() => new Run(Document, Text) { Properties = (W.RunProperties)Properties?.CloneNode(true) };
    }

    /// <summary>A WordprocessingML element the tree does not model (bookmark, field character, hyperlink, sdt ...), kept as it was.</summary>
    internal class OpaqueNode : Node
    {
        /// <summary>
        /// These nodes give no text, so runs inside a kept hyperlink or content control are missing
        /// from GetText and ToString, while Aspose includes their text.
        /// </summary>
        internal readonly OpenXmlElement Element;

        internal OpaqueNode(DocumentBase doc, OpenXmlElement element) : base(doc) { Element = element; }

        internal override Node CloneSelf() => new OpaqueNode(Document, Element.CloneNode(true));
    }

    public static class ControlChar
    {
        public const string ParagraphBreak = "\r";
        public const string Cell = "\a";
        public const string SectionBreak = "\f";
        public const string LineBreak = "\v";
    }

    public class Font
    {
        private readonly Run run;
        internal Font(Run run) { this.run = run; }

        private W.RunProperties P => run.Properties ?? (run.Properties = new W.RunProperties());

        public bool Bold
        {
            // Bold, Italic and StrikeThrough read only the run's own w:rPr, not formatting
            // inherited from styles as Aspose resolves it.
            get => run.Properties?.Bold != null && (run.Properties.Bold.Val == null || run.Properties.Bold.Val.Value);
            set => P.Bold = value ? new W.Bold() : null;
        }

        public bool Italic
        {
            get => run.Properties?.Italic != null && (run.Properties.Italic.Val == null || run.Properties.Italic.Val.Value);
            set => P.Italic = value ? new W.Italic() : null;
        }

        public bool StrikeThrough
        {
            get => run.Properties?.Strike != null && (run.Properties.Strike.Val == null || run.Properties.Strike.Val.Value);
            set => P.Strike = value ? new W.Strike() : null;
        }

        public Underline Underline
        {
            // Underline kinds other than double and none read back as Single here; Aspose keeps
            // each kind, such as Dotted or Wavy, as its own value.
            get => run.Properties?.Underline?.Val == null ? Underline.None : run.Properties.Underline.Val.Value == W.UnderlineValues.Double ? Underline.Double : run.Properties.Underline.Val.Value == W.UnderlineValues.None ? Underline.None : Underline.Single;
            set => P.Underline = value == Underline.None ? null : new W.Underline { Val = value == Underline.Double ? W.UnderlineValues.Double : W.UnderlineValues.Single };
        }

        /// <summary>Size in points (w:sz holds half points).</summary>
        public double Size
        {
            // Without a direct w:sz the size is a fixed 11, not the size from the style that
            // Aspose would give.
            get => run.Properties?.FontSize?.Val != null ? double.Parse(run.Properties.FontSize.Val.Value, System.Globalization.CultureInfo.InvariantCulture) / 2 : 11;
            set => P.FontSize = new W.FontSize { Val = ((int)Math.Round(value * 2)).ToString(System.Globalization.CultureInfo.InvariantCulture) };
        }

        public string Name
        {
            // Only a direct ASCII font name is read, so a run without one gives null where Aspose
            // gives the inherited name.
            get => run.Properties?.RunFonts?.Ascii?.Value;
            set => P.RunFonts = string.IsNullOrEmpty(value) ? null : new W.RunFonts { Ascii = value, HighAnsi = value, ComplexScript = value, EastAsia = value };
        }

        public Color Color
        {
            get
            {
                var v = run.Properties?.Color?.Val?.Value;
                if (string.IsNullOrEmpty(v) || v == "auto") return Color.Empty;
                return Color.FromArgb(Convert.ToInt32(v, 16) | unchecked((int)0xFF000000));
            }
            set => P.Color = value.IsEmpty ? null : new W.Color { Val = (value.ToArgb() & 0xFFFFFF).ToString("X6") };
        }
    }

    public enum Underline { None = 0, Single = 1, Double = 3 }

    public enum ParagraphAlignment { Left, Center, Right, Justify }

    public class ParagraphFormat
    {
        private readonly Paragraph p;
        internal ParagraphFormat(Paragraph p) { this.p = p; }

        public ParagraphAlignment Alignment
        {
            get
            {
                var v = p.Properties?.Justification?.Val;
                if (v == null) return ParagraphAlignment.Left;
                if (v.Value == W.JustificationValues.Center) return ParagraphAlignment.Center;
                if (v.Value == W.JustificationValues.Right || v.Value == W.JustificationValues.End) return ParagraphAlignment.Right;
                if (v.Value == W.JustificationValues.Both) return ParagraphAlignment.Justify;
                // Distributed and the other justifications not listed above map to Left here,
                // while Aspose has its own members for them.
                return ParagraphAlignment.Left;
            }
            set
            {
                var j = value == ParagraphAlignment.Center ? W.JustificationValues.Center : value == ParagraphAlignment.Right ? W.JustificationValues.Right : value == ParagraphAlignment.Justify ? W.JustificationValues.Both : W.JustificationValues.Left;
                p.EnsureProperties().Justification = new W.Justification { Val = j };
            }
        }

        /// <summary>The name of the paragraph's style as the styles part names it ("toc 1"), else its id.</summary>
        public string StyleName
        {
            get
            {
                var id = p.Properties?.ParagraphStyleId?.Val?.Value;
                if (id == null) return "Normal";
                return (p.Document as Document)?.StyleNameOf(id) ?? id;
            }
        }
    }

    public class ListFormat
    {
        private readonly Paragraph p;
        internal ListFormat(Paragraph p) { this.p = p; }

        public int ListLevelNumber
        {
            get => p.Properties?.NumberingProperties?.NumberingLevelReference?.Val?.Value ?? 0;
            set
            {
                var num = p.EnsureProperties().NumberingProperties ?? (p.Properties.NumberingProperties = new W.NumberingProperties());
                num.NumberingLevelReference = new W.NumberingLevelReference { Val = value };
            }
        }
    }
}
