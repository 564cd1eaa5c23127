/*
 * Declares a COM-visible collection of Aspose shapes that also carries the list and search members
 * of ICollectionBase, declared again here so COM clients can call them. Most factory methods place
 * a shape by an upper-left row and column, each paired with a top or left offset, then a height
 * and width. The InChart variants take no cell and position by offsets alone. Further members copy
 * or delete shapes within a CellArea, group and ungroup shapes, and look a shape up by name.
 */
using Aspose.Cells;
using Aspose.Cells.Drawing;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace Garvovex.Cells.Wrapper
{
    [ComVisible(true), Guid("60346147-E436-49F3-84E5-53F397A7CBFA"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShapeCollection : ICollectionBase<Shape>, IList<Shape>, ICollection<Shape>, IEnumerable<Shape>, ICollection, IEnumerable
    {
        int Count { get; }
        bool IsReadOnly { get; }
        void Clear();
        bool Contains(Shape item);
        void CopyTo(Shape[] array, int arrayIndex);
        Shape this[int index] { get; }
        int IndexOf(Shape item);
        void RemoveAt(int index);
        int BinarySearch(Shape item);
        void CopyTo(Shape[] array);
        void CopyTo(int index, Shape[] array, int arrayIndex, int count);
        int IndexOf(Shape item, int index);
        int IndexOf(Shape item, int index, int count);
        int LastIndexOf(Shape item);
        int LastIndexOf(Shape item, int index);
        int LastIndexOf(Shape item, int index, int count);
        int Capacity { get; set; }
        /// <summary>
        /// Parameters alternate between cell and offset: row, top offset, column, left offset, then
        /// height and width. Swapping top and upperLeftColumn still compiles because all of them
        /// are int.
        /// </summary>
        ArcShape AddArc(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Shape AddAutoShape(AutoShapeType type, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Aspose.Cells.Drawing.Shape AddAutoShapeInChart(AutoShapeType type, int top, int left, int height, int width);
        Button AddButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        CheckBox AddCheckBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        ComboBox AddComboBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Aspose.Cells.Drawing.Shape AddCopy(Aspose.Cells.Drawing.Shape sourceShape, int upperLeftRow, int top, int upperLeftColumn, int left);
        /// <summary>
        /// AddFreeFloatingShape takes no cell and receives the image as a byte array, together with
        /// an isOriginalSize flag.
        /// </summary>
        Aspose.Cells.Drawing.Shape AddFreeFloatingShape(MsoDrawingType type, int top, int left, int height, int width, byte[] imageData, bool isOriginalSize);
        GroupBox AddGroupBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Label AddLabel(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Aspose.Cells.Drawing.Label AddLabelInChart(int top, int left, int height, int width);
        LineShape AddLine(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Picture AddLinkedPicture(int upperLeftRow, int upperLeftColumn, int height, int width, string sourceFullName);
        ListBox AddListBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        OleObject AddOleObject(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width, byte[] imageData);
        OleObject AddOleObjectWithLinkedImage(int upperLeftRow, int upperLeftColumn, int height, int width, string sourceFullName);
        Oval AddOval(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        /// <summary>
        /// The two AddPicture overloads differ in sizing: one fixes a lower-right cell, the other
        /// applies width and height scales.
        /// </summary>
        Picture AddPicture(int upperLeftRow, int upperLeftColumn, int lowerRightRow, int lowerRightColumn, System.IO.Stream stream);
        Picture AddPicture(int upperLeftRow, int upperLeftColumn, System.IO.Stream stream, int widthScale, int heightScale);
        Picture AddPictureInChart(int top, int left, System.IO.Stream stream, int widthScale, int heightScale);
        RadioButton AddRadioButton(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        RectangleShape AddRectangle(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        ScrollBar AddScrollBar(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Shape AddShape(MsoDrawingType type, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        /// <summary>
        /// Unlike the other InChart methods, these take a PlacementType and the four edges left,
        /// top, right and bottom, rather than top, left, height and width.
        /// </summary>
        Aspose.Cells.Drawing.Shape AddShapeInChart(MsoDrawingType type, PlacementType placement, int left, int top, int right, int bottom);
        Aspose.Cells.Drawing.Shape AddShapeInChart(MsoDrawingType type, PlacementType placement, int left, int top, int right, int bottom, byte[] imageData);
        Spinner AddSpinner(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        TextBox AddTextBox(int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Aspose.Cells.Drawing.TextBox AddTextBoxInChart(int top, int left, int height, int width);
        Shape AddTextEffect(MsoPresetTextEffect effect, string text, string fontName, int size, bool fontBold, bool fontItalic, int upperLeftRow, int top, int upperLeftColumn, int left, int height, int width);
        Shape AddTextEffectInChart(MsoPresetTextEffect effect, string text, string fontName, int size, bool fontBold, bool fontItalic, int top, int left, int height, int width);
        /// <summary>
        /// Both copy methods take a source IShapeCollection, a CellArea, and destRow and
        /// destColumn; only CopyInRange has the isContained flag.
        /// </summary>
        void CopyCommentsInRange(IShapeCollection shapes, CellArea ca, int destRow, int destColumn);
        void CopyInRange(IShapeCollection sourceShapes, CellArea ca, int destRow, int destColumn, bool isContained);
        void DeleteInRange(CellArea ca);
        void DeleteShape(Shape shape);
        /// <summary>
        /// Group takes an array of shapes and returns a GroupShape, the type that Ungroup accepts.
        /// </summary>
        Aspose.Cells.Drawing.GroupShape Group(Aspose.Cells.Drawing.Shape[] groupItems);
        void Ungroup(GroupShape group);
        void UpdateSelectedValue();
        /// <summary>
        /// Name lookup that sits alongside the integer indexer.
        /// </summary>
        Shape this[string name] { get; }
    }
}
