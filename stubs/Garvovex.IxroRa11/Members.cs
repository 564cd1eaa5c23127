// Stands in for the IxroRa BI host's COM interop assembly: members of its dispatch interfaces that
// the JaldaRex IxroRa adapter reads or calls (array counts and items, property-bag values, object
// properties, variable content), with the types the adapter uses them as.
using System;

namespace Garvovex.IxroRa11
{
    public partial interface IArrayOfArrayOfMainExpressionData { int Count { get; } }
    public partial interface IArrayOfMainExpressionData { int Count { get; } IMainExpressionData this[int Index] { get; } }
    public partial interface IArrayOfChartDimensionDataDef { int Count { get; } IChartDimensionDataDef this[int Index] { get; } }
    public partial interface IArrayOfContainerItemDef { int Count { get; } IContainerItemDef this[int Index] { get; } }
    public partial interface IArrayOfDocListEntry { int Count { get; } IDocListEntry this[int Index] { get; } }
    public partial interface IArrayOfFieldAttributes { int Count { get; } IFieldAttributes this[int Index] { get; } }
    public partial interface IArrayOfFieldDefEx { int Count { get; } IFieldDefEx this[int Index] { get; } }
    public partial interface IArrayOfFieldDescription { int Count { get; } IFieldDescription this[int Index] { get; } }
    public partial interface IArrayOfFieldValue { int Count { get; } IFieldValue this[int Index] { get; } IFieldValue Add(); }
    public partial interface IArrayOfFrameParentDef { int Count { get; } IFrameParentDef this[int Index] { get; } }
    public partial interface IArrayOfLTableColLayout { int Count { get; } ILTableColLayout this[int Index] { get; } }
    public partial interface IArrayOfReport { int Count { get; } IReport this[int Index] { get; } }
    public partial interface IArrayOfReportPage { int Count { get; } IReportPage this[int Index] { get; } IReportPage Add(); }
    public partial interface IArrayOfVariableDescription { int Count { get; } IVariableDescription this[int Index] { get; } }
    public partial interface IArrayOfBookmarkFieldItem { int Count { get; } IBookmarkFieldItem this[int Index] { get; } }

    public partial interface IDocListEntry { string DocName { get; } }
    public partial interface IReportPage { }
    public partial interface IBookmarkFieldItem { IFieldDefEx Def { get; } }

    public partial interface IBookmark
    {
        string Id { get; set; }
        string Name { get; set; }
        string InfoText { get; set; }
        bool ApplyAdditive { get; set; }
        IArrayOfBookmarkFieldItem FieldItems { get; }
    }

    public partial interface IReport
    {
        string Id { get; set; }
        string Name { get; set; }
    }

    public partial interface IReturn2 { object Data { get; } int Default { get; } }
    public partial interface IReturn5 { object FieldNames { get; } }
    public partial interface IReturn7 { IBookmark Bookmark { get; } }
    public partial interface IRCTableInfo { object ColumnWidths { get; } }
    public partial interface IRCCell { bool IsNull { get; } bool IsNum { get; } double Number { get; } string Text { get; } }
    public partial interface IStringValue { string v { get; set; } }
    public partial interface IValueExpr { string v { get; set; } }
    public partial interface ICondDef { bool Always { get; set; } IValueExpr Expression { get; } }
    public partial interface ICondExDef { string Expression { get; } }
    public partial interface IFrame { string ObjectId { get; set; } ICondDef Show { get; } }
    public partial interface IDocLayout { string QvUser { get; } }
    public partial interface IDocumentProperties { string FileName { get; } }
    public partial interface IExpressionData { string Comment { get; set; } bool Enable { get; set; } }
    public partial interface IFieldDefEx { string Name { get; set; } }
    public partial interface IFieldDescription { string Name { get; } }
    public partial interface IVariableDescription { string Name { get; } }
    public partial interface ISheetProperties { string Name { get; set; } string SheetId { get; set; } }
    public partial interface ITableBoxLayout { bool SuppressHeader { get; set; } }
    public partial interface IChartDimensionDataDef { bool ShowLabel { get; set; } short LabelAdjust { get; set; } short TextAdjust { get; set; } short NumAdjust { get; set; } }
    public partial interface IExpressionVisualDef { short LabelAdjust { get; set; } short TextAdjust { get; set; } short NumAdjust { get; set; } }
    public partial interface ILTableColLayout { short LabelAdjust { get; set; } short TextAdjust { get; set; } short NumAdjust { get; set; } }
    public partial interface IChartProperties { bool ImageSkipEmptyRows { get; set; } bool WebSkipEmptyRows { get; set; } bool XlsSkipEmptyRows { get; set; } }
    public partial interface ITableProperties { bool SuppressHeader { get; set; } bool ImageSkipEmptyRows { get; set; } bool WebSkipEmptyRows { get; set; } bool XlsSkipEmptyRows { get; set; } }

