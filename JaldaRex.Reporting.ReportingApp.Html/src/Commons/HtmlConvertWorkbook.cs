/*
 * Renders the first worksheet of a wrapped workbook as an HTML table, turning each cell's style
 * into inline CSS. ConvertWorkbookToHTML walks the rows and columns. For each row it asks
 * GetRowProperty for the height; for each cell it asks GetCellProperty for borders, width,
 * background, font and alignment. Cell text goes through Constants.HTMLEscapeCarrigeReturn before
 * it is written. The class keeps no state between calls.
 */
using Aspose.Cells;
using Garvovex.Cells.Wrapper;
using System;
using System.Drawing;
using System.Text;

namespace JaldaRex.Reporting.ReportingApp.Html.Commons
{
    internal class HtmlConvertWorkbook
    {
        /// <summary>
        /// Truncates the row height toward zero and writes it in points, so a height of 15.75
        /// becomes height:15pt.
        /// </summary>
        private string GetRowProperty(IWrappedRow RowToConvert)
        {
            var Props = "Style=\"height:" + Convert.ToString(Math.Truncate(RowToConvert.Height)) + "pt;\"";

            return Props;
        }

        /// <summary>
        /// Builds one quoted style attribute for a td, and a null cell yields an empty string so
        /// the tag carries no style. A non-empty Font overrides the cell's own font family.
        /// </summary>
        private string GetCellProperty(IWrappedCell CellToConvert, string Font)
        {
            StringBuilder Props = new StringBuilder("");

            if (CellToConvert != null)
            {
                Props.Append("Style=\"");
                // A border is written only when its line style is set and its color differs from
                // the cell's fill, so a border painted in the fill color is left out. Whatever its
                // line style, it is written as 1px solid.
                if (CellToConvert.GetStyle().Borders[BorderType.LeftBorder].Color != CellToConvert.GetDisplayStyle().ForegroundColor &&
                    CellToConvert.GetStyle().Borders[BorderType.LeftBorder].LineStyle != CellBorderType.None)
                {
                    Color x = CellToConvert.GetStyle().Borders[BorderType.LeftBorder].Color;
                    // Colors are written as two hex digits per channel with alpha ignored, so red
                    // 255, green 128, blue 0 gives #FF8000.
                    Props.Append("Border-Left:1px solid #" + x.R.ToString("X2") + x.G.ToString("X2") + x.B.ToString("X2") + ";");
                }

                if (CellToConvert.GetStyle().Borders[BorderType.RightBorder].Color != CellToConvert.GetDisplayStyle().ForegroundColor &&
                    CellToConvert.GetStyle().Borders[BorderType.RightBorder].LineStyle != CellBorderType.None)
                {
                    Color x = CellToConvert.GetStyle().Borders[BorderType.RightBorder].Color;
                    Props.Append("Border-Right:1px solid #" + x.R.ToString("X2") + x.G.ToString("X2") + x.B.ToString("X2") + ";");
                }

                if (CellToConvert.GetStyle().Borders[BorderType.BottomBorder].Color != CellToConvert.GetDisplayStyle().ForegroundColor &&
                    CellToConvert.GetStyle().Borders[BorderType.BottomBorder].LineStyle != CellBorderType.None)
                {
                    Color x = CellToConvert.GetStyle().Borders[BorderType.BottomBorder].Color;
                    Props.Append("Border-Bottom:1px solid #" + x.R.ToString("X2") + x.G.ToString("X2") + x.B.ToString("X2") + ";");
                }

                if (CellToConvert.GetStyle().Borders[BorderType.TopBorder].Color != CellToConvert.GetDisplayStyle().ForegroundColor &&
                    CellToConvert.GetStyle().Borders[BorderType.TopBorder].LineStyle != CellBorderType.None)
                {
                    Color x = CellToConvert.GetStyle().Borders[BorderType.TopBorder].Color;
                    Props.Append("Border-Top:1px solid #" + x.R.ToString("X2") + x.G.ToString("X2") + x.B.ToString("X2") + ";");
                }

                Props.Append("vertical-align:bottom;");

                // The width comes from the column the cell sits in, so in single-column mode the
                // td takes the width of the chosen column.
                double width = CellToConvert.Worksheet.Cells.GetColumnWidthPixel(CellToConvert.Column);
                Props.Append("width:" + Convert.ToString(Math.Truncate(width)) + "px;");

                // An empty display color means the cell has no fill, and then no background is
                // written.
                if (!CellToConvert.GetDisplayStyle().ForegroundColor.IsEmpty)
                {
                    Color bk = CellToConvert.GetDisplayStyle().ForegroundColor;
                    Props.Append("Background:#" + bk.R.ToString("X2") + bk.G.ToString("X2") + bk.B.ToString("X2") + ";");
                }

                if (Font == "")
                    Props.Append("Font-family:" + CellToConvert.GetStyle().Font.Name + ";");
                else
                    Props.Append("Font-family:" + Font + ";");
                Props.Append("Font-size:" + CellToConvert.GetStyle().Font.Size.ToString() + "pt;");
                // A font color with red, green and blue all zero writes no color property, leaving
                // the color to the surrounding page.
                if (CellToConvert.GetStyle().Font.Color.G != 0 ||
                    CellToConvert.GetStyle().Font.Color.R != 0 ||
                    CellToConvert.GetStyle().Font.Color.B != 0)
                {
                    Color fc = CellToConvert.GetStyle().Font.Color;
                    Props.Append("color:#" + fc.R.ToString("X2") + fc.G.ToString("X2") + fc.B.ToString("X2") + ";");
                }

                if (CellToConvert.GetStyle().Font.IsBold)
                    Props.Append("Font-weight: bold;");

                if (CellToConvert.GetStyle().Font.IsItalic)
                    Props.Append("font-style:italic;");

                if (CellToConvert.GetDisplayStyle().IsTextWrapped)
                    Props.Append("word-wrap:break-word;");

                // An explicit right, left or center alignment wins. Any other alignment falls back
                // to the value type: numbers and dates go right, empty cells go center and
                // everything else goes left.
                switch (CellToConvert.GetStyle().HorizontalAlignment)
                {
                    case TextAlignmentType.Right:
                        Props.Append("text-align:right;");
                        break;
                    case TextAlignmentType.Left:
                        Props.Append("text-align:left;");
                        break;
                    case TextAlignmentType.Center:
                        Props.Append("text-align:center;");
                        break;
                    default:
                        switch (CellToConvert.Type_)
                        {
                            case CellValueType.IsNull:
                                Props.Append("text-align:center");
                                break;
                            case CellValueType.IsNumeric:
                                Props.Append("text-align:right;");
                                break;
                            case CellValueType.IsString:
                                Props.Append("text-align:left;");
                                break;
                            case CellValueType.IsBool:
                                Props.Append("text-align:left;");
                                break;
                            case CellValueType.IsDateTime:
                                Props.Append("text-align:right;");
                                break;
                            case CellValueType.IsError:
                                Props.Append("text-align:left;");
                                break;
                            case CellValueType.IsUnknown:
                                Props.Append("text-align:left;");
                                break;
                            default:
                                Props.Append("text-align:left;");
                                break;
                        }
                        break;
                }

                Props.Append("\"");
            }

            return Props.ToString();
        }

