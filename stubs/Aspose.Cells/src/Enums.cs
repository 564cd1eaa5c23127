// Stands in for the enums and small option types of Aspose.Cells (a paid spreadsheet library) that
// the JaldaRex code names; the work behind them is done by ClosedXML and NPOI (see Workbook.cs).
using System;

namespace Aspose.Cells
{
    /// <summary>Licensing is not needed by the replacement: SetLicense accepts the call and does nothing.</summary>
    public class License
    {
        /// <summary>
        /// Neither overload reads the stream or the file, and neither checks anything, so a missing
        /// or invalid license goes unnoticed in this stub. Aspose.Cells, by contrast, loads the
        /// license and throws when it cannot find or accept it.
        /// </summary>
        public void SetLicense(System.IO.Stream stream) { }
        public void SetLicense(string licenseName) { }
    }

    public enum SaveFormat { Auto, Csv, Xlsx, Xlsm, Xltx, Xltm, Excel97To2003, Pdf, Html, Tiff, TabDelimited, Unknown }
    public enum FileFormatType { Unknown, Csv, Xlsx, Xlsm, Xltx, Xltm, Excel97To2003, Pdf, Html, Tiff, TabDelimited, Ods }
    public enum LoadFormat { Auto, Csv, Xlsx, Excel97To2003, Excel = Excel97To2003, TabDelimited, Html, Unknown }
    public enum ShiftType { None, Down, Left, Right, Up }
    public enum SheetType { Worksheet, Chart, VB, Dialog, Other }
    public enum ProtectionType { All, Contents, Objects, Scenarios, Structure, Window, None }
    public enum CellValueType { IsBool, IsDateTime, IsError, IsNull, IsNumeric, IsString, IsUnknown }
    public enum TextAlignmentType { General, Bottom, Center, CenterAcross, Distributed, Fill, Justify, Left, Right, Top }
    public enum FontUnderlineType { None, Single, Double, Accounting, DoubleAccounting }
    public enum MemorySetting { Normal, MemoryPreference }
    public enum CountryCode { Default = 0, USA = 1, Turkey = 90 }
    public enum CellBorderType { None, Thin, Medium, Dashed, Dotted, Thick, Double, Hair, MediumDashed, DashDot, MediumDashDot, DashDotDot, MediumDashDotDot, SlantedDashDot }
    public enum BorderType { LeftBorder, RightBorder, TopBorder, BottomBorder, DiagonalDown, DiagonalUp, Horizontal, Vertical }
    public enum BackgroundType { None, Solid, Gray50, Gray75, Gray25, HorizontalStripe, VerticalStripe, ReverseDiagonalStripe, DiagonalStripe, DiagonalCrosshatch, ThickDiagonalCrosshatch, ThinHorizontalStripe, ThinVerticalStripe, ThinReverseDiagonalStripe, ThinDiagonalStripe, ThinHorizontalCrosshatch, ThinDiagonalCrosshatch, Gray12, Gray6 }
    public enum PasteType { All, AllExceptBorders, ColumnWidths, Comments, Formats, Formulas, Values, Validation }
    public enum LookAtType { Contains, EndWith, EntireContent, StartWith }
    public enum LookInType { Comments, Formulas, OnlyFormulas, Values, ValuesExcludeFormulaCell, OriginalValues }
    public enum PaperSizeType { PaperLetter = 1, PaperLetterSmall = 2, PaperTabloid = 3, PaperLedger = 4, PaperLegal = 5, PaperStatement = 6, PaperExecutive = 7, PaperA3 = 8, PaperA4 = 9, PaperA4Small = 10, PaperA5 = 11, PaperB4 = 12, PaperB5 = 13 }
    public enum PageOrientationType { Landscape, Portrait }

    /// <summary>A rectangle of cells with inclusive zero-based bounds.</summary>
    public struct CellArea
    {
        public int StartRow;
        public int StartColumn;
        public int EndRow;
        public int EndColumn;

        public static CellArea CreateCellArea(int startRow, int startColumn, int endRow, int endColumn)
        {
            return new CellArea { StartRow = startRow, StartColumn = startColumn, EndRow = endRow, EndColumn = endColumn };
        }

        public static CellArea CreateCellArea(string startCellName, string endCellName)
        {
            CellsHelper.CellNameToIndex(startCellName, out int r1, out int c1);
            CellsHelper.CellNameToIndex(endCellName, out int r2, out int c2);
            return CreateCellArea(r1, c1, r2, c2);
        }

        public override string ToString() => CellsHelper.CellIndexToName(StartRow, StartColumn) + ":" + CellsHelper.CellIndexToName(EndRow, EndColumn);
    }

    public class PasteOptions
    {
        public PasteType PasteType { get; set; } = PasteType.All;
        public bool SkipBlanks { get; set; }
        public bool Transpose { get; set; }
    }

