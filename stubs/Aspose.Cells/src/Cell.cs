// Stands in for Aspose.Cells.Cell and Range (a paid spreadsheet library): one cell or a rectangle of a
// sheet, zero-based, read and written through ClosedXML.
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ClosedXML.Excel;

namespace Aspose.Cells
{
    public class Cell
    {
        readonly Cells _cells;
        internal Cell(Cells cells, int row, int column)
        {
            if (row < 0 || column < 0 || row >= cells.RowLimit || column >= cells.ColumnLimit)
                throw new CellsException($"Invalid cell position ({row}, {column}).");
            _cells = cells;
            Row = row;
            Column = column;
        }

        internal IXLCell X => _cells.X.Cell(Row + 1, Column + 1);
        public int Row { get; }
        public int Column { get; }
        public Worksheet Worksheet => _cells.Sheet;
        public string Name => CellsHelper.CellIndexToName(Row, Column);

        internal static string Text(IXLCell c)
        {
            var v = c.Value;
            switch (v.Type)
            {
                case XLDataType.Blank: return "";
                case XLDataType.Text: return v.GetText();
                case XLDataType.Number: return v.GetNumber().ToString(CultureInfo.InvariantCulture);
                case XLDataType.Boolean: return v.GetBoolean() ? "TRUE" : "FALSE";
                default: return c.GetFormattedString();
            }
        }

        public object Value
        {
            get
            {
                var v = X.Value;
                switch (v.Type)
                {
                    case XLDataType.Blank: return null;
                    case XLDataType.Boolean: return v.GetBoolean();
                    case XLDataType.Number: return v.GetNumber();
                    case XLDataType.Text: return v.GetText();
                    case XLDataType.DateTime: return v.GetDateTime();
                    case XLDataType.TimeSpan: return v.GetTimeSpan().TotalDays;
                    // This gives '#' plus the ClosedXML error name in upper case, for example
                    // XLError.DivisionByZero gives "#DIVISIONBYZERO", whereas Aspose.Cells returns
                    // the error as Excel shows it, such as "#DIV/0!".
                    case XLDataType.Error: return "#" + v.GetError().ToString().ToUpperInvariant();
                }
                return null;
            }
            set => PutValue(value);
        }

        public CellValueType Type
        {
            get
            {
                switch (X.DataType)
                {
                    case XLDataType.Blank: return CellValueType.IsNull;
                    case XLDataType.Boolean: return CellValueType.IsBool;
                    case XLDataType.Number: return X.Style.NumberFormat.NumberFormatId is int id && id >= 14 && id <= 22 ? CellValueType.IsDateTime : CellValueType.IsNumeric;
                    case XLDataType.DateTime: return CellValueType.IsDateTime;
                    case XLDataType.TimeSpan: return CellValueType.IsNumeric;
                    case XLDataType.Text: return CellValueType.IsString;
                    case XLDataType.Error: return CellValueType.IsError;
                }
                return CellValueType.IsUnknown;
            }
        }

        public string StringValue => Text(X) == "" ? "" : X.GetFormattedString();
        public string DisplayStringValue => X.GetFormattedString();
        public double DoubleValue
        {
            get
            {
                var v = X.Value;
                if (v.IsNumber) return v.GetNumber();
                if (v.IsDateTime) return v.GetDateTime().ToOADate();
                if (v.IsTimeSpan) return v.GetTimeSpan().TotalDays;
                if (v.IsBoolean) return v.GetBoolean() ? 1 : 0;
                if (v.IsText && double.TryParse(v.GetText(), NumberStyles.Any, CultureInfo.CurrentCulture, out var d)) return d;
                throw new CellsException("The cell does not hold a number.");
            }
        }
        public float FloatValue => (float)DoubleValue;
        public int IntValue => (int)DoubleValue;
        public bool BoolValue
        {
            get
            {
                var v = X.Value;
                if (v.IsBoolean) return v.GetBoolean();
                if (v.IsNumber) return v.GetNumber() != 0;
                if (v.IsText && bool.TryParse(v.GetText(), out var b)) return b;
                throw new CellsException("The cell does not hold a boolean.");
            }
        }
        public DateTime DateTimeValue
        {
            get
            {
                var v = X.Value;
                if (v.IsDateTime) return v.GetDateTime();
                if (v.IsNumber) return DateTime.FromOADate(v.GetNumber());
                if (v.IsText && DateTime.TryParse(v.GetText(), out var d)) return d;
                throw new CellsException("The cell does not hold a date.");
            }
        }

