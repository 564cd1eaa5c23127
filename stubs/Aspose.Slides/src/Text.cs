// Stands in for Aspose.Slides' text model: a text frame (p:txBody / a:txBody) holds paragraphs
// (a:p) that hold portions (a:r runs). Paragraphs join with "\r" in Text; a line break (a:br) reads
// and writes as "\n".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;

namespace Aspose.Slides
{
    public interface IPortion
    {
        string Text { get; set; }
        PortionFormat PortionFormat { get; }
    }

    public class Portion : IPortion
    {
        internal readonly OpenXmlCompositeElement Element;

        private Portion(OpenXmlCompositeElement element) { Element = element; }

        /// <summary>A copy of the portion with its text and format, not yet in any paragraph.</summary>
        public Portion(Portion portion) : this((OpenXmlCompositeElement)portion.Element.CloneNode(true)) { Xml.Wrap(Element, () => this); }

        internal static Portion Of(OpenXmlCompositeElement run) => Xml.Wrap(run, () => new Portion(run));

        public string Text
        {
            get => Element is A.Break ? "\n" : Element.GetFirstChild<A.Text>()?.Text ?? "";
            set
            {
                var t = Element.GetFirstChild<A.Text>();
                if (t == null)
                    t = Element.AppendChild(new A.Text());
                t.Text = value ?? "";
            }
        }

        public PortionFormat PortionFormat => new PortionFormat(Element);
    }

    public class PortionCollection : IEnumerable<IPortion>
    {
        private readonly A.Paragraph paragraph;
        internal PortionCollection(A.Paragraph paragraph) { this.paragraph = paragraph; }

        private List<IPortion> Items
            => paragraph.ChildElements.Where(e => e is A.Run || e is A.Field).Select(e => (IPortion)Portion.Of((OpenXmlCompositeElement)e)).ToList();

        public int Count => Items.Count;
        public IPortion this[int index] => Items[index];

        public void Clear()
        {
            foreach (var e in paragraph.ChildElements.Where(e => e is A.Run || e is A.Field || e is A.Break).ToList())
                e.Remove();
        }

        public void Add(IPortion portion)
        {
            var element = ((Portion)portion).Element;
            var end = paragraph.GetFirstChild<A.EndParagraphRunProperties>();
            if (end != null)
                paragraph.InsertBefore(element, end);
            else
                paragraph.AppendChild(element);
        }

        public IEnumerator<IPortion> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Paragraph
    {
        internal readonly A.Paragraph Element;

        private Paragraph(A.Paragraph element) { Element = element; }

        /// <summary>A copy of the paragraph with its portions and format, not yet in any frame.</summary>
        public Paragraph(Paragraph paragraph) : this((A.Paragraph)paragraph.Element.CloneNode(true)) { Xml.Wrap(Element, () => this); }

        internal static Paragraph Of(A.Paragraph p) => Xml.Wrap(p, () => new Paragraph(p));

        public string Text
            => string.Concat(Element.ChildElements.Select(e =>
                e is A.Break ? "\n" : (e is A.Run || e is A.Field) ? e.GetFirstChild<A.Text>()?.Text ?? "" : ""));

        public PortionCollection Portions => new PortionCollection(Element);
        public ParagraphFormat ParagraphFormat => new ParagraphFormat(Element);
    }

    public class ParagraphCollection : IEnumerable<Paragraph>
    {
        private readonly OpenXmlCompositeElement body;
        internal ParagraphCollection(OpenXmlCompositeElement body) { this.body = body; }

        private List<Paragraph> Items => body.Elements<A.Paragraph>().Select(Paragraph.Of).ToList();

        public int Count => Items.Count;
        public Paragraph this[int index] => Items[index];

        /// <summary>Inserts before the paragraph now at index; index == Count appends.</summary>
        public void Insert(int index, Paragraph paragraph)
        {
            var items = Items;
            // An index above Count appends here, with no range check, where Aspose.Slides raises
            // an out-of-range error; a negative index still fails, on the list lookup.
            if (index < items.Count)
                body.InsertBefore(paragraph.Element, items[index].Element);
            else if (items.Count > 0)
                body.InsertAfter(paragraph.Element, items[items.Count - 1].Element);
            else
                body.AppendChild(paragraph.Element);
        }