        /// <summary>
        /// Returns an empty string when the workbook is null or the first sheet's row or column
        /// count is zero. A col of -1 renders every column, while a col of 0 or more renders only
        /// that column. With bShowHeader false, row 0 is skipped. Font is passed on to
        /// GetCellProperty for every cell.
        /// </summary>
        public string ConvertWorkbookToHTML(IWorkbookWrapper wWorkBookToConvert, int col, bool bShowHeader, string Font)
        {
            int nRow; int nCol;
            StringBuilder strHTML = new StringBuilder("");

            if (wWorkBookToConvert != null)
            {
                try
                {
                    // One is added because MaxDataRow and MaxDataColumn give the last index rather
                    // than a count. With MaxDataRow 4 and bShowHeader false, rows 1 to 4 are
                    // written.
                    nRow = wWorkBookToConvert.Worksheets[0].Cells.MaxDataRow + 1;
                    nCol = wWorkBookToConvert.Worksheets[0].Cells.MaxDataColumn + 1;
                    if (nRow != 0 && nCol != 0)
                    {
                        // Forcing nCol to 1 makes the inner loop run once per row, so only the
                        // chosen column is emitted.
                        if (col > -1)
                            nCol = 1;

                        // border-collapse merges the borders of adjacent cells so they do not draw
                        // twice.
                        strHTML.Append("<table cellspacing=0 style=\"border-collapse:collapse;\">\r\n");

                        int iStart;

                        if (bShowHeader)
                            iStart = 0;
                        else
                            iStart = 1;

                        for (int iRow = iStart; iRow < nRow; iRow++)
                        {
                            strHTML.Append("<tr " + GetRowProperty(wWorkBookToConvert.Worksheets[0].Cells.GetRow(iRow)) + ">\r\n");

                            for (int iCol = 0; iCol < nCol; iCol++)
                            {
                                if (col == -1)
                                {

                                    string strVal;
                                    // A missing cell gets a single space as its text. Because
                                    // GetCellProperty returns an empty string for null, its td
                                    // also has no style.
                                    if (wWorkBookToConvert.Worksheets[0].Cells.GetCell(iRow, iCol) != null)
                                        strVal = Constants.HTMLEscapeCarrigeReturn(wWorkBookToConvert.Worksheets[0].Cells.GetCell(iRow, iCol).StringValue);
                                    else
                                        strVal = " ";
                                    strHTML.Append("<td " +
                                                   GetCellProperty(
                                                       wWorkBookToConvert.Worksheets[0].Cells.GetCell(iRow, iCol), Font)
                                                   + ">" + strVal + "</td>\r\n");
                                }
                                else
                                {
                                    string strVal;
                                    // Same as the branch above, but it reads column col instead of
                                    // iCol, so each row yields exactly one cell.
                                    if (wWorkBookToConvert.Worksheets[0].Cells.GetCell(iRow, col) != null)
                                        strVal = Constants.HTMLEscapeCarrigeReturn(wWorkBookToConvert.Worksheets[0].Cells.GetCell(iRow, col).StringValue);
                                    else
                                        strVal = " ";
                                    strHTML.Append("<td " +
                                                   GetCellProperty(
                                                       wWorkBookToConvert.Worksheets[0].Cells.GetCell(iRow, col), Font)
                                                   + ">" + strVal + "</td>\r\n");
                                }
                            }
                            strHTML.Append("</tr>\r\n");
                        }

                        strHTML.Append("</table>\r\n");
                    }
                }
                finally
                {
                    wWorkBookToConvert = null;
                }
            }

            return strHTML.ToString();
        }
    }
}
