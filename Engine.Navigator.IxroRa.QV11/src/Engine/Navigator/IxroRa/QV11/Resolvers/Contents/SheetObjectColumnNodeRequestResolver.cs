/*
 * Exports one column of a sheet object as an xlsx workbook and reports the column's data type. A
 * column in the current column set is cut out of the full object export, and its number format can
 * be overridden. A column known to the object but not currently shown yields an empty workbook. An
 * id unknown to the object throws.
 */
using System;
using System.Collections.Generic;

using Engine.Navigator.SolriRex;

using System.IO;

using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Cells.Wrapper;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class SheetObjectColumnNodeRequestResolver<TColumnsSheetObject> :
        SheetObjectRequestResolver<ColumnNodeRequest, TColumnsSheetObject>
        where TColumnsSheetObject : IxroRaSheetObject, IxroRaSheetObject.IColumns
    {
        protected override Garvovex.Printing.IContentResponse Resolve(IxroRaDocument doc,
            ColumnNodeRequest columnRequest, TColumnsSheetObject ixroRaSheetObject)
        {
            var set = ixroRaSheetObject.GetCurrentColumnSet();
            // The current column set is searched first; a null column here means the id is not
            // among the shown columns.
            var column = set.Contains(columnRequest.ColumnId) ? set[columnRequest.ColumnId] : null;

            Workbook workbook;
            if (column == null)
            {
                // A column outside the current set still has to exist on the object. Its response
                // is an empty workbook carrying only the column's data type.
                var allColumns = ixroRaSheetObject.GetAllColumns();
                if (!allColumns.Contains(columnRequest.ColumnId))
                    throw new ArgumentOutOfRangeException("Column not found");

                column = allColumns[columnRequest.ColumnId];

                workbook = new Workbook();
            }
            else
            {
                workbook = ExportToBiff(ixroRaSheetObject, columnRequest.KeepSourceFormats,
                    columnRequest.TablePropertyValues);

                if (workbook == null)
                    throw new InvalidOperationException("Export failed");


                #region export by column

                // The column's position in the current set is assumed to match its column in the
                // exported sheet.
                var index = set.IndexOf(column);

                // Removes the index columns in front of the target so it moves to column 0. For
                // index 3 in a six-column export, columns 0 to 2 go.
                workbook.Worksheets[0].Cells.DeleteColumns(0, index, true);
                // MaxDataColumn is zero-based, so it equals the count of columns after column 0.
                // In the example, three columns remain and MaxDataColumn=2 deletes columns 1 and
                // 2, leaving only the target.
                workbook.Worksheets[0].Cells.DeleteColumns(1, workbook.Worksheets[0].Cells.MaxDataColumn, true);

                // A format override is applied only when source formats are not kept and the
                // format is non-blank.
                if (!columnRequest.KeepSourceFormats)
                {
                    if (columnRequest.Format != null && columnRequest.Format.Trim() != "")
                    {
                        var stl = workbook.CreateStyle();
                        stl.Number = 0;
                        string formatExcel;
                        // If the format cannot be converted, the custom number format is cleared
                        // to an empty string.
                        if (CellsHelper.TryDelphiFormatToExcelFormat(columnRequest.Format, out formatExcel))
                        {
                            stl.Custom = formatExcel;
                        }
                        else
                        {
                            stl.Custom = "";
                        }

                        // The flag enables only the number format, so the column's other style
                        // properties stay as exported.
                        var stf = new StyleFlag(false);
                        stf.NumberFormat = true;
                        workbook.Worksheets[0].Cells.Columns[0].ApplyStyle(stl, stf);
                    }
                }

                #endregion
            }


            using (var sw = new MemoryStream())
            {
                workbook.Save(sw, Aspose.Cells.SaveFormat.Xlsx);

                return new ColumnNodeResponse(columnRequest)
                {
                    DataType = column.DataType,
                    RawBytes = sw.ToArray()
                };
            }
        }
    }
}
