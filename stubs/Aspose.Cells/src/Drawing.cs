// Stands in for Aspose.Cells.Drawing (a paid spreadsheet library): pictures and other shapes anchored
// to cells. Pictures are written into xlsx files through ClosedXML and into xls files through NPOI;
// other shapes are kept with the sheet while it is open (ClosedXML writes pictures only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Aspose.Cells.Drawing
{
    public enum PlacementType { FreeFloating, Move, MoveAndSize, MoveAndDontResize = Move }
    public enum MsoDrawingType { Arc, Button, CellsDrawing, Chart, CheckBox, Comment, ComboBox, DropdownList, GroupBox, Label, Line, ListBox, Oval, Picture, RadioButton, Rectangle, ScrollBar, Spinner, TextBox, Unknown, OleObject, Group }
    public enum AutoShapeType { Rectangle, RoundedRectangle, Oval, Diamond, IsoscelesTriangle, RightTriangle, Line, TextBox, Unknown }
    public enum MsoPresetTextEffect { TextEffect1, TextEffect2, TextEffect3, TextEffect4, TextEffect5 }

    public class Shape
    {
        internal Worksheet Sheet;
        public MsoDrawingType MsoDrawingType { get; internal set; }
        public AutoShapeType AutoShapeType { get; internal set; } = AutoShapeType.Unknown;
        public string Name { get; set; }
        public string AlternativeText { get; set; }
        public string Text { get; set; }
        public PlacementType Placement { get; set; } = PlacementType.MoveAndSize;
        public int UpperLeftRow { get; set; }
        public int UpperLeftColumn { get; set; }
        /// <summary>Offsets from the anchor cell's top-left corner, in pixels.</summary>
        public int Top { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsInChart { get; internal set; }

        /// <summary>The last row the shape reaches, from its height and the sheet's row heights.</summary>
        public int LowerRightRow
        {
            get
            {
                if (Sheet == null) return UpperLeftRow;
                int r = UpperLeftRow, rest = Top + Math.Max(Height, 1);
                while (true)
                {
                    int h = Math.Max(Sheet.Cells.GetRowHeightPixel(r), 1);
                    if (rest <= h || r >= Sheet.Cells.RowLimit - 1) return r;
                    rest -= h; r++;
                }
            }
            set
            {
                if (Sheet == null || value < UpperLeftRow) return;
                int h = -Top;
                for (int r = UpperLeftRow; r <= value; r++) h += Sheet.Cells.GetRowHeightPixel(r);
                Height = Math.Max(h, 1);
            }
        }

        public int LowerRightColumn
        {
            get
            {
                if (Sheet == null) return UpperLeftColumn;
                int c = UpperLeftColumn, rest = Left + Math.Max(Width, 1);
                while (true)
                {
                    int w = Math.Max(Sheet.Cells.GetColumnWidthPixel(c), 1);
                    if (rest <= w || c >= Sheet.Cells.ColumnLimit - 1) return c;
                    rest -= w; c++;
                }
            }
            set
            {
                if (Sheet == null || value < UpperLeftColumn) return;
                int w = -Left;
                for (int c = UpperLeftColumn; c <= value; c++) w += Sheet.Cells.GetColumnWidthPixel(c);
                Width = Math.Max(w, 1);
            }
        }

        internal virtual Shape CloneShape() => (Shape)MemberwiseClone();
    }

    public class Picture : Shape
    {
        internal byte[] Data;
        public Picture() { MsoDrawingType = MsoDrawingType.Picture; }
        public int OriginalWidth { get; internal set; }
        public int OriginalHeight { get; internal set; }
        public string SourceFullName { get; set; }
        public int WidthScale { get => OriginalWidth == 0 ? 100 : Width * 100 / OriginalWidth; set => Width = OriginalWidth * value / 100; }
        public int HeightScale { get => OriginalHeight == 0 ? 100 : Height * 100 / OriginalHeight; set => Height = OriginalHeight * value / 100; }

        internal static Picture FromData(byte[] data)
        {
            var p = new Picture { Data = data };
            var info = SixLabors.ImageSharp.Image.Identify(data);
            if (info == null) throw new CellsException("The image format is not supported.");
            p.OriginalWidth = p.Width = info.Width;
            p.OriginalHeight = p.Height = info.Height;
            return p;
        }

        /// <summary>Places the picture into a ClosedXML sheet that is about to be saved.</summary>
        internal ClosedXML.Excel.Drawings.IXLPicture AddTo(IXLWorksheet target, Cells cells)
        {
            var p = target.AddPicture(new MemoryStream(Data));
            p.MoveTo(target.Cell(UpperLeftRow + 1, UpperLeftColumn + 1), Left, Top);
            p.WithSize(Math.Max(Width, 1), Math.Max(Height, 1));
            p.Placement = Placement == PlacementType.FreeFloating ? ClosedXML.Excel.Drawings.XLPicturePlacement.FreeFloating
                : Placement == PlacementType.MoveAndSize ? ClosedXML.Excel.Drawings.XLPicturePlacement.MoveAndSize : ClosedXML.Excel.Drawings.XLPicturePlacement.Move;
            if (!string.IsNullOrEmpty(Name) && !target.Pictures.Any(x => x != p && x.Name == Name)) p.Name = Name;
            return p;
        }
    }

    public class ArcShape : Shape { }
    public class Button : Shape { }
    public class CheckBox : Shape { public bool Value { get; set; } }
    public class ComboBox : Shape { public int SelectedIndex { get; set; } = -1; }
    public class GroupBox : Shape { }
    public class Label : Shape { }
    public class LineShape : Shape { }
    public class ListBox : Shape { public int SelectedIndex { get; set; } = -1; }
    public class OleObject : Shape { internal byte[] ImageData; public string SourceFullName { get; set; } }
    public class Oval : Shape { }
    public class RadioButton : Shape { public bool IsChecked { get; set; } }
    public class RectangleShape : Shape { }
    public class ScrollBar : Shape { public int CurrentValue { get; set; } }
    public class Spinner : Shape { public int CurrentValue { get; set; } }
    public class TextBox : Shape { }
    public class GroupShape : Shape
    {
        internal List<Shape> Items = new List<Shape>();
        public Shape[] GetGroupedShapes() => Items.ToArray();
    }

    public class ShapeCollection : CollectionBase<Shape>
    {
        readonly Worksheet _sheet;
        internal ShapeCollection(Worksheet sheet) { _sheet = sheet; }
        internal List<Shape> List => InnerList;

        public Shape this[string name] => InnerList.FirstOrDefault(s => s.Name == name);

        internal void ReplaceAll(List<Shape> shapes)
        {
            InnerList.Clear();
            foreach (var s in shapes) { s.Sheet = _sheet; InnerList.Add(s); }
        }

        /// <summary>Moves the pictures ClosedXML read from the file into this collection.</summary>
        internal void TakePictures()
        {
            foreach (var xp in _sheet.X.Pictures.ToList())
            {
                var p = Picture.FromData(xp.ImageStream.ToArray());
                p.Sheet = _sheet;
                p.Name = xp.Name;
                p.UpperLeftRow = xp.TopLeftCell.Address.RowNumber - 1;
                p.UpperLeftColumn = xp.TopLeftCell.Address.ColumnNumber - 1;
                var off = xp.GetOffset(ClosedXML.Excel.Drawings.XLMarkerPosition.TopLeft);
                p.Left = off.X; p.Top = off.Y;
                p.Width = xp.Width; p.Height = xp.Height;
                p.Placement = xp.Placement == ClosedXML.Excel.Drawings.XLPicturePlacement.FreeFloating ? PlacementType.FreeFloating
                    : xp.Placement == ClosedXML.Excel.Drawings.XLPicturePlacement.Move ? PlacementType.Move : PlacementType.MoveAndSize;
                InnerList.Add(p);
                xp.Delete();
            }
        }

        /// <summary>After rows are inserted (count &gt; 0) or deleted (count &lt; 0) at index, moves the shapes anchored at or below it, within the given columns.</summary>
        internal void ShiftRows(int index, int count, int firstColumn, int lastColumn)
        {
            foreach (var s in InnerList)
                if (s.Placement != PlacementType.FreeFloating && s.UpperLeftRow >= index && s.UpperLeftColumn >= firstColumn && s.UpperLeftColumn <= lastColumn)
                    s.UpperLeftRow = Math.Max(index + Math.Min(count, 0), s.UpperLeftRow + count);
        }

        internal void ShiftColumns(int index, int count, int firstRow, int lastRow)
        {
            foreach (var s in InnerList)
                if (s.Placement != PlacementType.FreeFloating && s.UpperLeftColumn >= index && s.UpperLeftRow >= firstRow && s.UpperLeftRow <= lastRow)
                    s.UpperLeftColumn = Math.Max(index + Math.Min(count, 0), s.UpperLeftColumn + count);
        }

        /// <summary>Copies the source's shapes anchored in the area, moved by the given offsets.</summary>
        internal void CopyFrom(ShapeCollection source, int r1, int c1, int r2, int c2, int dRow, int dCol)
        {
            foreach (var s in source.InnerList.ToList())
                if (s.UpperLeftRow >= r1 && s.UpperLeftRow <= r2 && s.UpperLeftColumn >= c1 && s.UpperLeftColumn <= c2)
                {
                    var c = s.CloneShape();
                    c.Sheet = _sheet;
                    c.UpperLeftRow += dRow;
                    c.UpperLeftColumn += dCol;
                    InnerList.Add(c);
                }
        }

        T Add<T>(T s, MsoDrawingType type, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) where T : Shape
        {
            s.Sheet = _sheet;
            s.MsoDrawingType = type;
            s.UpperLeftRow = upperLeftRow; s.Top = top; s.UpperLeftColumn = upperLeftColumn; s.Left = left;
            s.Height = height; s.Width = width;
            s.Name = type + " " + (InnerList.Count + 1);
            InnerList.Add(s);
            return s;
        }

        public ArcShape AddArc(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new ArcShape(), MsoDrawingType.Arc, upperLeftRow, top, upperLeftColumn, left, height, width);
        public Shape AddAutoShape(AutoShapeType type, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            var s = Add(new Shape(), MsoDrawingType.CellsDrawing, upperLeftRow, top, upperLeftColumn, left, height, width);
            s.AutoShapeType = type;
            return s;
        }
        public Shape AddAutoShapeInChart(AutoShapeType type, int top, int left, int height, int width)
        {
            var s = AddAutoShape(type, 0, top, 0, left, height, width);
            s.IsInChart = true;
            return s;
        }
        public Button AddButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new Button(), MsoDrawingType.Button, upperLeftRow, top, upperLeftColumn, left, height, width);
        public CheckBox AddCheckBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new CheckBox(), MsoDrawingType.CheckBox, upperLeftRow, top, upperLeftColumn, left, height, width);
        public ComboBox AddComboBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new ComboBox(), MsoDrawingType.ComboBox, upperLeftRow, top, upperLeftColumn, left, height, width);
        public GroupBox AddGroupBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new GroupBox(), MsoDrawingType.GroupBox, upperLeftRow, top, upperLeftColumn, left, height, width);
        public Label AddLabel(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new Label(), MsoDrawingType.Label, upperLeftRow, top, upperLeftColumn, left, height, width);
        public Label AddLabelInChart(int top, int left, int height, int width) { var s = AddLabel(0, top, 0, left, height, width); s.IsInChart = true; return s; }
        public LineShape AddLine(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new LineShape(), MsoDrawingType.Line, upperLeftRow, top, upperLeftColumn, left, height, width);
        public ListBox AddListBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new ListBox(), MsoDrawingType.ListBox, upperLeftRow, top, upperLeftColumn, left, height, width);
        public Oval AddOval(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new Oval(), MsoDrawingType.Oval, upperLeftRow, top, upperLeftColumn, left, height, width);
        public RadioButton AddRadioButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new RadioButton(), MsoDrawingType.RadioButton, upperLeftRow, top, upperLeftColumn, left, height, width);
        public RectangleShape AddRectangle(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new RectangleShape(), MsoDrawingType.Rectangle, upperLeftRow, top, upperLeftColumn, left, height, width);
        public ScrollBar AddScrollBar(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new ScrollBar(), MsoDrawingType.ScrollBar, upperLeftRow, top, upperLeftColumn, left, height, width);
        public Spinner AddSpinner(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new Spinner(), MsoDrawingType.Spinner, upperLeftRow, top, upperLeftColumn, left, height, width);
        public TextBox AddTextBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new TextBox(), MsoDrawingType.TextBox, upperLeftRow, top, upperLeftColumn, left, height, width);
        public TextBox AddTextBoxInChart(int top, int left, int height, int width) { var s = AddTextBox(0, top, 0, left, height, width); s.IsInChart = true; return s; }
        public Shape AddShape(MsoDrawingType type, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width) => Add(new Shape(), type, upperLeftRow, top, upperLeftColumn, left, height, width);
        public Shape AddShapeInChart(MsoDrawingType type, PlacementType placement, int left, int top, int right, int bottom)
        {
            var s = AddShape(type, 0, top, 0, left, bottom - top, right - left);
            s.Placement = placement; s.IsInChart = true;
            return s;
        }
        public Shape AddShapeInChart(MsoDrawingType type, PlacementType placement, int left, int top, int right, int bottom, byte[] imageData)
        {
            if (type == MsoDrawingType.Picture && imageData != null)
            {
                var p = AddPictureData(imageData, 0, 0);
                p.Left = left; p.Top = top; p.Width = right - left; p.Height = bottom - top; p.Placement = placement; p.IsInChart = true;
                return p;
            }
            return AddShapeInChart(type, placement, left, top, right, bottom);
        }
        public Shape AddTextEffect(MsoPresetTextEffect effect, string text, string fontName, int size, bool fontBold, bool fontItalic, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width)
        {
            // The effect, font name, size, bold and italic arguments are ignored in this stub,
            // which adds a plain text box holding the text, unlike Aspose.Cells, which creates a
            // WordArt text effect styled with them.
            var s = AddTextBox(upperLeftRow, top, upperLeftColumn, left, height, width);
            s.Text = text;
            return s;
        }
        public Shape AddTextEffectInChart(MsoPresetTextEffect effect, string text, string fontName, int size, bool fontBold, bool fontItalic, int top, int left, int height, int width)
        {
            var s = AddTextEffect(effect, text, fontName, size, fontBold, fontItalic, 0, top, 0, left, height, width);
            s.IsInChart = true;
            return s;
        }
        public Shape AddFreeFloatingShape(MsoDrawingType type, int top, int left, int height, int width, byte[] imageData, bool isOriginalSize)
        {
            Shape s;
            if (type == MsoDrawingType.Picture && imageData != null)
            {
                var p = AddPictureData(imageData, 0, 0);
                p.Top = top; p.Left = left;
                if (!isOriginalSize) { p.Height = height; p.Width = width; }
                s = p;
            }
            else s = AddShape(type, 0, top, 0, left, height, width);
            s.Placement = PlacementType.FreeFloating;
            return s;
        }
        public OleObject AddOleObject(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width, byte[] imageData)
        {
            var o = Add(new OleObject(), MsoDrawingType.OleObject, upperLeftRow, top, upperLeftColumn, left, height, width);
            o.ImageData = imageData;
            return o;
        }
        public OleObject AddOleObjectWithLinkedImage(int upperLeftRow, int upperLeftColumn, int height, int width, string sourceFullName)
        {
            var o = Add(new OleObject(), MsoDrawingType.OleObject, upperLeftRow, 0, upperLeftColumn, 0, height, width);
            o.SourceFullName = sourceFullName;
            return o;
        }

        internal Picture AddPictureData(byte[] data, int upperLeftRow, int upperLeftColumn)
        {
            var p = Picture.FromData(data);
            p.Sheet = _sheet;
            p.UpperLeftRow = upperLeftRow;
            p.UpperLeftColumn = upperLeftColumn;
            p.Name = "Picture " + (InnerList.Count(s => s is Picture) + 1);
            InnerList.Add(p);
            return p;
        }

        static byte[] Read(Stream s) { var ms = new MemoryStream(); s.CopyTo(ms); return ms.ToArray(); }

        public Picture AddPicture(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, Stream stream)
        {
            var p = AddPictureData(Read(stream), upperLeftRow, upperLeftColumn);
            p.LowerRightRow = lowerRightRow;
            p.LowerRightColumn = lowerRightColumn;
            return p;
        }

        public Picture AddPicture(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale)
        {
            var p = AddPictureData(Read(stream), upperLeftRow, upperLeftColumn);
            p.WidthScale = widthScale;
            p.HeightScale = heightScale;
            return p;
        }

        public Picture AddPictureInChart(int top, int left, Stream stream, int widthScale, int heightScale)
        {
            var p = AddPicture(0, 0, stream, widthScale, heightScale);
            p.Top = top; p.Left = left; p.IsInChart = true;
            return p;
        }

        /// <summary>A picture that shows the file at sourceFullName (read now, since the file is stored inside the workbook).</summary>
        public Picture AddLinkedPicture(int upperLeftRow, int upperLeftColumn, int height, int width, string sourceFullName)
        {
            var p = AddPictureData(File.ReadAllBytes(sourceFullName), upperLeftRow, upperLeftColumn);
            p.Height = height; p.Width = width; p.SourceFullName = sourceFullName;
            return p;
        }

        public Shape AddCopy(Shape sourceShape, int upperLeftRow, int top, int upperLeftColumn, int left)
        {
            var c = sourceShape.CloneShape();
            c.Sheet = _sheet;
            c.UpperLeftRow = upperLeftRow; c.Top = top; c.UpperLeftColumn = upperLeftColumn; c.Left = left;
            InnerList.Add(c);
            return c;
        }

        static bool In(Shape s, CellArea ca) => s.UpperLeftRow >= ca.StartRow && s.UpperLeftRow <= ca.EndRow && s.UpperLeftColumn >= ca.StartColumn && s.UpperLeftColumn <= ca.EndColumn;

        public void CopyCommentsInRange(ShapeCollection shapes, CellArea ca, int destRow, int destColumn)
        {
            var src = shapes._sheet.X;
            for (int r = ca.StartRow; r <= ca.EndRow; r++)
                for (int c = ca.StartColumn; c <= ca.EndColumn; c++)
                {
                    var cell = src.Cell(r + 1, c + 1);
                    if (cell.HasComment)
                        _sheet.X.Cell(destRow + r - ca.StartRow + 1, destColumn + c - ca.StartColumn + 1).GetComment().AddText(cell.GetComment().Text);
                }
        }

        /// <summary>Copies the source shapes in the area to the destination cell; with isContained, only shapes wholly inside it.</summary>
        public void CopyInRange(ShapeCollection sourceShapes, CellArea ca, int destRow, int destColumn, bool isContained)
        {
            foreach (var s in sourceShapes.InnerList.ToList())
            {
                if (!In(s, ca)) continue;
                if (isContained && (s.LowerRightRow > ca.EndRow || s.LowerRightColumn > ca.EndColumn)) continue;
                AddCopy(s, destRow + s.UpperLeftRow - ca.StartRow, s.Top, destColumn + s.UpperLeftColumn - ca.StartColumn, s.Left);
            }
        }

        public void DeleteInRange(CellArea ca) => InnerList.RemoveAll(s => In(s, ca));
        public void DeleteShape(Shape shape) => InnerList.Remove(shape);

        public GroupShape Group(Shape[] groupItems)
        {
            var g = new GroupShape { Sheet = _sheet, MsoDrawingType = MsoDrawingType.Group };
            g.UpperLeftRow = groupItems.Min(s => s.UpperLeftRow);
            g.UpperLeftColumn = groupItems.Min(s => s.UpperLeftColumn);
            g.Items.AddRange(groupItems);
            foreach (var s in groupItems) InnerList.Remove(s);
            InnerList.Add(g);
            return g;
        }

        public void Ungroup(GroupShape group)
        {
            InnerList.Remove(group);
            InnerList.AddRange(group.Items);
        }

        /// <summary>Form controls take their linked cells' values when the workbook is drawn; nothing here holds a cell link, so there is nothing to refresh.</summary>
        public void UpdateSelectedValue() { }
    }

    /// <summary>The pictures among a sheet's shapes, read live from them.</summary>
    public class PictureCollection : CollectionBase<Picture>
    {
        readonly Worksheet _sheet;
        internal PictureCollection(Worksheet sheet) { _sheet = sheet; }

        protected override List<Picture> InnerList => _sheet.Shapes.List.OfType<Picture>().ToList();

        int Index(Picture p) => InnerList.IndexOf(p);

        public int Add(int upperLeftRow, int upperLeftColumn, string fileName) => Index(_sheet.Shapes.AddPictureData(File.ReadAllBytes(fileName), upperLeftRow, upperLeftColumn));
        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream)
        {
            var ms = new MemoryStream(); stream.CopyTo(ms);
            return Index(_sheet.Shapes.AddPictureData(ms.ToArray(), upperLeftRow, upperLeftColumn));
        }
        public int Add(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, Stream stream)
            => Index(_sheet.Shapes.AddPicture(upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn, stream));
        public int Add(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, string fileName)
        {
            using (var fs = File.OpenRead(fileName)) return Add(upperLeftRow, upperLeftColumn, lowerRightRow, lowerRightColumn, fs);
        }
        public int Add(int upperLeftRow, int upperLeftColumn, Stream stream, int widthScale, int heightScale)
            => Index(_sheet.Shapes.AddPicture(upperLeftRow, upperLeftColumn, stream, widthScale, heightScale));
        public int Add(int upperLeftRow, int upperLeftColumn, string fileName, int widthScale, int heightScale)
        {
            using (var fs = File.OpenRead(fileName)) return Add(upperLeftRow, upperLeftColumn, fs, widthScale, heightScale);
        }

        public override void Clear() => _sheet.Shapes.List.RemoveAll(s => s is Picture);
        public override void RemoveAt(int index) => _sheet.Shapes.List.Remove(InnerList[index]);
    }
}