        public IEnumerator<Paragraph> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TextFrameFormat
    {
        private readonly OpenXmlCompositeElement body;
        internal TextFrameFormat(OpenXmlCompositeElement body) { this.body = body; }

        private A.BodyProperties Props => body.GetFirstChild<A.BodyProperties>() ?? body.InsertAt(new A.BodyProperties(), 0);

        public TextAutofitType AutofitType
        {
            get
            {
                var p = body.GetFirstChild<A.BodyProperties>();
                if (p?.GetFirstChild<A.NormalAutoFit>() != null) return TextAutofitType.Normal;
                if (p?.GetFirstChild<A.ShapeAutoFit>() != null) return TextAutofitType.Shape;
                if (p?.GetFirstChild<A.NoAutoFit>() != null) return TextAutofitType.None;
                return TextAutofitType.NotDefined;
            }
            set
            {
                var p = Props;
                Xml.RemoveChildren(p, "noAutofit", "normAutofit", "spAutoFit");
                OpenXmlElement fit = value == TextAutofitType.Normal ? new A.NormalAutoFit()
                    : value == TextAutofitType.Shape ? new A.ShapeAutoFit()
                    : value == TextAutofitType.None ? (OpenXmlElement)new A.NoAutoFit() : null;
                if (fit == null)
                    return;
                var after = p.ChildElements.FirstOrDefault(c => c.LocalName == "scene3d" || c.LocalName == "sp3d" || c.LocalName == "flatTx" || c.LocalName == "extLst");
                if (after != null) p.InsertBefore(fit, after); else p.AppendChild(fit);
            }
        }
    }

    public class TextFrame
    {
        private readonly OpenXmlCompositeElement body;
        private TextFrame(OpenXmlCompositeElement body) { this.body = body; }

        internal static TextFrame Of(OpenXmlCompositeElement body) => body == null ? null : Xml.Wrap(body, () => new TextFrame(body));

        public ParagraphCollection Paragraphs => new ParagraphCollection(body);
        public TextFrameFormat TextFrameFormat => new TextFrameFormat(body);

        /// <summary>
        /// Setting the text replaces all paragraphs; the first paragraph's and first portion's
        /// formats carry over to the new ones. "\r" starts a paragraph, "\n" breaks a line.
        /// </summary>
        public string Text
        {
            get => string.Join("\r", Paragraphs.Select(p => p.Text));
            set
            {
                var first = body.Elements<A.Paragraph>().FirstOrDefault();
                var pPr = first?.ParagraphProperties?.CloneNode(true);
                var firstRun = first?.Elements<A.Run>().FirstOrDefault();
                var rPr = (OpenXmlElement)firstRun?.RunProperties ?? first?.GetFirstChild<A.EndParagraphRunProperties>();
                var end = first?.GetFirstChild<A.EndParagraphRunProperties>();
                foreach (var p in body.Elements<A.Paragraph>().ToList())
                    p.Remove();

                foreach (var line in (value ?? "").Replace("\r\n", "\r").Split('\r'))
                {
                    var p = new A.Paragraph();
                    if (pPr != null)
                        p.AppendChild(pPr.CloneNode(true));
                    var parts = line.Split('\n');
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (i > 0)
                            p.AppendChild(new A.Break(RunProps(rPr)));
                        p.AppendChild(new A.Run(RunProps(rPr), new A.Text(parts[i])));
                    }
                    if (end != null)
                        p.AppendChild(end.CloneNode(true));
                    body.AppendChild(p);
                }
            }
        }

        private static A.RunProperties RunProps(OpenXmlElement source)
        {
            var props = new A.RunProperties();
            if (source != null)
            {
                foreach (var a in source.GetAttributes())
                    props.SetAttribute(a);
                foreach (var c in source.ChildElements)
                    props.AppendChild(c.CloneNode(true));
            }
            return props;
        }
    }
}
