/*
 * Extracts one cell of a sheet object as a one-cell Xlsx workbook. The object is exported to a
 * workbook, and every other row and column is deleted from the first worksheet. When source
 * formats are not kept, a number format converted from the request's format string is applied. The
 * saved bytes are returned in a cell response.
 */
using System;
using System.IO;
using Aspose.Cells;
using Garvovex.Cells.Wrapper;
using CellsHelper = Garvovex.Cells.Wrapper.CellsHelper;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    class SheetObjectCellNodeRequestResolver<TTableSheetObject>
        : SheetObjectRequestResolver<CellNodeRequest, TTableSheetObject>
        where TTableSheetObject : IxroRaSheetObject, IxroRaSheetObject.ICells
    {
        protected override Garvovex.Printing.IContentResponse Resolve(IxroRaDocument doc, CellNodeRequest cellRequest, TTableSheetObject ixroRaSheetObject)
        {
            if (cellRequest.Row < 0 || cellRequest.Column < 0) throw new ArgumentOutOfRangeException("Row and column must be greater or equals than 0");

            var workbook = ExportToBiff(ixroRaSheetObject, cellRequest.KeepSourceFormats, null, true);
            if (workbook == null) throw new InvalidOperationException("Export failed");

            // Counted before any deletion, so these counts cover the whole exported data range.
            int maxClear = workbook.Worksheets[0].Cells.MaxDataRow + 1;
            int maxHClear = workbook.Worksheets[0].Cells.MaxDataColumn + 1;


            // Example for column 3: columns 0 to 2 are deleted, which shifts the target to column
            // 0. Then the full original column count is removed from index 1 on, leaving only the
            // target.
            if (cellRequest.Column > 0) workbook.Worksheets[0].Cells.DeleteColumns(0, cellRequest.Column, true);
            workbook.Worksheets[0].Cells.DeleteColumns((1), maxHClear, true);

            // Rows are cut the same way as columns: first everything above the target, then
            // everything below it.
            if (cellRequest.Row > 0) workbook.Worksheets[0].Cells.DeleteRows(0, cellRequest.Row, true);
            workbook.Worksheets[0].Cells.DeleteRows(1, maxClear, true);


            // A format that cannot be converted clears the custom number format instead of keeping
            // a partial one.
            if (!cellRequest.KeepSourceFormats && cellRequest.Format != null && cellRequest.Format.Trim() != "")
            {
                Style style = workbook.CreateStyle();
                style.Number = 0; string convert = "";
                if (CellsHelper.TryDelphiFormatToExcelFormat(cellRequest.Format, out convert))
                    style.Custom = convert;
                else
                    style.Custom = "";

                Garvovex.Cells.Wrapper.StyleFlag flag = new Garvovex.Cells.Wrapper.StyleFlag(false);
                flag.NumberFormat = true;
                workbook.Worksheets[0].Cells.Columns[0].ApplyStyle(style, flag);
            }

            // Enregistre le fichier EXCEL en mémoire
            using (MemoryStream stream = new MemoryStream())
            {
                workbook.Save(stream, SaveFormat.Xlsx);
                return new CellNodeResponse(cellRequest) { RawBytes = stream.ToArray() };
            }
        }
    }
}
