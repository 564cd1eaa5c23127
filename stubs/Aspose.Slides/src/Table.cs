// Stands in for Aspose.Slides' Table, its rows, columns and cells over a DrawingML table (a:tbl in
// a p:graphicFrame): cells are indexed [column, row]; added rows and columns are clones of a given
// one, and the frame's size follows the grid.
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    public interface ITable : IShape
    {
        ICell this[int columnIndex, int rowIndex] { get; }
    }

    public interface ICell
    {
        TextFrame TextFrame { get; }
        int FirstRowIndex { get; }
        int FirstColumnIndex { get; }
        ITable Table { get; }
        FillFormat FillFormat { get; }
        LineFormat BorderTop { get; }
        LineFormat BorderLeft { get; }
        LineFormat BorderBottom { get; }
        LineFormat BorderRight { get; }
        double MarginLeft { get; set; }
        double MarginRight { get; set; }
        double MarginTop { get; set; }
        double MarginBottom { get; set; }
    }

    public class Cell : ICell
    {
        internal readonly A.TableCell Element;
        private readonly Table table;

        private Cell(A.TableCell element, Table table)
        {
            Element = element;
            this.table = table;
        }

        internal static Cell Of(A.TableCell tc, Table table) => Xml.Wrap(tc, () => new Cell(tc, table));

        public ITable Table => table;
        public ISlide Slide => table.Slide;
        public int FirstRowIndex => table.Tbl.Elements<A.TableRow>().ToList().IndexOf((A.TableRow)Element.Parent);
        public int FirstColumnIndex => Element.Parent.Elements<A.TableCell>().ToList().IndexOf(Element);

        public TextFrame TextFrame
        {
            get
            {
                if (Element.TextBody == null)
                    Element.InsertAt(new A.TextBody(new A.BodyProperties(), new A.ListStyle(), new A.Paragraph(new A.Run(new A.RunProperties(), new A.Text())))
, 0);
                return TextFrame.Of(Element.TextBody);
            }
        }

        private A.TableCellProperties Props => Element.TableCellProperties ?? (Element.TableCellProperties = new A.TableCellProperties());

        public FillFormat FillFormat => FillFormat.Of(Props, Xml.CellOrder);

        private LineFormat Border<T>() where T : A.LinePropertiesType, new()
        {
            var line = Props.GetFirstChild<T>() ?? Xml.InsertOrdered(Props, new T(), Xml.CellOrder);
            return new LineFormat(line);
        }

        public LineFormat BorderTop => Border<A.TopBorderLineProperties>();
        public LineFormat BorderLeft => Border<A.LeftBorderLineProperties>();
        public LineFormat BorderBottom => Border<A.BottomBorderLineProperties>();
        public LineFormat BorderRight => Border<A.RightBorderLineProperties>();

        public double MarginLeft { get => Xml.Points(Props.LeftMargin?.Value ?? 91440); set => Props.LeftMargin = (int)Xml.Emu(value); }
        public double MarginRight { get => Xml.Points(Props.RightMargin?.Value ?? 91440); set => Props.RightMargin = (int)Xml.Emu(value); }
        public double MarginTop { get => Xml.Points(Props.TopMargin?.Value ?? 45720); set => Props.TopMargin = (int)Xml.Emu(value); }
        public double MarginBottom { get => Xml.Points(Props.BottomMargin?.Value ?? 45720); set => Props.BottomMargin = (int)Xml.Emu(value); }
    }

    public class Row
    {
        internal readonly A.TableRow Element;
        internal Row(A.TableRow element) { Element = element; }
    }

    public class Column
    {
        internal readonly A.GridColumn Element;
        internal Column(A.GridColumn element) { Element = element; }
    }

    public class RowCollection
    {
        private readonly Table table;
        internal RowCollection(Table table) { this.table = table; }

        private List<A.TableRow> Items => table.Tbl.Elements<A.TableRow>().ToList();
        public int Count => Items.Count;
        public Row this[int index] => new Row(Items[index]);

        /// <summary>Appends a copy of the row (text and format) below the last row.</summary>
        public Row[] AddClone(Row templ, bool withAttachedRows)
        {
            // The withAttachedRows argument is ignored, so only this one row is copied;
            // Aspose.Slides, when the flag is true, also copies the rows joined to it by
            // vertically merged cells and returns all of them.
            var copy = (A.TableRow)templ.Element.CloneNode(true);
            table.Tbl.InsertAfter(copy, Items.Last());
            table.FitFrame();
            return new[] { new Row(copy) };
        }
    }

    public class ColumnCollection
    {
        private readonly Table table;
        internal ColumnCollection(Table table) { this.table = table; }

        private List<A.GridColumn> Items => table.Tbl.TableGrid.Elements<A.GridColumn>().ToList();
        public int Count => Items.Count;
        public Column this[int index] => new Column(Items[index]);

        /// <summary>Appends a copy of the column (width, and each row's cell of it) right of the last column.</summary>
        public Column[] AddClone(Column templ, bool withAttachedColumns)
        {
            // The withAttachedColumns argument is ignored, so only this grid column and one cell
            // per row are copied; Aspose.Slides, when the flag is true, also copies the columns
            // joined to it by horizontally merged cells.
            int index = Items.IndexOf(templ.Element);
            var copy = (A.GridColumn)templ.Element.CloneNode(true);
            table.Tbl.TableGrid.AppendChild(copy);
            foreach (var row in table.Tbl.Elements<A.TableRow>())
            {
                var cells = row.Elements<A.TableCell>().ToList();
                var cell = (A.TableCell)cells[index].CloneNode(true);
                row.InsertAfter(cell, cells.Last());
            }
            table.FitFrame();
            return new[] { new Column(copy) };
        }
    }

    public class Table : Shape, ITable
    {
        internal Table(OpenXmlCompositeElement element, Slide slide) : base(element, slide) { }

        internal A.Table Tbl => Element.Descendants<A.Table>().First();

        public RowCollection Rows => new RowCollection(this);
        public ColumnCollection Columns => new ColumnCollection(this);

        public ICell this[int columnIndex, int rowIndex]
            => Cell.Of(Tbl.Elements<A.TableRow>().ElementAt(rowIndex).Elements<A.TableCell>().ElementAt(columnIndex), this);

        /// <summary>The frame's extent is the sum of the column widths and row heights.</summary>
        internal void FitFrame()
        {
            Width = Xml.Points(Tbl.TableGrid.Elements<A.GridColumn>().Sum(c => c.Width?.Value ?? 0));
            Height = Xml.Points(Tbl.Elements<A.TableRow>().Sum(r => r.Height?.Value ?? 0));
        }
    }
}