        public string Formula
        {
            get => X.HasFormula ? "=" + X.FormulaA1 : null;
            set { if (string.IsNullOrEmpty(value)) X.FormulaA1 = null; else X.FormulaA1 = value.StartsWith("=") ? value.Substring(1) : value; }
        }
        public bool IsFormula => X.HasFormula;
        public bool IsMerged => X.IsMerged();

        /// <summary>The value as html text: bold, italic and underline of the cell font become tags.</summary>
        public string HtmlString
        {
            // Only bold, italic and underline of the whole cell become tags here; Aspose.Cells
            // also writes font name, size and colour and the formatting of each rich-text run.
            get
            {
                var s = WebUtility.HtmlEncode(DisplayStringValue).Replace("\n", "<br>");
                var f = X.Style.Font;
                if (f.Bold) s = "<b>" + s + "</b>";
                if (f.Italic) s = "<i>" + s + "</i>";
                if (f.Underline != XLFontUnderlineValues.None) s = "<u>" + s + "</u>";
                return s;
            }
            set
            {
                // A tag anywhere in the text styles the whole cell, and all other markup, such as
                // font or colour tags, is stripped. Formatting is only ever switched on, never
                // off. Aspose.Cells keeps such formatting per run of characters.
                var text = Regex.Replace(value ?? "", "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
                var lower = text.ToLowerInvariant();
                if (lower.Contains("<b>") || lower.Contains("<strong>")) X.Style.Font.Bold = true;
                if (lower.Contains("<i>") || lower.Contains("<em>")) X.Style.Font.Italic = true;
                if (lower.Contains("<u>")) X.Style.Font.Underline = XLFontUnderlineValues.Single;
                PutValue(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
            }
        }

        public void PutValue(bool boolValue) => X.Value = boolValue;
        public void PutValue(int intValue) => X.Value = intValue;
        public void PutValue(double doubleValue) => X.Value = doubleValue;
        public void PutValue(DateTime dateTime)
        {
            X.Value = dateTime;
            if (X.Style.NumberFormat.NumberFormatId == 0 && string.IsNullOrEmpty(X.Style.NumberFormat.Format))
                X.Style.NumberFormat.NumberFormatId = 22;
        }
        public void PutValue(string stringValue) => PutValue(stringValue, false, true);
        public void PutValue(string stringValue, bool isConverted) => PutValue(stringValue, isConverted, true);

        /// <summary>With isConverted, text that reads as a number, boolean or date is stored as one.</summary>
        public void PutValue(string stringValue, bool isConverted, bool setStyle)
        {
            // setStyle is ignored in this stub. A converted date still gets number format 22
            // through PutValue(DateTime) when the cell has none, but a converted number keeps the
            // cell's format. Aspose.Cells uses setStyle to decide whether a matching number format
            // is set.
            if (stringValue == null) { X.Value = Blank.Value; return; }
            if (isConverted)
            {
                if (double.TryParse(stringValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out var d)) { X.Value = d; return; }
                if (bool.TryParse(stringValue, out var b)) { X.Value = b; return; }
                if (DateTime.TryParse(stringValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out var dt)) { PutValue(dt); return; }
            }
            X.Value = stringValue;
        }

        public void PutValue(object objectValue)
        {
            switch (objectValue)
            {
                case null: X.Value = Blank.Value; break;
                case string s: PutValue(s); break;
                case bool b: PutValue(b); break;
                case DateTime d: PutValue(d); break;
                case byte _: case sbyte _: case short _: case ushort _: case int _: case uint _:
                case long _: case ulong _: case float _: case double _: case decimal _:
                    X.Value = Convert.ToDouble(objectValue, CultureInfo.InvariantCulture); break;
                default: X.Value = objectValue.ToString(); break;
            }
        }

        public Style GetStyle() => Style.From(X.Style);
        /// <summary>
        /// checkBorders is ignored here; in Aspose.Cells it makes the borders of neighbouring cells
        /// count toward this cell's style.
        /// </summary>
        public Style GetStyle(bool checkBorders) => GetStyle();
        /// <summary>The style as shown, with conditional formats left out.</summary>
        public Style GetDisplayStyle() => GetStyle();
        public void SetStyle(Style style) => style.ApplyTo(X.Style, null);
        public void SetStyle(Style style, bool explicitFlag) => style.ApplyTo(X.Style, null);
        public void SetStyle(Style style, StyleFlag flag) => style.ApplyTo(X.Style, flag);

        /// <summary>The conditional formats whose ranges cover this cell.</summary>
        public FormatConditionCollection[] GetFormatConditions()
        {
            var list = _cells.X.ConditionalFormats.Where(cf => cf.Ranges.Any(r => r.Contains(X))).Select(cf => new FormatConditionCollection(cf, _cells.X)).ToArray();
            return list.Length == 0 ? null : list;
        }

        public override bool Equals(object obj) => obj is Cell c && c._cells == _cells && c.Row == Row && c.Column == Column;
        public override int GetHashCode() => Row * 16411 + Column;
        public override string ToString() => "Aspose.Cells.Cell [ " + Name + "; " + Value + " ]";
    }

    public class Range
    {
        internal readonly Cells Owner;
        internal Range(Cells owner, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            Owner = owner;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        internal IXLRange X => Owner.XRange(FirstRow, FirstColumn, RowCount, ColumnCount);
        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }
        public Worksheet Worksheet => Owner.Sheet;
        public string Address => CellsHelper.CellIndexToName(FirstRow, FirstColumn) + ":" + CellsHelper.CellIndexToName(FirstRow + RowCount - 1, FirstColumn + ColumnCount - 1);
        /// <summary>
        /// Setting the name only stores it on this object, and no name is defined in the workbook,
        /// while Aspose.Cells creates a named range.
        /// </summary>
        public string Name { get; set; }

        /// <summary>A cell by its offset from the top-left corner.</summary>
        public Cell this[int rowOffset, int columnOffset] => Owner[FirstRow + rowOffset, FirstColumn + columnOffset];

        public void Copy(Range range) => Copy(range, new PasteOptions());

        /// <summary>Copies the source range here: values, formulas, formats and merged areas, or the part PasteType names.</summary>
        public void Copy(Range range, PasteOptions options)
        {
            Copying.CopyRange(range.X, Owner.X.Cell(FirstRow + 1, FirstColumn + 1), options?.PasteType ?? PasteType.All);
            if ((options?.PasteType ?? PasteType.All) == PasteType.All || options.PasteType == PasteType.ColumnWidths)
                for (int i = 0; i < range.ColumnCount && i < 200; i++)
                    Owner.SetColumnWidth(FirstColumn + i, range.Owner.GetColumnWidth(range.FirstColumn + i));
        }

        public void CopyData(Range range) => Copying.CopyRange(range.X, Owner.X.Cell(FirstRow + 1, FirstColumn + 1), PasteType.Formulas);
        public void CopyValue(Range range) => Copying.CopyRange(range.X, Owner.X.Cell(FirstRow + 1, FirstColumn + 1), PasteType.Values);
        public void CopyStyle(Range range) => Copying.CopyRange(range.X, Owner.X.Cell(FirstRow + 1, FirstColumn + 1), PasteType.Formats);

        /// <summary>The overlap with another range of the same sheet, or null when they do not meet.</summary>
        public Range Intersect(Range range)
        {
            if (range == null || range.Owner.Sheet != Owner.Sheet) return null;
            int r1 = Math.Max(FirstRow, range.FirstRow), c1 = Math.Max(FirstColumn, range.FirstColumn);
            int r2 = Math.Min(FirstRow + RowCount, range.FirstRow + range.RowCount) - 1;
            int c2 = Math.Min(FirstColumn + ColumnCount, range.FirstColumn + range.ColumnCount) - 1;
            if (r2 < r1 || c2 < c1) return null;
            return new Range(Owner, r1, c1, r2 - r1 + 1, c2 - c1 + 1);
        }

        public bool IsIntersect(Range range) => Intersect(range) != null;
        public void Merge() => X.Merge();
        public void UnMerge() => X.Unmerge();
        public void ApplyStyle(Style style, StyleFlag flag) => style.ApplyTo(X.Style, flag);
        public void SetStyle(Style style) => style.ApplyTo(X.Style, null);
        public void PutValue(string stringValue, bool isConverted, bool setStyle)
        {
            for (int r = 0; r < RowCount; r++) for (int c = 0; c < ColumnCount; c++) this[r, c].PutValue(stringValue, isConverted, setStyle);
        }
        public override string ToString() => "Aspose.Cells.Range [ " + Owner.Sheet.Name + "!" + Address + " ]";
    }

    static class Copying
    {
        /// <summary>Copies a ClosedXML range (from any workbook) to a target cell, whole or in part.</summary>
        internal static void CopyRange(IXLRange source, IXLCell target, PasteType pasteType)
        {
            int rows = source.RowCount(), cols = source.ColumnCount();
            var ws = target.Worksheet;
            int tr = target.Address.RowNumber, tc = target.Address.ColumnNumber;
            if (pasteType == PasteType.All && !(source.Worksheet == ws && Overlaps(source, tr, tc)))
            {
                source.CopyTo(target);
                return;
            }
            // Values or formats only, or an overlapping copy: go through a snapshot, cell by cell.
            var snap = new (XLCellValue v, string f, IXLStyle s)[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    var sc = source.Cell(r + 1, c + 1);
                    snap[r, c] = (sc.Value, sc.HasFormula ? sc.FormulaA1 : null, sc.Style);
                }
            var snapStyles = new XLStyleHolder[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    snapStyles[r, c] = new XLStyleHolder(snap[r, c].s);
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    var dc = ws.Cell(tr + r, tc + c);
                    var (v, f, _) = snap[r, c];
                    switch (pasteType)
                    {
                        case PasteType.Values:
                            dc.Value = v;
                            break;
                        case PasteType.Formats:
                        case PasteType.AllExceptBorders:
                            // AllExceptBorders still applies the whole style, borders included,
                            // while Aspose.Cells leaves the target's borders as they were.
                            snapStyles[r, c].ApplyTo(dc);
                            if (pasteType == PasteType.AllExceptBorders) { if (f != null) dc.FormulaA1 = f; else dc.Value = v; }
                            break;
                        case PasteType.Formulas:
                            if (f != null) dc.FormulaA1 = f; else dc.Value = v;
                            break;
                        default:
                            if (f != null) dc.FormulaA1 = f; else dc.Value = v;
                            snapStyles[r, c].ApplyTo(dc);
                            break;
                    }
                }
        }

        static bool Overlaps(IXLRange s, int tr, int tc)
        {
            int sr1 = s.RangeAddress.FirstAddress.RowNumber, sc1 = s.RangeAddress.FirstAddress.ColumnNumber;
            int sr2 = s.RangeAddress.LastAddress.RowNumber, sc2 = s.RangeAddress.LastAddress.ColumnNumber;
            int tr2 = tr + sr2 - sr1, tc2 = tc + sc2 - sc1;
            return !(tr2 < sr1 || tr > sr2 || tc2 < sc1 || tc > sc2);
        }

        /// <summary>A detached copy of a cell style.</summary>
        sealed class XLStyleHolder
        {
            readonly Style _style;
            public XLStyleHolder(IXLStyle s) { _style = Style.From(s); }
            public void ApplyTo(IXLCell c) => _style.ApplyTo(c.Style, null);
        }
    }
}
