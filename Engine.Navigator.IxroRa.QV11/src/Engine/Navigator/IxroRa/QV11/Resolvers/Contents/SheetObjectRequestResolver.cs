/*
 * Turns a sheet object into a single-sheet workbook for sheet-object resolvers and caches it on
 * the document as xlsx bytes. ExportToBiff keys the cache by the object, the custom properties and
 * its two flags. On a miss it may first cycle grouped columns to their configured fields, then
 * exports as BIFF, or as ';'-separated CSV when BIFF yields nothing and the object is not a pivot
 * table. It merges extra sheets, optionally applies template styles, alignment and a label row,
 * and trims total rows and a custom row range. A live workbook is returned on a miss; a cached hit
 * is rebuilt from the bytes.
 */
using System.IO;

using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.Cache;
using Engine.Navigator.IxroRa.QV;

using NPLogging;

using JaldaRex.Reporting.Licenses;

using Garvovex.Cells.Wrapper;
using Garvovex.Printing;
using Garvovex.IxroRa11;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    /// <summary>
    /// Base for resolvers whose target is an IxroRaSheetObject; derived resolvers call ExportToBiff
    /// to get the object's data as a workbook.
    /// </summary>
    internal abstract class SheetObjectRequestResolver<TR, TS> : BaseContentRequestResolver<TR, TS>
        where TR : BaseContentNodeRequest
        where TS : IxroRaSheetObject
    {
        /// <summary>
        /// A static constructor runs once per constructed generic type, so each closed resolver
        /// type loads the Aspose.Cells license once before first use.
        /// </summary>
        static SheetObjectRequestResolver()
        {
            var licenseCells = new Aspose.Cells.License();

            LicenseManager.LoadAsposeLicense(licenseStream =>
            {
                // Without a license stream no license is set.
                if (licenseStream == null)
                    return;

                licenseCells.SetLicense(licenseStream);
                // The stream is rewound to its start after SetLicense has read it.
                licenseStream.Position = 0;
            });
            
        }

        /// <summary>
        /// Returns null when the object has no SheetObject or nothing could be exported.
        /// forceShowTotals keeps a straight table's total row even when the properties turn totals
        /// off.
        /// </summary>
        protected Workbook ExportToBiff(IxroRaSheetObject ixroRaSheetObject, bool keepSourceFormat,
            Dictionary<string, object> customProperties, bool forceShowTotals = false)
        {
            
            if (ixroRaSheetObject.SheetObject == null)
                return null;

            // The key dictionary is a copy, so adding the method flags leaves the caller's
            // dictionary untouched. customProperties must not already hold either flag key,
            // because Dictionary.Add throws on a duplicate.
            Dictionary<string, object> dict = customProperties != null
                ? new Dictionary<string, object>(customProperties)
                : new Dictionary<string, object>();

            // Adding both flags to the key keeps, for example, a formatted export and an
            // unformatted export of the same object as separate cache entries.
            dict.Add("MethodParameter_KeepSourceFormat", keepSourceFormat);
            dict.Add("MethodParameter_ForceShowTotals", forceShowTotals);

            var garvovexArtifactId = new GarvovexMemberArtifactId(ixroRaSheetObject, dict, nameof(this.ExportToBiff));

            // newBook is assigned only inside the factory below. When the factory does not run in
            // this call it stays null, and the result is loaded from the cached bytes instead.
            Workbook newBook = null;

            var cachedData = ixroRaSheetObject.Document.Artifacts.GetOrAddThreadSafe(garvovexArtifactId,() =>
            {
                // The properties are built from the caller's customProperties, not from the key
                // dictionary, so the method flags do not reach them.
                var properties = new Properties.IxroRaDataTableProperties(ixroRaSheetObject, customProperties);

                var showTotal = properties.ShowTotal;
                var customRows = properties.CustomRows;
                var entityType = ixroRaSheetObject.SheetObject.GetEntityType();

                // Source formats start enabled only for charts; the CSV path below re-enables them
                // whenever keepSourceFormat is set.
                var showFormats = keepSourceFormat && entityType == IxroRaEntityType.etChart;

                //fix cycle
                var save = new List<GroupActiveField>();
                // For each cyclic group column whose configured group field differs from the
                // group's current active field, the current field is recorded and the group is
                // cycled to the configured one, so the export shows the configured field. The
                // groups are cycled back after the export.
                if (ixroRaSheetObject is IxroRaSheetObject.IColumns)
                {
                    var set = ixroRaSheetObject.GetCurrentColumnSet();
                    for (var i = 0; i < set.Count(); i++)
                    {
                        var active =
                            new Engine.Navigator.IxroRa.QV11.Resolvers.Contents.Properties.IxroRaDataTableProperties(
                                    set[i], customProperties)
                                .GetGroupField(set[i]);
                        if (!string.IsNullOrEmpty(active) && set[i].DimensionKind == DimensionKind.CyclicGroup) //fix cyclic fields
                        {
                            var refers = set[i].GetGroup();
                            if (refers != null && !string.IsNullOrEmpty(refers.CurrentActiveField) &&
                                refers.CurrentActiveField != active)
                            {
                                var current = new GroupActiveField()
                                {
                                    GroupRef = refers,
                                    ActiveFieldName = refers.CurrentActiveField
                                };
                                save.Add(current);
                                refers.CycleTo(active);
                            }
                        }
                    }
                }

                // count receives the exporter's row count; it later drives row deletion and the
                // data row range.
                var stream = ixroRaSheetObject.ExportToBiff(false, out var count);

                // The CSV fallback is used only when BIFF export gives no stream and the object is
                // not a pivot table. A pivot table without BIFF data ends with a null result.
                var exportAsCsv = stream == null && entityType != IxroRaEntityType.etPivotTable;
                if (exportAsCsv)
                {
                    stream = ixroRaSheetObject.ExportToCsv(false, out count, ";");
                }

                // A using block accepts a null stream, so the pivot table case falls through to
                // the null result.
                using (stream)
                {
                    bool showColumn;
                    bool showLabels;

                    // CSV data gets no inserted header and no label styling.
                    if (exportAsCsv) //csv
                    {
                        showFormats = keepSourceFormat;
                        showColumn = false;
                        showLabels = false;
                    }
                    else
                    {
                        // A label row is inserted only for table boxes and straight table boxes
                        // that suppress their header. Label styling additionally needs
                        // keepSourceFormat.
                        showColumn = (entityType == IxroRaEntityType.etStraightTableBox ||
                                      entityType == IxroRaEntityType.etTableBox) &&
                                     ixroRaSheetObject.SuppressHeader;
                        showLabels = keepSourceFormat && showColumn;
                    }

                    

                    // Cyclic groups are restored right after the export, before any workbook
                    // processing.
                    for (int i = 0; i < save.Count; i++)
                    {
                        save[i].GroupRef.CycleTo(save[i].ActiveFieldName);
                    }

                    Aspose.Cells.Style stydefault = null,
                        stydefaultTotal = null,
                        styLast = null,
                        stySaved = null;

                    
                    if (stream != null)
                    {

                        Workbook sourceBook = new Workbook();
                        Workbook targetBook;

                        // Formatting loads the embedded template workbook. Rows 0 to 3 of its
                        // first column supply the header, total, saved and last-row styles.
                        if (showFormats || showLabels)
                        {
                            targetBook = new Workbook();                            

                            using (Stream resourceStream = typeof (BaseBaseContentRequestResolver<>).Assembly.GetManifestResourceStream(
                                typeof (BaseBaseContentRequestResolver<>), "Resources.BaseExcel.xlsx"))
                            {
                                sourceBook = new Workbook(resourceStream);
                            }

                            stydefault = sourceBook.Worksheets[0].Cells[0, 0].GetStyle();
                            stydefaultTotal = sourceBook.Worksheets[0].Cells[1, 0].GetStyle();
                            stySaved = sourceBook.Worksheets[0].Cells[2, 0].GetStyle();
                            styLast = sourceBook.Worksheets[0].Cells[3, 0].GetStyle();
                            
                        }
                        else
                        {
                            // Without formatting, target and source start as the same empty
                            // workbook; for CSV the data is imported straight into it.
                            targetBook = sourceBook;
                        }

                        if (!exportAsCsv)
                        {
                            

                            // The BIFF stream replaces the target workbook, and rows whose height
                            // is automatic are auto-fitted.
                            targetBook = new Workbook(stream);

                            var opt = new Aspose.Cells.AutoFitterOptions();

                            opt.OnlyAuto = true;

                            targetBook.Worksheets[0].AutoFitRows(opt);                            

                            // Without formatting, sourceBook is pointed at the exported data so
                            // every later step works on sourceBook in both paths.
                            if (!showFormats && !showLabels)
                            {
                                sourceBook = targetBook;
                            }

                            var sheetIndex = targetBook.Worksheets.Count;
                            // Extra sheets are stacked under the first sheet's data. Each pass
                            // copies sheet 1's display range directly below the current range,
                            // starting at the same column, then removes sheet 1. This repeats
                            // until one sheet remains, so three sheets take two passes.
                            if (sheetIndex > 1)
                            {
                                var currentSheet = targetBook.Worksheets[0];

                                var currentRange = (AsposeRange) (currentSheet.Cells.MaxDisplayRange as WrappedRange);

                                while (sheetIndex > 1)
                                {
                                    var nextRange = (AsposeRange) targetBook.Worksheets[1].Cells.MaxDisplayRange;
                                    currentRange = new AsposeRange(currentSheet,
                                        currentRange.EndRow + 1,
                                        currentRange.StartColumn,
                                        nextRange.RowCount,
                                        nextRange.ColumnCount);
                                    currentRange.Copy(nextRange);
                                    nextRange.Free();

                                    targetBook.Worksheets.RemoveAt(1);
                                    sheetIndex--;
                                }
                            }

                            // With formatting, the exported sheet is copied into the template's
                            // first sheet; from here sourceBook holds the data in every path.
                            if (showFormats || showLabels)
                            {
                                sourceBook.Worksheets[0].Copy(targetBook.Worksheets[0]);
                            }
                        }
                        else
                        {
                            // CSV rows are imported from cell (0,0) using the same ';' separator
                            // they were exported with.
                            sourceBook.Worksheets[0].Cells.ImportCSV(stream, ";", true, 0, 0);
                        }
                        
                        targetBook = null;

                        if (ixroRaSheetObject is IxroRaSheetObject.IColumns)
                        {
                            var i = 0;
                            StyleFlag styleFlag = null;
                            var originalColumnSet = ixroRaSheetObject.GetCurrentColumnSet();
                            for (i = 0; i < originalColumnSet.Count(); i++)
                            {
                                // Alignment is copied only when a column's text and number
                                // alignments agree. Text alignment goes to the whole column and
                                // label alignment to the header cell in row 0; None leaves that
                                // part unchanged.
                                if (originalColumnSet[i].HorizontalTextAlignment ==
                                    originalColumnSet[i].HorizontalNumberAlignment)
                                {
                                    // Reassigning stySaved here also changes which style the
                                    // all-cells step further down applies.
                                    stySaved = new Aspose.Cells.Style();
                                    styleFlag = new StyleFlag(false);
                                    styleFlag.HorizontalAlignment = true;

                                    if (originalColumnSet[i].HorizontalTextAlignment !=
                                        IxroRaHorizontalAlignment.None)
                                    {
                                        switch (originalColumnSet[i].HorizontalTextAlignment)
                                        {
                                            case IxroRaHorizontalAlignment.Left:
                                                stySaved.HorizontalAlignment =
                                                    Aspose.Cells.TextAlignmentType.Left;
                                                break;

                                            case IxroRaHorizontalAlignment.Center:
                                                stySaved.HorizontalAlignment =
                                                    Aspose.Cells.TextAlignmentType.Center;
                                                break;

                                            case IxroRaHorizontalAlignment.Right:
                                                stySaved.HorizontalAlignment =
                                                    Aspose.Cells.TextAlignmentType.Right;
                                                break;
                                        }

                                        sourceBook.Worksheets[0].Cells.Columns[i]
                                            .ApplyStyle(stySaved, styleFlag);
                                    }

                                    if (originalColumnSet[i].HorizontalLabelAlignment !=
                                        IxroRaHorizontalAlignment.None)
                                    {
                                        switch (originalColumnSet[i].HorizontalLabelAlignment)
                                        {
                                            case IxroRaHorizontalAlignment.Left:
                                                stySaved.HorizontalAlignment =
                                                    Aspose.Cells.TextAlignmentType.Left;
                                                break;

                                            case IxroRaHorizontalAlignment.Center:
                                                stySaved.HorizontalAlignment =
                                                    Aspose.Cells.TextAlignmentType.Center;
                                                break;

                                            case IxroRaHorizontalAlignment.Right:
                                                stySaved.HorizontalAlignment =
                                                    Aspose.Cells.TextAlignmentType.Right;
                                                break;
                                        }

                                        sourceBook.Worksheets[0].Cells[0, i].SetStyle(stySaved, styleFlag);
                                    }
                                }

                            }

                            if (showColumn)
                            {
                                // The current column labels fill a new row 0. count grows by one
                                // because the sheet gained a row.
                                sourceBook.Worksheets[0].Cells.InsertRow(0);
                                for (i = 0; i < originalColumnSet.Count(); i++)
                                {
                                    sourceBook.Worksheets[0].Cells[0, i].Value =
                                        originalColumnSet[i].GetCurrentLabel();
                                }

                                count++;
                            }

                            if (showFormats || showLabels)
                            {
                                styleFlag = new StyleFlag(true);
                                if (showFormats)
                                {
                                    // Every style property except the number format is applied to
                                    // all cells, so exported number formats survive. The header
                                    // row then gets the full default style.
                                    styleFlag.NumberFormat = false;

                                    sourceBook.Worksheets[0].Cells
                                        .ApplyStyle(stySaved, styleFlag);
                                    styleFlag.All = true;
                                    sourceBook.Worksheets[0].Cells.Rows[0].ApplyStyle(stydefault, styleFlag);
                                    // The total row gets the total style when position 0 puts it
                                    // right under the header. With position 1 it is the last data
                                    // row, which gets the last-row style.
                                    if (entityType != IxroRaEntityType.etChart && ixroRaSheetObject.ShowTotal)
                                        switch (ixroRaSheetObject.TotalRowPosition)
                                        {
                                            case 0:
                                                sourceBook.Worksheets[0].Cells.Rows[1].ApplyStyle(stydefaultTotal,
                                                    styleFlag);
                                                break;

                                            case 1:
                                                sourceBook.Worksheets[0].Cells.Rows[
                                                        sourceBook.Worksheets[0].Cells.MaxDataRow]
                                                    .ApplyStyle(styLast,
                                                        styleFlag);
                                                break;
                                        }
                                }
                                else //showLabels
                                {
                                    styleFlag.All = true;
                                    sourceBook.Worksheets[0].Cells.Rows[0].ApplyStyle(stydefault, styleFlag);
                                }
                            }
                        }

                        var totalRow = false;

                        // A straight table's total row is dropped when the object shows totals,
                        // the properties turn totals off and totals are not forced. The decrement
                        // also makes count equal the zero-based index of the last row: with 11
                        // rows, count becomes 10 and DeleteRow(10) removes a trailing total.
                        if (!forceShowTotals && entityType == IxroRaEntityType.etStraightTableBox &&
                            ixroRaSheetObject.ShowTotal && !showTotal)
                        {
                            totalRow = true;
                            count--;
                            switch (ixroRaSheetObject.TotalRowPosition)
                            {
                                //  Total Row Position
                                //Enum TotalPosType
                                //   tpFirst = 0
                                //   tpLast = 1
                                //End Enum
                                case 0: //tpFirst
                                    sourceBook.Worksheets[0].Cells.DeleteRow(1);
                                    break;

                                case 1: //tpLast
                                    sourceBook.Worksheets[0].Cells.DeleteRow(count);
                                    break;
                            }
                        }

                        {
                            // rowStart and rowEnd bound the data rows below the header. A total
                            // row that stays is excluded: first position gives rowStart 2, last
                            // gives rowEnd count-2. With 11 rows and a total last, the data spans
                            // rows 1 to 9.
                            int rowStart = 1,
                                rowEnd = count - 1;

                            if (entityType == IxroRaEntityType.etStraightTableBox &&
                                ixroRaSheetObject.ShowTotal && !totalRow)
                                switch (ixroRaSheetObject.TotalRowPosition)
                                {
                                    //  Total Row Position
                                    //Enum TotalPosType
                                    //   tpFirst = 0
                                    //   tpLast = 1
                                    //End Enum
                                    case 0: //tpFirst
                                        rowStart++;
                                        break;

                                    case 1: //tpLast
                                        rowEnd--;
                                        break;
                                }

                            // Any rows at or beyond count are removed, trimming content past the
                            // counted rows.
                            sourceBook.Worksheets[0].Cells.DeleteRows(count, sourceBook.Worksheets[0].Cells.MaxRow);

                            // Without keepSourceFormat or CSV, only the cell data of the display
                            // range is copied into a fresh workbook, dropping styles but keeping
                            // the file name.
                            if (keepSourceFormat || exportAsCsv)
                                newBook = sourceBook;
                            else
                            {
                                IWrappedRange ws1Range = sourceBook.Worksheets[0].Cells.MaxDisplayRange;

                                newBook = new Workbook();

                                new CellRect(ws1Range)
                                    .GetRange(newBook.Worksheets[0])
                                    .Range.CopyData(ws1Range);

                                newBook.FileName = sourceBook.FileName;
                            }

                            // customRows is expected in the form 'start-end' with 1-based data row
                            // numbers. A range is applied only when start is at least 1 and end is
                            // not below start.
                            if (customRows != "")
                            {
                                var iVal = customRows.IndexOf("-") + 1;
                                var initRow = Convert.ToInt32(customRows.Substring(0, iVal - 1).Trim());
                                customRows = customRows.Remove(0, iVal);
                                iVal = Convert.ToInt32(customRows.Trim());
                                if (initRow > 0 && iVal >= initRow)
                                {
                                    // The numbers are shifted by rowStart - 1 to sheet rows. Rows
                                    // after the range are deleted before rows in front of it, so
                                    // the first deletion does not shift the indices the second one
                                    // needs. With '3-5', rowStart 1 and rowEnd 9, rows 6 to 9 go,
                                    // then rows 1 and 2, leaving the header and rows 3 to 5.
                                    initRow = initRow + rowStart - 1;
                                    iVal = iVal + rowStart - 1;
                                    if (rowEnd - iVal > 0)
                                        newBook.Worksheets[0].Cells.DeleteRows(iVal + 1, rowEnd - iVal, true);
                                    if (initRow - rowStart > 0)
                                        newBook.Worksheets[0].Cells.DeleteRows(rowStart, initRow - rowStart, true);
                                }
                            }
                        }
                    }

                    // A null result is what gets cached when nothing was exported, and it makes
                    // the method return null.
                    if (newBook == null)
                        return null;

                    using (var ms = new MemoryStream())
                    {
                        newBook.Save(ms, Aspose.Cells.SaveFormat.Xlsx);

                        return ms.ToArray();
                    }
                }
            }).Value;

            // When the factory ran in this call, the workbook it built is returned directly.
            // Otherwise a new workbook is loaded from a read-only stream over the cached xlsx
            // bytes.
            if (cachedData == null)
                return null;

            if (newBook != null)
                return newBook;
            using (var ms = new MemoryStream(cachedData, false))
                return new Workbook(ms);
        }
    }
}
