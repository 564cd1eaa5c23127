// Stands in for Aspose.Words' DocumentBuilder: a cursor in a paragraph that writes text, breaks
// paragraphs and inserts pictures (inline or floating) into the document tree.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Aspose.Words.Drawing;

namespace Aspose.Words
{
    public class DocumentBuilder
    {
        private readonly Document document;
        private Paragraph paragraph;
        // The node the next insertion goes before; null means the end of the paragraph.
        private Node before;

        public DocumentBuilder(Document doc)
        {
            document = doc;
            var last = doc.LastSection?.Body;
            paragraph = last?.LastParagraph ?? last?.AppendChild(new Paragraph(doc));
            before = null;
        }

        /// <summary>
        /// To a paragraph: its end. To a node inside a paragraph: just before that node. To another
        /// block (table, cell, row): the end of its first paragraph.
        /// </summary>
        public void MoveTo(Node node)
        {
            if (node is Paragraph p)
            {
                paragraph = p;
                before = null;
            }
            else if (node.ParentNode is Paragraph owner)
            {
                paragraph = owner;
                before = node;
            }
            else if (node is CompositeNode c && c.Descendants().OfType<Paragraph>().FirstOrDefault() is Paragraph first)
            {
                paragraph = first;
                before = null;
            }
            else
                throw new ArgumentException("The builder can only move into a paragraph.");
        }

        private T Insert<T>(T node) where T : Node
        {
            if (before != null && before.ParentNode == paragraph)
                return paragraph.InsertBefore(node, before);
            return paragraph.AppendChild(node);
        }

        /// <summary>The formatting of the run next to the cursor, for new text.</summary>
        private Run FormatSource()
        {
            var runs = paragraph.children.OfType<Run>().ToList();
            if (before != null)
            {
                var idx = paragraph.children.IndexOf(before);
                var prev = paragraph.children.Take(idx).OfType<Run>().LastOrDefault();
                if (prev != null) return prev;
            }
            return runs.LastOrDefault();
        }

        public void Write(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            var source = FormatSource();
            var run = source != null ? (Run)source.Clone(false) : new Run(document);
            run.Text = text;
            Insert(run);
        }

        public void Writeln(string text)
        {
            Write(text);
            InsertParagraph();
        }

        public void Writeln() => InsertParagraph();

        /// <summary>Breaks the paragraph at the cursor; the cursor goes to the start of the new paragraph that follows.</summary>
        private void InsertParagraph()
        {
            var next = (Paragraph)paragraph.Clone(false);
            paragraph.ParentNode.InsertAfter(next, paragraph);
            if (before != null && before.ParentNode == paragraph)
            {
                var move = paragraph.children.Skip(paragraph.children.IndexOf(before)).ToList();
                foreach (var n in move) next.AppendChild(n);
            }
            paragraph = next;
        }

        /// <summary>An inline picture at its own size (pixels at the picture's resolution).</summary>
        public Shape InsertImage(string fileName)
        {
            double w, h;
            using (var img = Image.FromFile(fileName))
                (w, h) = SizeInPoints(img);
            var id = document.AddImage(File.ReadAllBytes(fileName), ImageHelper.ContentType(fileName));
            return Insert(Shape.NewInline(document, id, w, h));
        }

        /// <summary>A floating picture at the given place and size (points), with the given wrapping.</summary>
        public Shape InsertImage(Image image, RelativeHorizontalPosition horzPos, double left, RelativeVerticalPosition vertPos, double top, double width, double height, WrapType wrapType)
        {
            if (width < 0 || height < 0)
            {
                var (w, h) = SizeInPoints(image);
                if (width < 0) width = w;
                if (height < 0) height = h;
            }
            var id = AddPng(image);
            var shape = wrapType == WrapType.Inline
                ? Shape.NewInline(document, id, width, height)
                : Shape.NewAnchor(document, id, horzPos, left, vertPos, top, width, height, wrapType);
            return Insert(shape);
        }

        private string AddPng(Image image)
        {
            using (var ms = new MemoryStream())
            {
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return document.AddImage(ms.ToArray(), "image/png");
            }
        }

        private static (double, double) SizeInPoints(Image img)
        {
            double dx = img.HorizontalResolution > 0 ? img.HorizontalResolution : 96;
            double dy = img.VerticalResolution > 0 ? img.VerticalResolution : 96;
            return (img.Width * 72.0 / dx, img.Height * 72.0 / dy);
        }
    }
}
