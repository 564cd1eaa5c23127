/*
 * Copies the first worksheet of an Aspose.Cells workbook onto PowerPoint slides, either as plain
 * text or as a table carrying each cell's formatting. GetRequiredOutput handles a tag that is an
 * auto shape or a single table cell. An auto shape gets the sheet's first cell as text, or a new
 * table placed at the shape's position. A table cell is filled from the sheet's first cell.
 * AddTableRowsAndColumns instead writes the sheet into an existing table, starting at the tag's
 * row and column, and grows the table by cloning that row and column. Both measure the sheet with
 * GetTableDimensions and fill each target cell through GetOnlyText or GetFormatInformation,
 * depending on KeepSourceFormat.
 */
using System;
using System.CodeDom.Compiler;
using System.Drawing;
using System.Linq;
using Aspose.Cells;
using Aspose.Slides;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Powerpoint
{
    /// <summary>
    /// Set up the Slide with the relevant information
    /// </summary>
    class ConvertBiffToPP
    {
        /// <summary>
        /// Set up the values for creating a table or insert Text
        /// </summary>
        /// <param name="workbook">Outputfile</param>
        /// <param name="ObjectToReplace">Tag</param>
        /// <param name="KeepSourceFormat">Format True/False</param>
        internal void GetRequiredOutput(Workbook workbook, object ObjectToReplace, bool KeepSourceFormat)
        {
            Aspose.Slides.Slide slide = null;
            Aspose.Slides.ICell cell = null;
            Aspose.Cells.Cell excelCell = null;

            // Auto shape branch: the shape receives either the sheet's first-cell text or a new
            // table laid over it.
            if (ObjectToReplace is Aspose.Slides.AutoShape)
            {
                int Cols;
                int Rows;
                GetTableDimensions(workbook.Worksheets[0], out Cols, out Rows);


                // A sheet of at most one cell, without formatting, becomes plain text in the
                // shape, including an empty 0x0 sheet. With KeepSourceFormat even a one-cell sheet
                // becomes a 1x1 table.
                if (!KeepSourceFormat && Cols <= 1 && Rows <= 1)
                {
                    //Just Text Replacement - No Format
                    (ObjectToReplace as Aspose.Slides.AutoShape).TextFrame.Text = GetOnlyText(workbook.Worksheets[0].Cells[0, 0]);
                }
                else
                {
                    //All or Nothing Imho - we should not spit out a partial set of format information
                    double[] colWidth;
                    // With no columns, a one-element array keeps AddTable supplied with a width.
                    // Its seed value is replaced just below by column 0's real width.
                    if (Cols > 0)
                    {
                        colWidth = new double[Cols];
                    }
                    else
                    {
                        colWidth = new double[1] { workbook.Worksheets[0].Cells.StandardHeight };
                    }

                    double[] rowHeight;
                    // With no rows, the table still gets one row of the sheet's standard height.
                    if (Rows > 0)
                    {
                        rowHeight = new double[Rows];
                    }
                    else
                    {
                        rowHeight = new double[1] { workbook.Worksheets[0].Cells.StandardHeight };
                    }


                    // GetColumnWidthPixel returns pixels, and multiplying by 72/96 gives points at
                    // 96 DPI, e.g. 64 px becomes 48 pt. Column 0 is set here so that the
                    // one-element fallback array also gets a real width. When Cols > 0, the loop
                    // below overwrites it.
                    colWidth[0] = workbook.Worksheets[0].Cells.GetColumnWidthPixel(0) * 72.0 / 96.0;

                    // Every row takes the standard height in both modes, so source row heights are
                    // never carried over.
                    for (int i = 0; i < Rows; i++)
                    {
                        rowHeight[i] = workbook.Worksheets[0].Cells.StandardHeight;
                    }

                    for (int i = 0; i < Cols; i++)
                    {
                        // Only with KeepSourceFormat are the source column widths converted to
                        // points; otherwise each column is a fixed 100 points wide.
                        if (KeepSourceFormat)
                        {
                            colWidth[i] = workbook.Worksheets[0].Cells.GetColumnWidthPixel(i) * 72.0 / 96.0;
                        }
                        else
                        {
                            //Default Width of 100
                            colWidth[i] = 100.0;
                        }
                    }

                    slide = (Aspose.Slides.Slide)(ObjectToReplace as Aspose.Slides.AutoShape).Slide;
                    // The table is created at the slide origin on the shape's slide and is moved
                    // onto the shape only after it has been filled.
                    Aspose.Slides.ITable newTable = slide.Shapes.AddTable(0, 0, colWidth, rowHeight);

                    //Copy the values

                    Aspose.Cells.Cells wsCells = workbook.Worksheets[0].Cells;
                    // Reached only with KeepSourceFormat, because the unformatted empty-sheet case
                    // was already handled as text above. The single table cell is formatted from
                    // the sheet's first cell.
                    if (Cols == 0 && Rows == 0)
                    {

                        GetFormatInformation(wsCells[0, 0], newTable[0, 0]);
                    }
                    else
                    {
                        // The slide table indexer takes the column first, while worksheet cells
                        // take the row first, so newTable[i, j] and wsCells[j, i] address the same
                        // position.
                        for (int i = 0; i < Cols; i++)
                        {
                            for (int j = 0; j < Rows; j++)
                            {
                                cell = newTable[i, j];
                                excelCell = wsCells[j, i];

                                if (KeepSourceFormat)
                                {
                                    GetFormatInformation(excelCell, cell);
                                }
                                else
                                {
                                    cell.TextFrame.Text = GetOnlyText(excelCell);
                                }

                            }
                        }
                    }

                    // Only the position is taken from the shape. The table's size comes from the
                    // widths and heights computed above, not from the shape's size.
                    newTable.X = (ObjectToReplace as Aspose.Slides.AutoShape).X;
                    newTable.Y = (ObjectToReplace as Aspose.Slides.AutoShape).Y;
                }
            }

            else if (ObjectToReplace is Aspose.Slides.Cell)
            {
                // Table-cell branch: only the sheet's first cell is used, so any larger sheet is
                // reduced to that one value.
                slide = (ObjectToReplace as Aspose.Slides.Cell).Slide as Aspose.Slides.Slide;
                cell = ObjectToReplace as Aspose.Slides.Cell;

                if (KeepSourceFormat)
                {
                    GetFormatInformation(workbook.Worksheets[0].Cells[0, 0], cell);
                }
                else
                {
                    (ObjectToReplace as Aspose.Slides.Cell).TextFrame.Text = GetOnlyText(workbook.Worksheets[0].Cells[0, 0]);
                }

            }
        }


        /// <summary>
        /// Add more Rows or Cols depending on arrays 
        /// </summary>
        /// <param name="workbook">Outputfile</param>
        /// <param name="TableToPopulate">Table</param>
        /// <param name="TagRow">Excel Values from Tag</param>
        /// <param name="TagColum">Excel Values from Tag</param>
        /// <param name="KeepSourceFormat">Format True/False</param>
        internal void AddTableRowsAndColumns(Workbook workbook, Aspose.Slides.Table TableToPopulate, int TagRow, int TagColum, bool KeepSourceFormat)
        {
            int Cols;
            int Rows;
            // These counters track the table's size while it grows, so each bounds check compares
            // against the size after earlier clones.
            int objTabCols = TableToPopulate.Columns.Count;
            int objTabRows = TableToPopulate.Rows.Count;

            GetTableDimensions(workbook.Worksheets[0], out Cols, out Rows);

            Aspose.Cells.Cells wsCells = workbook.Worksheets[0].Cells;

            Aspose.Slides.ICell Cell = null;
            Aspose.Cells.Cell excelCell = null;

            //We add table structure into tableToPopulate - when Loop through wsCells we add TagRow and TagColum for correct Position in Table

            //Add more Cols if neccessary
            for (int i = 0; i < Cols; i++)
            {
                // The table grows only when the target index reaches past its end. Example: 3
                // columns, TagColum 1, Cols 4. Passes i = 0 and 1 fit. Pass i = 2 clones (3 <= 3)
                // and pass i = 3 clones (4 <= 4), giving 5 columns, indices 1..4 filled.
                if (objTabCols <= i + TagColum)
                {
                    // The appended clone copies the tag column's formatting. Since the counter
                    // grows one step per pass, the new column sits at index i + TagColum, which
                    // the next loop empties of copied text.
                    TableToPopulate.Columns.AddClone(TableToPopulate.Columns[TagColum], false);
                    //Change the Properies to Default
                    for (int ii = 0; ii < TableToPopulate.Rows.Count; ii++)
                    {
                        TableToPopulate[(i + TagColum), ii].TextFrame.Text = "";
                    }

                    objTabCols++;
                }

                // Missing rows are all added during the first column pass (i = 0). Later columns
                // then find objTabRows large enough and only copy values.
                for (int j = 0; j < Rows; j++)
                {
                    if (objTabRows <= j + TagRow)
                    {
                        // Same pattern as for columns: the tag row is cloned and appended, and the
                        // new row at j + TagRow is cleared across every column.
                        TableToPopulate.Rows.AddClone(TableToPopulate.Rows[TagRow], false);
                        //Change the Properies to Default
                        for (int jj = 0; jj < TableToPopulate.Columns.Count; jj++)
                        {
                            TableToPopulate[jj, (j + TagRow)].TextFrame.Text = "";
                        }

                        objTabRows++;
                    }
                    excelCell = wsCells[j, i];
                    // Sheet cell (row j, column i) lands at table column i + TagColum, row j +
                    // TagRow. For example, with the tag at row 2, column 1, the sheet's first cell
                    // fills table column 1, row 2.
                    Cell = TableToPopulate[i + TagColum, j + TagRow];

                    if (KeepSourceFormat)
                    {
                        GetFormatInformation(excelCell, Cell);
                    }
                    else
                    {
                        Cell.TextFrame.Text = GetOnlyText(excelCell);
                    }
                }
            }




        }

        /// <summary>
        /// Get all information about the Table
        /// </summary>
        private void GetTableDimensions(Aspose.Cells.Worksheet worksheet, out int Cols, out int Rows)
        {
            // The data extent runs from the first cell to the last used one. For an empty sheet,
            // where both maxima are -1, Cols and Rows are 0.
            Cols = worksheet.Cells.MaxDataColumn + 1;
            Rows = worksheet.Cells.MaxDataRow + 1;

            string Printarea = worksheet.PageSetup.PrintArea;
            // A non-empty print area replaces the data extent entirely, even when data lies
            // outside it.
            if (!String.IsNullOrEmpty(Printarea))
            {
                // The print area is expected as "Start:End" or a single cell, and several ranges
                // are separated by commas. The size covers all of them.
                int AreaCols = 0;
                int AreaRows = 0;
                // Each comma-separated area is measured on its own, and the largest right and
                // bottom edges win.
                foreach (string Part in Printarea.Split(','))
                {
                    string Piece = Part.Trim();
                    int Colon = Piece.IndexOf(":");
                    // A piece without a colon serves as both start and end, giving a one-cell
                    // range.
                    string Start = Colon < 0 ? Piece : Piece.Substring(0, Colon);
                    string End = Colon < 0 ? Piece : Piece.Substring(Colon + 1);
                    //Must be the Range, without Header
                    Aspose.Cells.Range Area = worksheet.Cells.CreateRange(Start, End);

                    // The extent is counted from the first column and row, not from the area's
                    // start. "B2:D5" gives FirstColumn 1 + ColumnCount 3 = 4 columns and FirstRow
                    // 1 + RowCount 4 = 5 rows, so the filling loops still begin at the sheet's
                    // first cell.
                    AreaCols = Math.Max(AreaCols, Area.ColumnCount + Area.FirstColumn);
                    AreaRows = Math.Max(AreaRows, Area.RowCount + Area.FirstRow);
                }
                Cols = AreaCols;
                Rows = AreaRows;
            }
        }

        internal string GetOnlyText(Aspose.Cells.Cell ExcelCell)
        {
            // DisplayStringValue yields the value as formatted for display, e.g. with number or
            // date formatting applied, not the raw value.
            return ExcelCell.DisplayStringValue;
        }

        /// <summary>
        /// Copy all Format information for each cell
        /// </summary>
        /// <param name="ExcelCell">ExcelCell</param>
        /// <param name="Cell">Cell</param>
        private void GetFormatInformation(Aspose.Cells.Cell ExcelCell, Aspose.Slides.ICell Cell)
        {
            var StyleObject = ExcelCell.GetStyle();

            Cell.FillFormat.FillType = FillType.Solid;
            // An all-zero foreground color (fully transparent black) is treated as no fill and
            // becomes white. Because StyleObject is rewritten here, the pattern fore color set
            // further down also gets white.
            if (StyleObject.ForegroundColor.A == 0 && StyleObject.ForegroundColor.R == 0 && StyleObject.ForegroundColor.G == 0 && StyleObject.ForegroundColor.B == 0)
            {
                StyleObject.ForegroundColor = Color.White;
            }
            Cell.FillFormat.SolidFillColor.Color = StyleObject.ForegroundColor;

            //Only ONE portion allowed.
            IPortion databaseValue = Cell.TextFrame.Paragraphs[0].Portions[0];

            // Requires the target cell to already hold a first paragraph with at least one
            // portion. All font settings go onto that first portion only.
            databaseValue.PortionFormat.FontBold = StyleObject.Font.IsBold ? Aspose.Slides.NullableBool.True : Aspose.Slides.NullableBool.False;
            databaseValue.PortionFormat.FontItalic = StyleObject.Font.IsItalic ? Aspose.Slides.NullableBool.True : Aspose.Slides.NullableBool.False;

            // Double and double-accounting underlines map to double; single and accounting
            // underlines map to single. Any other style ends up with no underline.
            if (StyleObject.Font.Underline == Aspose.Cells.FontUnderlineType.Double)
            {
                databaseValue.PortionFormat.FontUnderline = Aspose.Slides.TextUnderlineType.Double;
            }
            else if (StyleObject.Font.Underline == Aspose.Cells.FontUnderlineType.DoubleAccounting)
            {
                databaseValue.PortionFormat.FontUnderline = Aspose.Slides.TextUnderlineType.Double;
            }
            else if (StyleObject.Font.Underline == Aspose.Cells.FontUnderlineType.None)
            {
                databaseValue.PortionFormat.FontUnderline = Aspose.Slides.TextUnderlineType.None;
            }
            else if (StyleObject.Font.Underline == Aspose.Cells.FontUnderlineType.Single)
            {
                databaseValue.PortionFormat.FontUnderline = Aspose.Slides.TextUnderlineType.Single;
            }
            else if (StyleObject.Font.Underline == Aspose.Cells.FontUnderlineType.Accounting)
            {
                databaseValue.PortionFormat.FontUnderline = Aspose.Slides.TextUnderlineType.Single;
            }
            else
            {
                databaseValue.PortionFormat.FontUnderline = Aspose.Slides.TextUnderlineType.None;
            }

            // The font size is copied as the portion height, and the font name is applied as the
            // Latin font only.
            databaseValue.PortionFormat.FontHeight = (float)StyleObject.Font.Size;
            databaseValue.PortionFormat.LatinFont = new FontData(StyleObject.Font.Name);
            databaseValue.PortionFormat.FillFormat.PatternFormat.BackColor.Color = StyleObject.BackgroundColor;
            databaseValue.PortionFormat.FillFormat.PatternFormat.ForeColor.Color = StyleObject.ForegroundColor; ;
            databaseValue.PortionFormat.FillFormat.FillType = FillType.Solid;
            // An all-zero font color is treated as unset and drawn as black.
            if (StyleObject.Font.Color.A == 0 && StyleObject.Font.Color.R == 0 && StyleObject.Font.Color.G == 0 && StyleObject.Font.Color.B == 0)
            {
                databaseValue.PortionFormat.FillFormat.SolidFillColor.Color = Color.Black;
            }
            else
            {
                databaseValue.PortionFormat.FillFormat.SolidFillColor.Color = StyleObject.Font.Color;
            }

            // The text written is the same display string that GetOnlyText returns.
            Cell.TextFrame.Text = ExcelCell.DisplayStringValue;

            //Gridlines borders and shadow
            Cell.BorderTop.Width = 0.5;
            Cell.BorderLeft.Width = 0.5;
            Cell.BorderBottom.Width = 0.5;
            Cell.BorderRight.Width = 0.5;
            // Every cell gets the same 0.5-wide light gray border on all four sides, whatever
            // borders the source cell had.
            Cell.BorderTop.FillFormat.SolidFillColor.Color = System.Drawing.Color.LightGray;
            Cell.BorderLeft.FillFormat.SolidFillColor.Color = System.Drawing.Color.LightGray;
            Cell.BorderBottom.FillFormat.SolidFillColor.Color = System.Drawing.Color.LightGray;
            Cell.BorderRight.FillFormat.SolidFillColor.Color = System.Drawing.Color.LightGray;

            // Switching the border fill to solid makes the light gray color set above take effect.
            Cell.BorderTop.FillFormat.FillType = FillType.Solid;
            Cell.BorderLeft.FillFormat.FillType = FillType.Solid;
            Cell.BorderBottom.FillFormat.FillType = FillType.Solid;
            Cell.BorderRight.FillFormat.FillType = FillType.Solid;

            // The horizontal margins are removed here. A vertical margin is zeroed only on the
            // side the text is anchored to, in the Bottom and Top cases below.
            Cell.MarginRight = 0;
            Cell.MarginLeft = 0;
            Cell.TextFrame.TextFrameFormat.AutofitType = TextAutofitType.Normal;

            // Center, CenterAcross and General all center the text vertically, and Distributed
            // becomes automatic. Fill leaves the cell's current anchor untouched; any other value
            // resets it to default.
            switch (StyleObject.VerticalAlignment)
            {
                case Aspose.Cells.TextAlignmentType.Bottom:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.FontAlignment = Aspose.Slides.FontAlignment.Bottom;
                    Cell.MarginBottom = 0;
                    break;
                case Aspose.Cells.TextAlignmentType.Center:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.FontAlignment = Aspose.Slides.FontAlignment.Center;
                    break;
                case Aspose.Cells.TextAlignmentType.CenterAcross:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.FontAlignment = Aspose.Slides.FontAlignment.Center;
                    break;
                case Aspose.Cells.TextAlignmentType.Distributed:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.FontAlignment = Aspose.Slides.FontAlignment.Automatic;
                    break;
                case Aspose.Cells.TextAlignmentType.General:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.FontAlignment = Aspose.Slides.FontAlignment.Center;
                    break;
                case Aspose.Cells.TextAlignmentType.Top:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.FontAlignment = Aspose.Slides.FontAlignment.Top;
                    Cell.MarginTop = 0;
                    break;
                case Aspose.Cells.TextAlignmentType.Fill:
                    break;
                default:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.FontAlignment = Aspose.Slides.FontAlignment.Default;
                    break;
            }
            // General follows the spreadsheet rule of right-aligning numbers and left-aligning
            // everything else. Distributed, Fill and unknown values become not defined.
            switch (StyleObject.HorizontalAlignment)
            {
                case Aspose.Cells.TextAlignmentType.Center:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.Center;
                    break;
                case Aspose.Cells.TextAlignmentType.CenterAcross:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.Center;
                    break;
                case Aspose.Cells.TextAlignmentType.Distributed:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.NotDefined;
                    break;
                case Aspose.Cells.TextAlignmentType.Fill:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.NotDefined;
                    break;
                case Aspose.Cells.TextAlignmentType.General:
                    if (ExcelCell.Type == Aspose.Cells.CellValueType.IsNumeric)
                    {
                        Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.Right;
                    }
                    else
                    {
                        Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.Left;
                    }
                    break;
                case Aspose.Cells.TextAlignmentType.Justify:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.Justify;
                    break;
                case Aspose.Cells.TextAlignmentType.Left:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.Left;
                    break;
                case Aspose.Cells.TextAlignmentType.Right:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.Right;
                    break;
                default:
                    Cell.TextFrame.Paragraphs[0].ParagraphFormat.Alignment = Aspose.Slides.TextAlignment.NotDefined;
                    break;
            }
        }
    }
}
