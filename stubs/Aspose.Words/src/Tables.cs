// Stands in for Aspose.Words.Tables: Table, Row, Cell and CellFormat, held as nodes whose
// formatting lives in the WordprocessingML w:tblPr, w:trPr and w:tcPr elements.
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.Tables
{
    public enum AutoFitBehavior { AutoFitToContents, AutoFitToWindow, FixedColumnWidths }

    public class Table : CompositeNode
    {
        internal W.TableProperties Properties;
        internal W.TableGrid Grid;

        public Table(DocumentBase doc) : base(doc) { }

        public RowCollection Rows => new RowCollection(this);
        public Row FirstRow => children.OfType<Row>().FirstOrDefault();

        internal W.TableProperties EnsureProperties() => Properties ?? (Properties = new W.TableProperties());

        /// <summary>Lets Word size the columns to their content: automatic table and cell widths, no fixed grid.</summary>
        public void AutoFit(AutoFitBehavior behavior)
        {
            var p = EnsureProperties();
            if (behavior == AutoFitBehavior.AutoFitToWindow)
                p.TableWidth = new W.TableWidth { Type = W.TableWidthUnitValues.Pct, Width = "5000" };
            else if (behavior == AutoFitBehavior.AutoFitToContents)
            {
                p.TableWidth = new W.TableWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" };
                p.TableLayout = new W.TableLayout { Type = W.TableLayoutValues.Autofit };
                foreach (var cell in Descendants().OfType<Cell>().Where(c => c.GetParent<Table>() == this))
                    cell.EnsureProperties().TableCellWidth = new W.TableCellWidth { Type = W.TableWidthUnitValues.Auto, Width = "0" };
                Grid = null;
            }
            else
                p.TableLayout = new W.TableLayout { Type = W.TableLayoutValues.Fixed };
        }

        /// <summary>No borders on the table and its cells.</summary>
        public void ClearBorders()
        {
            EnsureProperties().TableBorders = new W.TableBorders(
                new W.TopBorder { Val = W.BorderValues.Nil }, new W.LeftBorder { Val = W.BorderValues.Nil },
                new W.BottomBorder { Val = W.BorderValues.Nil }, new W.RightBorder { Val = W.BorderValues.Nil },
                new W.InsideHorizontalBorder { Val = W.BorderValues.Nil }, new W.InsideVerticalBorder { Val = W.BorderValues.Nil });
            foreach (var cell in Descendants().OfType<Cell>().Where(c => c.GetParent<Table>() == this))
                if (cell.Properties != null) cell.Properties.TableCellBorders = null;
        }

        /// <summary>No shading on the table and its cells.</summary>
        public void ClearShading()
        {
            if (Properties != null) Properties.Shading = null;
            foreach (var cell in Descendants().OfType<Cell>().Where(c => c.GetParent<Table>() == this))
                if (cell.Properties != null) cell.Properties.Shading = null;
        }

        internal override Node CloneSelf() => new Table(Document)
        {
            Properties = (W.TableProperties)Properties?.CloneNode(true),
            Grid = (W.TableGrid)Grid?.CloneNode(true),
        };
    }

    public class Row : CompositeNode
    {
        internal W.TableRowProperties Properties;
        internal W.TablePropertyExceptions PropertyExceptions;

        public Row(DocumentBase doc) : base(doc) { }

        public CellCollection Cells => new CellCollection(this);
        public Cell FirstCell => children.OfType<Cell>().FirstOrDefault();
        public Table ParentTable => parent as Table;

        public override string GetText() => base.GetText() + ControlChar.Cell;

        internal override Node CloneSelf() => new Row(Document)
        {
            Properties = (W.TableRowProperties)Properties?.CloneNode(true),
            PropertyExceptions = (W.TablePropertyExceptions)PropertyExceptions?.CloneNode(true),
        };
    }

    public class Cell : CompositeNode
    {
        internal W.TableCellProperties Properties;

        public Cell(DocumentBase doc) : base(doc) { }

        public Paragraph FirstParagraph => children.OfType<Paragraph>().FirstOrDefault();
        public ParagraphCollection Paragraphs => new ParagraphCollection(this);
        public Row ParentRow => parent as Row;
        public CellFormat CellFormat => new CellFormat(this);

        internal W.TableCellProperties EnsureProperties() => Properties ?? (Properties = new W.TableCellProperties());

        internal T GetParent<T>() where T : CompositeNode
        {
            for (var n = parent; n != null; n = n.ParentNode)
                if (n is T t) return t;
            return null;
        }

        internal override Node CloneSelf() => new Cell(Document) { Properties = (W.TableCellProperties)Properties?.CloneNode(true) };
    }

    public class RowCollection : TypedNodeCollection<Row> { internal RowCollection(CompositeNode o) : base(o) { } }
    public class CellCollection : TypedNodeCollection<Cell> { internal CellCollection(CompositeNode o) : base(o) { } }

    public class CellFormat
    {
        private readonly Cell cell;
        internal CellFormat(Cell cell) { this.cell = cell; }

        /// <summary>Width in points (w:tcW holds twentieths of a point); 0 when the width is automatic.</summary>
        public double Width
        {
            get
            {
                var w = cell.Properties?.TableCellWidth;
                if (w?.Type == null || w.Type.Value != W.TableWidthUnitValues.Dxa || w.Width == null) return 0;
                return double.Parse(w.Width.Value, System.Globalization.CultureInfo.InvariantCulture) / 20;
            }
            set => cell.EnsureProperties().TableCellWidth = new W.TableCellWidth { Type = W.TableWidthUnitValues.Dxa, Width = ((int)System.Math.Round(value * 20)).ToString(System.Globalization.CultureInfo.InvariantCulture) };
        }

        public bool WrapText
        {
            get => cell.Properties?.NoWrap == null;
            set => cell.EnsureProperties().NoWrap = value ? null : new W.NoWrap();
        }

        public Shading Shading => new Shading(cell);
    }

    public class Shading
    {
        private readonly Cell cell;
        internal Shading(Cell cell) { this.cell = cell; }

        public Color BackgroundPatternColor
        {
            get
            {
                var v = cell.Properties?.Shading?.Fill?.Value;
                if (string.IsNullOrEmpty(v) || v == "auto") return Color.Empty;
                return Color.FromArgb(System.Convert.ToInt32(v, 16) | unchecked((int)0xFF000000));
            }
            set => cell.EnsureProperties().Shading = value.IsEmpty ? null
                : new W.Shading { Val = W.ShadingPatternValues.Clear, Color = "auto", Fill = (value.ToArgb() & 0xFFFFFF).ToString("X6") };
        }
    }
}
