/*
 * Answers a dataset-field request. The requested column is looked up by the request's object id in
 * the sheet object's current column set. The value at row 0 is returned in descriptive form.
 */
using Engine.Navigator.IxroRa.QV11;
using Garvovex.Collections;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    class SheetObjectDatasetFieldNodeRequestResolver<TColumnsSheetObject>
        : SheetObjectRequestResolver<DatasetFieldNodeRequest, TColumnsSheetObject>
        where TColumnsSheetObject : IxroRaSheetObject, IxroRaSheetObject.IColumns
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, DatasetFieldNodeRequest datasetFieldRequest, TColumnsSheetObject ixroRaSheetObject)
        {
            IReadOnlyKeyedCollectionEx<string, IxroRaColumn> columns = ixroRaSheetObject.GetCurrentColumnSet();
            IxroRaColumn column = columns[datasetFieldRequest.ObjectId];
            // Row index 0: only the first value is returned, however many rows the object holds.
            var fieldValue = ixroRaSheetObject.GetValue(column, 0);
            return new DatasetFieldNodeResponse(datasetFieldRequest) { Value = fieldValue.ToDescriptiveFilterFieldValue() };
        }
    }
}