    public partial interface IFastChange
    {
        bool Bar { get; set; }
        bool Block { get; set; }
        bool Combo { get; set; }
        bool Funnel { get; set; }
        bool Gauge { get; set; }
        bool Grid { get; set; }
        bool Line { get; set; }
        bool Mekko { get; set; }
        bool Pie { get; set; }
        bool Pivot { get; set; }
        bool Radar { get; set; }
        bool Scatter { get; set; }
        bool Straight { get; set; }
    }

    public partial interface IBookmarkObjectLayout { IFrame Frame { get; } }
    public partial interface ICurrentSelectionLayout { IFrame Frame { get; } }
    public partial interface ICustomObjectLayout { IFrame Frame { get; } }
    public partial interface IInputBoxLayout { IFrame Frame { get; } }
    public partial interface ILineArrowLayout { IFrame Frame { get; } }
    public partial interface IListBoxLayout { IFrame Frame { get; } }
    public partial interface IMultiBoxLayout { IFrame Frame { get; } }
    public partial interface ISliderLayout { IFrame Frame { get; } }
    public partial interface IStatisticsBoxLayout { IFrame Frame { get; } }
    public partial interface ITextObjectLayout { IFrame Frame { get; } }
    public partial interface IBookmarkObjectProperties { IBookmarkObjectLayout Layout { get; } }
    public partial interface ICustomObjectProperties { ICustomObjectLayout Layout { get; } }
    public partial interface ISearchObjectProperties { IFrame Frame { get; } }

    public partial interface BookmarkObject
    {
        IBookmarkObjectProperties GetProperties();
        void SetProperties(IBookmarkObjectProperties _Properties);
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
    }

    public partial interface CustomObject
    {
        ICustomObjectProperties GetProperties();
        void SetProperties(ICustomObjectProperties _Properties);
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
    }

    public partial interface SearchObject
    {
        ISearchObjectProperties GetProperties();
        void SetProperties(ISearchObjectProperties _Properties);
        bool PrintEx(string _PrinterName, bool _ShowPrinterDlg);
    }

    public partial interface GraphBasics { IGraphProperties GetProperties(); }
    public partial interface Graph { IGraphProperties GetProperties(); }
    public partial interface StraightTableBox { IGraphProperties GetProperties(); }
    public partial interface PivotTableBox { IGraphProperties GetProperties(); }

    public partial interface Variable
    {
        IVariableValue GetContent();
        string GetRawContent();
        void SetContent(string _Content, bool _Recalculate);
        IVariableProperties GetProperties();
        void SetProperties(IVariableProperties _Properties);
    }

    public partial interface Field { int GetNoOfNumericValues(); FieldBg GetBackgroundColor(int _TextColor); }
    public partial interface FieldBg { bool IsNumeric { get; } int SortBy { get; } }
    public partial interface IFieldProperties { FieldMeans Means { get; } }
    public partial interface IFieldFlags { bool HasSelection { get; } }

    public partial interface IVariableValue { string String { get; } bool IsNum { get; } double Number { get; } }

    // Every kind of sheet object is also a sheet object.
    public partial interface ListBox : SheetObject { }
    public partial interface MultiBox : SheetObject { }
    public partial interface StatisticsBox : SheetObject { }
    public partial interface TableBox : SheetObject { }
    public partial interface Button : SheetObject { }
    public partial interface TextObject : SheetObject { }
    public partial interface CurrentSelection : SheetObject { }
    public partial interface InputBox : SheetObject { }
    public partial interface LineArrow : SheetObject { }
    public partial interface PivotTableBox : SheetObject { }
    public partial interface StraightTableBox : SheetObject { }
    public partial interface CustomObject : SheetObject { }
    public partial interface BookmarkObject : SheetObject { }
    public partial interface SearchObject : SheetObject { }
    public partial interface Slider : SheetObject { }
    public partial interface Container : SheetObject { }
    public partial interface Graph : SheetObject { }
    public partial interface GraphBasics : SheetObject { }

    /// <summary>What a field holds; only NORMAL fields take a number format.</summary>
    public enum FieldMeans : short
    {
        NORMAL = 0
    }

    /// <summary>Kinds of a conditional definition: never, always, or on a condition.</summary>
    public enum CondExDefTypeEnum : short
    {
        COND_EX_FALSE = 0,
        COND_EX_TRUE,
        COND_EX_COND
    }
}
