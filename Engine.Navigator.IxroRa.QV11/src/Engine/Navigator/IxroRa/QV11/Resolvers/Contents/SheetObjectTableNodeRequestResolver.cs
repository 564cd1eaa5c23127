/*
 * Exports a table sheet object to a workbook, passing on the request's keep-source-formats flag
 * and property values. The workbook is saved as Xlsx in memory and its bytes are returned in a
 * table response. A null workbook is reported as a failed export.
 */
using System;
using System.IO;
using Aspose.Cells;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents {
    class SheetObjectTableNodeRequestResolver<TTableSheetObject>
        : SheetObjectRequestResolver<TableNodeRequest, TTableSheetObject>
        where TTableSheetObject : IxroRaSheetObject, IxroRaSheetObject.ITable
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, TableNodeRequest tableRequest, TTableSheetObject ixroRasSheetObject)
        {
            var workbook = ExportToBiff(ixroRasSheetObject, tableRequest.KeepSourceFormats, tableRequest.PropertyValues, false);
            if (workbook == null) throw new InvalidOperationException("Export failed");

            using (MemoryStream stream = new MemoryStream()) {
                workbook.Save(stream, SaveFormat.Xlsx);
                return new TableNodeResponse(tableRequest) { RawBytes = stream.ToArray() };
            }
        }
    }
}