    public class AutoFitterOptions
    {
        public bool OnlyAuto { get; set; }
        public bool IgnoreHidden { get; set; }
        public bool AutoFitMergedCells { get; set; }
    }

    public class LoadOptions
    {
        public LoadOptions() { }
        public LoadOptions(LoadFormat loadFormat) { LoadFormat = loadFormat; }
        public LoadFormat LoadFormat { get; set; }
        public string Password { get; set; }
        public MemorySetting MemorySetting { get; set; }
        public CountryCode Region { get; set; }
    }

    public class TxtLoadOptions : LoadOptions
    {
        public TxtLoadOptions() : base(LoadFormat.Csv) { }
        public TxtLoadOptions(LoadFormat loadFormat) : base(loadFormat) { }
        public char Separator { get; set; } = ',';
        public string SeparatorString { get => Separator.ToString(); set => Separator = string.IsNullOrEmpty(value) ? ',' : value[0]; }
        public bool ConvertNumericData { get; set; } = true;
        public bool ConvertDateTimeData { get; set; } = true;
        public System.Text.Encoding Encoding { get; set; }
        public bool IsMultiEncoded { get; set; }
    }

    public class SaveOptions
    {
        protected SaveOptions(SaveFormat format) { SaveFormat = format; }
        public SaveFormat SaveFormat { get; protected set; }
        public bool CreateDirectory { get; set; }
    }

    public class OoxmlSaveOptions : SaveOptions
    {
        public OoxmlSaveOptions() : base(SaveFormat.Xlsx) { }
        public OoxmlSaveOptions(SaveFormat format) : base(format) { }
    }

    public class XlsSaveOptions : SaveOptions
    {
        public XlsSaveOptions() : base(SaveFormat.Excel97To2003) { }
    }

    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlSaveOptions() : base(SaveFormat.Html) { }
        public HtmlSaveOptions(SaveFormat format) : base(format) { }
        public bool ExportImagesAsBase64 { get; set; }
        public bool ExportActiveWorksheetOnly { get; set; }
    }

    public class TxtSaveOptions : SaveOptions
    {
        public TxtSaveOptions() : base(SaveFormat.Csv) { }
        public TxtSaveOptions(SaveFormat format) : base(format) { }
        public char Separator { get; set; } = ',';
    }

    public class PdfSaveOptions : SaveOptions
    {
        public PdfSaveOptions() : base(SaveFormat.Pdf) { }
        public PdfSaveOptions(SaveFormat format) : base(SaveFormat.Pdf) { }
        public System.Drawing.Imaging.ImageFormat ImageType { get; set; }
        public Rendering.PdfSecurity.PdfSecurityOptions SecurityOptions { get; set; }
        /// <summary>Zero-based first page; PageCount pages from it (0 = all).</summary>
        public int PageIndex { get; set; }
        public int PageCount { get; set; }
        public bool OnePagePerSheet { get; set; }
        public bool AllColumnsInOnePagePerSheet { get; set; }
    }

    /// <summary>Calculation hook of the original API; the replacement evaluates formulas with ClosedXML and calls nothing here.</summary>
    public interface ICustomFunction
    {
        object CalculateCustomFunction(string functionName, System.Collections.ArrayList paramsList, System.Collections.ArrayList contextObjects);
    }

    /// <summary>One conditional format of a sheet (its rules and the areas they cover).</summary>
    public class FormatConditionCollection
    {
        readonly ClosedXML.Excel.IXLConditionalFormat _cf;
        readonly ClosedXML.Excel.IXLWorksheet _ws;
        internal FormatConditionCollection(ClosedXML.Excel.IXLConditionalFormat cf, ClosedXML.Excel.IXLWorksheet ws) { _cf = cf; _ws = ws; }
        public int RangeCount => System.Linq.Enumerable.Count(_cf.Ranges);
        /// <summary>Extends the format to one more area of the sheet; returns the area's index.</summary>
        public int AddArea(CellArea cellArea)
        {
            _cf.Ranges.Add(_ws.Range(cellArea.StartRow + 1, cellArea.StartColumn + 1, cellArea.EndRow + 1, cellArea.EndColumn + 1));
            return RangeCount - 1;
        }
    }

    public class FindOptions
    {
        public bool CaseSensitive { get; set; }
        public bool RegexKey { get; set; }
        public LookAtType LookAtType { get; set; } = LookAtType.Contains;
        public LookInType LookInType { get; set; } = LookInType.Values;
        public bool SeachOrderByRows { get; set; } = true;
        public bool SearchNext { get; set; } = true;
        public bool SearchBackward { get; set; }
        internal CellArea? Range;
        public void SetRange(CellArea cellArea) { Range = cellArea; }
        public CellArea GetRange() => Range ?? CellArea.CreateCellArea(0, 0, -1, -1);
    }
}
