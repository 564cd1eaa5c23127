#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Aspose.Cells;

using Engine.Navigator.SelneTro.SDK.Extensions;

using log4net;

using JaldaRex.Reporting.Licenses;

using Garvovex.Cells.Wrapper;
using Garvovex.Engine;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using Garvovex.Reporting;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using SelneTro.Client.Visualizations;

using Workbook = Garvovex.Cells.Wrapper.Workbook;
using StyleFlag = Garvovex.Cells.Wrapper.StyleFlag;
using CellsHelper = Garvovex.Cells.Wrapper.CellsHelper;
using Style = Aspose.Cells.Style;

#endregion

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal abstract class SheetObjectRequestResolver<TR> : BaseContentRequestResolver<TR, GenericObject>
        where TR : BaseContentNodeRequest
    {
        #region Private Fields

        private static readonly NPLog Log = NPLogManager.GetLogger(typeof(SheetObjectRequestResolver<TR>));

        #endregion

        #region Public/Protected Constructors, Destructors

        /// <summary>
        /// Runs once per closed generic type. The stream position is reset so the same license
        /// stream can be read again by other consumers.
        /// </summary>
        static SheetObjectRequestResolver()
        {
            var licenseCells = new Aspose.Cells.License();
            LicenseManager.LoadAsposeLicense(licenseStream => {
                if (licenseStream == null) return;

                licenseCells.SetLicense(licenseStream);
                licenseStream.Position = 0;
            });
        }

        #endregion


        #region Protected Methods

        protected Workbook ExportToBiff(SelneTroConnectionString connectionString, string engineHost, GenericObject selneTroSheetObject, bool keepSourceFormat, Dictionary<string, object> customProperties, bool forceShowTotals = false, int? excelColumnIdx = null, int? rowIdx = null)
        {
            if (selneTroSheetObject == null)
                return null;

            //Create a random file name and export the object's data in a Biff8/XLSX format with user designated column names (also called SelneTro Data)
            var excelFileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            // The object's data is written to this temporary path and then reopened from disk
            // below.
            selneTroSheetObject.ExportToBiffUsingQRS(engineHost, connectionString, customProperties, excelFileName);

            //Open the file with Jaldarex cells wrapper object
            Workbook workbook = new Workbook(excelFileName);
            // Only tables get reordering and colour or link formatting. Other objects keep the
            // layout of the export.
            if (selneTroSheetObject is Table table)
            {
                ProcessWorkbookAccordingToClientProperties(workbook, table, keepSourceFormat, excelColumnIdx, rowIdx);
            }

            return workbook;
        }

        protected MemoryStream ExportToBiffAndCleanTempFile(SelneTroConnectionString connectionString, string engineHost, GenericObject selneTroSheetObject, bool keepSourceFormat, Dictionary<string, object> customProperties, bool forceShowTotals = false, int? excelColumnIdx = null, int? rowIdx = null, Action<Workbook> processWorkbook = null)
        {
            // This stays empty until the workbook opens. File.Exists on an empty path is false, so
            // nothing is deleted when the export fails early.
            string excelFileName = "";
            try
            {
                var workbook = ExportToBiff(connectionString, engineHost, selneTroSheetObject, keepSourceFormat, customProperties, forceShowTotals, excelColumnIdx, rowIdx);
                if (workbook == null)
                    throw new InvalidOperationException("Export failed");
                excelFileName = workbook.FileName;

                // The callback runs on the workbook before it is saved, so column and row
                // deletions end up in the returned stream.
                processWorkbook?.Invoke(workbook);

                MemoryStream memory = new MemoryStream();
                workbook.Save(memory, SaveFormat.Xlsx);
                // Disposing after saving releases the temporary file so the finally block can
                // delete it. The caller owns and must dispose the returned stream.
                workbook.AsposeWorkbook.Dispose();
                return memory;
            }
            finally
            {
                //Delete Excel file from disk if it's processing is finished to keep disk from space consuming until OS deletes temp file
                if (File.Exists(excelFileName))
                    File.Delete(excelFileName);
            }
        }

        #endregion

        #region Private Methods

        //Aspose does not provide a method to clone a sheet and move it to the start of the worksheets array.
        //Instead it offers to either use CopyFrom, which does not conserve the first (does not move it) or 
        //create a new sheet then copy entire content from the cloned sheet, which makes us lose shapes 
        //(charts are shapes)
        //We decided to use the prior method using a new sheet as a temporary sheet.
        //This method is useless when Sense only asks for the visualisation's data since we can get it in the correct order using getHyperCubeData()
        private static void PreserveColumnOrder(Workbook workbook, int[] columnOrder)
        {
            // After Add, index 0 is treated as the target sheet and index 1 as the exported data.
            // RemoveAt(1) then drops the source, so this index layout must hold.
            workbook.Worksheets.Add(); //Allows AddNewSheet not to rename sheets used for copies

            WrappedWorksheet newWs = workbook.Worksheets[0];
            WrappedWorksheet oldWs = workbook.Worksheets[1];

            // The whole sheet is copied first so rows, styles and shapes outside the reordered
            // columns are kept.
            oldWs.Copy(newWs);

            //Move each column to it's expected index
            foreach (int i in Enumerable.Range(0, columnOrder.Length))
            {
                // Copies source column columnOrder[i] into sheet column i. For example, with
                // [2,0,1], source column 2 becomes column 0.
                newWs.Cells.CopyColumns(oldWs.Cells, columnOrder[i], i, 1);
            }

            workbook.Worksheets.RemoveAt(1);
        }

        private static void PreserveTableFormatting(WrappedWorksheet workSheet, ITable table, int? excelColumnIdx = null, int? rowIdx = null)
        {
            //Get Sense IxroRa's hierarchical column order
            //Table hyperCube is stored in a QVComponent, thus shared. So we clone it to avoid modifying the shared object
            TableHyperCubeDef cloneHyperCube = table.Properties.HyperCubeDef.CloneAs<TableHyperCubeDef>();

            //In PreserveColumnOrder, we have moved all columns in the Excel Sheet according to their position in the hypercube
            //The local column idx is the position in the hypercube. Not the position in the excel sheet
            List<int> columnsPosInHyperCube = cloneHyperCube.ColumnOrder.ToList();

            //We want to get the hypercube's local idx of the only column we should be exporting
            int localSenseColumnIdx = -1;
            if (excelColumnIdx.HasValue)
            {
                // An index outside ColumnOrder disables all formatting for this export, not just
                // for one column.
                if (excelColumnIdx.Value >= 0 && excelColumnIdx.Value < columnsPosInHyperCube.Count)
                {
                    localSenseColumnIdx = columnsPosInHyperCube[excelColumnIdx.Value];
                }
                else
                {
                    Log.WarnFormat("Wrong excel column idx {0} while keeping source table's formatting. Skipping column/cell formatting.", excelColumnIdx.Value);
                    return;
                }
            }

            //Get a matching table {hypercubeIdx:excelIdx}
            Dictionary<int, int> dicColumnsPosInExcel = new Dictionary<int, int>(columnsPosInHyperCube.Count);
            // Maps a hypercube column index to its position in ColumnOrder, which is its sheet
            // column after PreserveColumnOrder. For example, ColumnOrder [2,0,1] maps 2→0, 0→1,
            // 1→2.
            for (int i = 0; i < columnsPosInHyperCube.Count; i++)
            {
                dicColumnsPosInExcel.Add(columnsPosInHyperCube[i], i);
            }

            //Get a list of column's hypercube AttributeExpressions' AttrIds
            var attributeExpressions = GetColumnExpressionAttributeIds(cloneHyperCube);

            //Filter columns that don't use any AttributeExpressions for background nor forecolor {hypercubeIdx:[AttrId]}
            Dictionary<int, List<AttrId>> dicHyperCubeIdxToAttrIds = new Dictionary<int, List<AttrId>>();
            for (int i = 0; i < attributeExpressions.Length; i++)
            {
                var columnAttributeExpressions = attributeExpressions[i];
                if (columnAttributeExpressions == null)
                    continue;
                int foreColorOrBgCount = 0;
                var currentAttrIds = new List<AttrId>();
                foreach (AttrId attrId in columnAttributeExpressions)
                {
                    if (attrId == AttrId.Background || attrId == AttrId.ForeColor)
                        foreColorOrBgCount++;
                    currentAttrIds.Add(attrId);
                }
                if (foreColorOrBgCount == 0)
                {
                    continue;
                }

                // Keys are definition indexes, with dimensions first and measures after, matching
                // the order built in GetColumnExpressionAttributeIds. Only columns with a
                // background or font colour expression are kept, but all of their AttrIds are
                // stored so values stay aligned by position.
                dicHyperCubeIdxToAttrIds.Add(i, currentAttrIds);
            }

            //Get url tag formula {hypercubeIdx: formula}
            var hyperLinkData = GetHyperLinkData(cloneHyperCube);
            Dictionary<int, string> dicHyperCubeIdxToUrlFormula = new Dictionary<int, string>();
            for (int i = 0; i < hyperLinkData.Length; i++)
            {
                if (hyperLinkData[i] == null)
                    continue;
                if (hyperLinkData[i].Type == RepresentationDimensionType.UrlTagged)
                    dicHyperCubeIdxToUrlFormula.Add(i, hyperLinkData[i].UrlLabel);
            }

            //Filter only columns we should rewrite {hyperCubeIdx}
            var distinctColumnsPosInHcToFormat = new List<int>(dicHyperCubeIdxToAttrIds.Keys.Union(dicHyperCubeIdxToUrlFormula.Keys)); //Unique & Ordered
            if (localSenseColumnIdx >= 0)
            {
                // In single-column mode, formatting is limited to the requested column. If that
                // column has no colours or links, the list becomes empty and nothing is formatted.
                distinctColumnsPosInHcToFormat = new List<int>(distinctColumnsPosInHcToFormat.Intersect(new List<int>() { localSenseColumnIdx }));
            }

            if (distinctColumnsPosInHcToFormat.Count == 0)
            {
                Log.Debug("PreserveTableFormatting - no formatting data");
                return;
            }

            //Filter columns if we ask for cell data not column data
            distinctColumnsPosInHcToFormat.Sort(); //UnionWith order is not garanteed
            Log.DebugFormat("PreserveTableFormatting - {0} columns to get", distinctColumnsPosInHcToFormat.Count);

            //Get all data with Garvovex engine
            HyperlinkCollection hyperLinkCollection = workSheet.AsposeWorksheet.Hyperlinks;
            foreach (NxDataPage page in GetDataPages(table.HyperCubePager, distinctColumnsPosInHcToFormat, rowIdx))
            {
                Rect dataArea = page.Area;
                // sheetRow starts at the page Top and is incremented before each write, so data
                // goes one row below Top. This leaves sheet row 0 for the header.
                int sheetRow = dataArea.Top;
                foreach (NxCellRows row in page.Matrix) //Not row but column chunk
                {
                    sheetRow++;

                    for (int localSheetColumnIdx = dataArea.Left; localSheetColumnIdx < dataArea.Left + dataArea.Width; localSheetColumnIdx++)
                    {
                        int hyperCubeColumnIdx;
                        // Page columns are hypercube indexes, so they are translated to the sheet
                        // column before any cell is touched.
                        if (!dicColumnsPosInExcel.TryGetValue(localSheetColumnIdx, out hyperCubeColumnIdx))
                        {
                            Log.WarnFormat("Cannot find excel column mapping corresponding to Sense column {0} while keeping source table's formatting. Skipping column/cell formatting.", localSheetColumnIdx);
                            continue;
                        }

                        WrappedCell excelCell = workSheet.Cells[sheetRow, hyperCubeColumnIdx];

                        string formatText;
                        if (dicHyperCubeIdxToUrlFormula.TryGetValue(localSheetColumnIdx, out formatText))
                        {
                            //Check here https://www.w3.org/wiki/HTML/Elements/a
                            hyperLinkCollection.Add(sheetRow, hyperCubeColumnIdx, 1, 1, (string)excelCell.Value); //Compromise because the suggested solution would force as to left align the data
                            excelCell.Value = formatText;
                        }

                        List<AttrId> attrIds;
                        if (dicHyperCubeIdxToAttrIds.TryGetValue(localSheetColumnIdx, out attrIds))
                        {
                            // The matrix row is indexed relative to the page, so the page's Left
                            // is subtracted. For example, a page with Left 4 puts hypercube column
                            // 5 at index 1.
                            INxAttributeExpressionValues attributeExpressionValues = row[localSheetColumnIdx - dataArea.Left].AttrExps;
                            if (attributeExpressionValues == null)
                                continue;

                            Style cellStyle = excelCell.GetStyle();

                            int idxAttrId = 0;
                            // Values are paired with attrIds by position: the n-th value belongs
                            // to the n-th AttrId of the column's definition. Values beyond
                            // attrIds.Count are ignored.
                            foreach (NxSimpleValue val in attributeExpressionValues.Values)
                            {
                                if (!(idxAttrId < attrIds.Count))
                                    break;

                                var doubleValue = val.Num;
                                AttrId attribute = attrIds[idxAttrId++];
                                // Only values that round into the UInt32 range are used. NaN,
                                // anything below -0.5 and anything from 4294967295.5 up are
                                // skipped, so the cast below cannot wrap. Columns with no colour
                                // expression produce such values, so skipping them is expected.
                                if (double.IsNaN(doubleValue) || doubleValue < -.5 || doubleValue >= 4294967295.5)
                                {
                                    //Some columns doesn't get any expression attributes that's why it's acceptable when we process those columns.
                                    continue;
                                }

                                //Rounding the double parameter up to an unsigned int UInt32 is required. It was found that, when passing values greater or equal to the float.MaxValue returned by Math.Round
                                //we do not receive a number value and any the value was always 0 thus wrong colors were applied
                                var iValue = (uint)Math.Round(doubleValue);

                                // The rounded value is reinterpreted as a signed int and read as
                                // packed ARGB, with alpha in the top byte. For example, 0xFF0000FF
                                // gives opaque blue.
                                Color format = Color.FromArgb((int)iValue);
                                switch (attribute)
                                {
                                    case AttrId.Background:
                                        // A solid pattern is needed for ForegroundColor to show as
                                        // the cell fill.
                                        cellStyle.Pattern = BackgroundType.Solid;
                                        cellStyle.ForegroundColor = format;
                                        break;

                                    case AttrId.ForeColor:
                                        cellStyle.Font.Color = format;
                                        break;
                                }
                            }
                            // GetStyle returns a copy, so the changes take effect only when the
                            // style is written back.
                            excelCell.SetStyle(cellStyle);
                        }
                    }
                }
            }
        }

        private static RepresentationDimension[] GetHyperLinkData(TableHyperCubeDef tableHyperCube)
        {
            var dimensions = tableHyperCube.Dimensions.Select(dim => dim.Def.Representation);
            // Measures get an empty representation so this array has one entry per column, in the
            // same dimension-then-measure order as the attribute arrays. Empty entries are never
            // UrlTagged.
            var measure = Enumerable.Repeat(new RepresentationDimension(), tableHyperCube.Measures.Count());

            return dimensions.Concat(measure).ToArray();
        }

        private static IEnumerable<AttrId>[] GetColumnExpressionAttributeIds(TableHyperCubeDef hyperCubeDef)
        {
            var dimensionsExpressions = hyperCubeDef.Dimensions.Select(dim => dim.AttributeExpressions);
            var measureExpressions = hyperCubeDef.Measures.Select(mea => mea.AttributeExpressions);

            var allColumnsExpressions = dimensionsExpressions.Concat(measureExpressions);

            return allColumnsExpressions.Select(ExtractAttrId).ToArray();
        }

        private static IEnumerable<AttrId> ExtractAttrId(IEnumerable<NxAttrExprDef> attrExprDefs)
        {
            // Null is passed through for columns without attribute expressions. Callers skip null
            // entries.
            if (attrExprDefs == null) return null;
            return attrExprDefs.Select(defs => defs.As<HyperCubeAttrExprDef>().Id).ToArray();
        }

        //cellRowIdx: idx in sense columns, not array index.
        private static IEnumerable<NxDataPage> GetDataPages(DataPager pager, List<int> distinctOrderedColumnsToGet, int? cellRowIdxToGet = null)
        {
            int nbColumns = distinctOrderedColumnsToGet.Count;

            //Get column ranges: the sense api only returns data that are contiguous by column
            List<Tuple<int, int>> columnRanges = ColumnGroupRanges(distinctOrderedColumnsToGet);

            // About 10000 cells are requested per page, split across the requested columns. For
            // example, 3 columns give 3333 rows per page. nbColumns is never 0 here, because the
            // caller returns early on an empty list.
            int nbCellsToRequest = 10000 / nbColumns;

            //Single process with rows, indeed only if requested
            int sheetFirstRow = 0;
            if (cellRowIdxToGet != null)
            {
                // In cell mode only one row is fetched. Top is one less than the requested index
                // because the writer increments sheetRow before the first write, so the value
                // lands on sheet row rowIdx.
                sheetFirstRow = cellRowIdxToGet.Value - 1;
                nbCellsToRequest = 1;
            }

            //Request each sub table
            NxPage[] pagesToGet = new NxPage[columnRanges.Count];
            for (int range = 0; range < columnRanges.Count; range++)
            {
                int firstColInRange = columnRanges[range].Item1;
                int nbColInRange = columnRanges[range].Item2;

                pagesToGet[range] = new NxPage()
                {
                    Left = firstColInRange,
                    Top = sheetFirstRow,
                    Width = nbColInRange,
                    Height = nbCellsToRequest
                };
            }

            //User ConcurrentBlockingCollection to mix the results of getting multiple data mixes
            BlockingCollection<NxDataPage> result = new BlockingCollection<NxDataPage>();

            //Get data
            IEnumerable<Task> tasks = pager.IteratePagesAsync(pagesToGet,
                cellRowIdxToGet != null ?
                    (Func<IEnumerable<NxPage>, IEnumerable<NxPage>>)null /* Atm, auto increment does not work since the SelectionToolBar plugin patch the row count that could cause unexpected behavior*/
                    : pages => pages.Select(page => new NxPage() { Top = page.Top + page.Height, Left = page.Left, Height = page.Height, Width = page.Width }))
                .Select(pagesTask => pagesTask.ContinueWith(task => {
                    // The continuation runs after the page task completes. Reading Result here
                    // rethrows any failure from the engine request.
                    var pages = pagesTask.Result;
                    foreach (var page in pages)
                    {
                        result.Add(page);
                    }
                }));

            Task allPagesTask = Task.WhenAll(tasks);
            allPagesTask.ContinueWith(completedTasks =>
            {
                // This runs only after every page continuation has added its pages. Without it,
                // the consuming enumeration in the caller would never finish.
                result.CompleteAdding(); //we notify the sheet
            });

            // The enumerable is returned before any page arrives. Consumption blocks until pages
            // are added and ends only after CompleteAdding. Pages from different column ranges can
            // arrive interleaved and in any order.
            return ConsumePages(result, allPagesTask); //Get the collection
            //This function does not wait for the end of Task.WhenAll to return data
        }

        private static IEnumerable<NxDataPage> ConsumePages(BlockingCollection<NxDataPage> result, Task allPagesTask)
        {
            foreach (NxDataPage page in result.GetConsumingEnumerable())
                yield return page;
            allPagesTask.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Groups a sorted list into (first column, count) runs of consecutive indexes, because the
        /// engine returns only contiguous columns per page. For example, [1,2,3,7,8,10] gives
        /// (1,3), (7,2), (10,1). An empty list gives no ranges.
        /// </summary>
        private static List<Tuple<int, int>> ColumnGroupRanges(List<int> orderedColumnsToGet)
        {
            //Find all column ranges. Garvovex only return contiguous column's values in a single request.
            List<Tuple<int, int>> columnRanges = new List<Tuple<int, int>>();
            if (orderedColumnsToGet.Count == 0)
                return columnRanges;

            //Get column ranges
            int startRange = 0;
            int nbCol = 1;
            int prevCol = orderedColumnsToGet[startRange];
            for (int range = 1; range < orderedColumnsToGet.Count; range++)
            {
                if (orderedColumnsToGet[range] == prevCol + 1)
                {
                    //Column only if contiguous
                    nbCol++;
                }
                else
                {
                    columnRanges.Add(new Tuple<int, int>(orderedColumnsToGet[startRange], nbCol));
                    startRange = range;
                    nbCol = 1;
                }
                prevCol = orderedColumnsToGet[range];
            }

            // The last open run is never closed inside the loop, so it is added here.
            columnRanges.Add(new Tuple<int, int>(orderedColumnsToGet[startRange], nbCol));

            return columnRanges;
        }


        //When we ask for all data (not row per row, thus ColumnNodeRequest, not CellNodeRequest), we use the SDK to export data to an excel file
        //Data order is correct but formatting might be missing
        private static void ProcessWorkbookAccordingToClientProperties(Workbook workbook, ITable table,
                     bool keepSourceFormat, int? excelColumnIdx = null, int? rowIdx = null)
        {

            //Get Sense IxroRa's hierarchical column order
            var columnsOrder = table.Properties.HyperCubeDef.ColumnOrder.ToArray();
            // Reordering must run before formatting, because PreserveTableFormatting addresses
            // cells by their position in ColumnOrder.
            PreserveColumnOrder(workbook, columnsOrder);
            if (keepSourceFormat)
            {
                PreserveTableFormatting(workbook.Worksheets[0], table, excelColumnIdx, rowIdx);
            }
        }

        #endregion
    }

    internal class SheetObjectCellNodeRequestResolver : SheetObjectRequestResolver<CellNodeRequest>
    {
        #region Public Methods and Operators

        public override IContentResponse Resolve(SenseApp doc, CellNodeRequest cellRequest, GenericObject visualizationBase)
        {
            // This marks the request as retryable, so a report can be rerun after an engine
            // failure.
            shouldRetry = true; //if Sense crashes there is no other option then restarting sense when it's sense's server fault and retrying the report. We put this line to enable that

            // Negative indexes are rejected before any export work is done.
            if (cellRequest.Row < 0 || cellRequest.Column < 0)
                throw new ArgumentOutOfRangeException("Row and column must be greater or equals than 0");

            var tempWs = ExportToBiffAndCleanTempFile(doc.GetConnectionString(), doc.EngineUri.Host, visualizationBase, cellRequest.KeepSourceFormats, null, false, cellRequest.Column, cellRequest.Row,
                                                    processWorkbook: (workbook) => {
                                                        // Extents are read before any deletion, so they
                                                        // describe the full sheet. Deleting the first Column
                                                        // columns moves the target column to index 0.
                                                        // Deleting lastColumn columns from index 1 then
                                                        // covers everything to its right.
                                                        int lastRow = workbook.Worksheets[0].Cells.MaxDataRow + 1;
                                                        int lastColumn = workbook.Worksheets[0].Cells.MaxDataColumn + 1;

                                                        //MaxDataColumn is the data Column index. Since we do not delete any columns before, it's equals to the number of remaining columns. In our case, we always have only 1 column left
                                                        //If request.Column != 0, we delete the appropriate first columns. Otherwise we would always export the first column
                                                        if (cellRequest.Column > 0)
                                                        {
                                                            //DeleteColumns(startpos, ColCount  , updateReference = true)
                                                            //Left argument to delete start at 0. Right argument is fine-tuned index to get desired row because datasource works this way
                                                            workbook.Worksheets[0].Cells.DeleteColumns(0, cellRequest.Column, true);
                                                        }
                                                        //DeleteColumns(startpos, ColCount  , updateReference = true)
                                                        //Left argument to delete start at 1. Right argument is number of columns below, which might be modified if the request reqeust.column-- is 0
                                                        workbook.Worksheets[0].Cells.DeleteColumns(1, lastColumn, true);

                                                        //Same for rows
                                                        if (cellRequest.Row > 0)
                                                        {
                                                            // Rows are trimmed the same way: the requested row
                                                            // moves to index 0, then everything below it is
                                                            // removed, leaving one cell.
                                                            workbook.Worksheets[0].Cells.DeleteRows(0, cellRequest.Row, true);
                                                        }
                                                        workbook.Worksheets[0].Cells.DeleteRows(1, lastRow, true);

                                                        //apply formating if necessary
                                                        if (!cellRequest.KeepSourceFormats && cellRequest.Format != null && cellRequest.Format.Trim() != "")
                                                        {
                                                            Style style = workbook.CreateStyle();
                                                            // Number is cleared so the Custom string decides the
                                                            // format. When the conversion fails, an empty Custom
                                                            // is applied instead.
                                                            style.Number = 0;

                                                            string excelFormat = null;

                                                            if (CellsHelper.TryDelphiFormatToExcelFormat(cellRequest.Format, out excelFormat))
                                                            {
                                                                style.Custom = excelFormat;
                                                            }
                                                            else
                                                            {
                                                                style.Custom = "";
                                                            }
                                                            // Only the number format is applied, so the fills,
                                                            // font colours and links set earlier are kept.
                                                            StyleFlag styleFlags = new StyleFlag(false) { NumberFormat = true };
                                                            workbook.Worksheets[0].Cells.Columns[0].ApplyStyle(style, styleFlags);
                                                        }
                                                    });
            try
            {
                tempWs.Position = 0;
                return new CellNodeResponse(cellRequest) { RawBytes = tempWs.ToArray() };
            }
            finally
            {
                tempWs?.Dispose();
            }
        }
        #endregion
    }

    internal class SheetObjectColumnNodeRequestResolver : SheetObjectRequestResolver<ColumnNodeRequest>
    {
        public override IContentResponse Resolve(SenseApp doc, ColumnNodeRequest columnRequest, GenericObject genericObject)
        {
            shouldRetry = true; //if Sense crashes there is no other option then restarting sense when it's sense's server fault and retrying the report. We put this line to enable that

            var columnIdList = genericObject.GetColumnIDs().ToList();
            // An unknown column id gives -1 and stops the request before any export.
            var excelColumnIndex = columnIdList.IndexOf(columnRequest.ColumnId);
            if (excelColumnIndex == -1)
            {
                throw new Exception($"Column not found '{columnRequest.ColumnId}' in object with id '{genericObject.Info.Id}' which is a '{genericObject.Info.Type}'");
            }

            var tempWs = ExportToBiffAndCleanTempFile(doc.GetConnectionString(), doc.EngineUri.Host, genericObject,
                                         columnRequest.KeepSourceFormats, columnRequest.TablePropertyValues, false, excelColumnIndex, null,
                                                    processWorkbook: (workbook) => {

                                                        //Delete all other columns from the sheet
                                                        //DeleteColumns(startpos, ColCount  , updateReference = true)
                                                        //Left argument to delete start at 0. Right argument is fine-tuned index to get desired column because datasource works this way
                                                        workbook.Worksheets[0].Cells.DeleteColumns(0, excelColumnIndex, true);
                                                        //DeleteColumns(startpos, ColCount  , updateReference = true)
                                                        //Left argument to delete start at 1. Right argument is number of columns below, which might be modified if the request reqeust.column-- is 0
                                                        workbook.Worksheets[0].Cells.DeleteColumns(1, workbook.Worksheets[0].Cells.MaxDataColumn, true);

                                                        //apply formating is required
                                                        if (!columnRequest.KeepSourceFormats && columnRequest.Format != null && columnRequest.Format.Trim() != "")
                                                        {
                                                            Style style = workbook.CreateStyle();
                                                            style.Number = 0;
                                                            string excelFormat = null;
                                                            if (CellsHelper.TryDelphiFormatToExcelFormat(columnRequest.Format, out excelFormat))
                                                            {
                                                                style.Custom = excelFormat;
                                                            }
                                                            else
                                                            {
                                                                style.Custom = "";
                                                            }

                                                            StyleFlag styleFlags = new StyleFlag(false) { NumberFormat = true };
                                                            workbook.Worksheets[0].Cells.Columns[0].ApplyStyle(style, styleFlags);

                                                        }
                                                    });
            try
            {
                tempWs.Position = 0;
                var columnTypes = genericObject.GetColumnTypes();
                return new ColumnNodeResponse(columnRequest)
                {
                    DataType = columnTypes.Count > excelColumnIndex ?
                                    columnTypes[excelColumnIndex] :
                                    default(Garvovex.Reporting.Engine.Messages.ColumnType),
                    RawBytes = tempWs.ToArray()
                };
            }
            finally
            {
                tempWs?.Dispose();
            }
        }
    }
}
