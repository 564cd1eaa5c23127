/*
 * Builds one page of a sheet object's data as a dataset response. A column is kept if it maps to a
 * field or is requested as optional. The fetched headers are then split by index. Optional columns
 * return descriptive values plus a column-to-field map. All other columns return plain filter
 * values, identified by their field ids. Total pages are computed only when page 0 is requested.
 */
using System;
using System.Linq;
using Engine.Navigator.SolriRex;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Exceptions;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Utils;
using DatasetNodeRequest = Garvovex.Reporting.Engine.Messages.Requests.DatasetNodeRequest;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    class SheetObjectDatasetNodeRequestResolver<TColumnsSheetObject>
        : SheetObjectRequestResolver<DatasetNodeRequest, TColumnsSheetObject>
        where TColumnsSheetObject : IxroRaSheetObject, IxroRaSheetObject.IColumns
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, DatasetNodeRequest request, TColumnsSheetObject ixroRasSheetObject)
        {
            IxroRaColumn[] columns = ixroRasSheetObject.GetCurrentColumnSet()
                .Where(c => c.GetField() != null || request.OptionalDatasetFieldNodeObjectIds.Contains(c.Id))
                .ToArray();

            IxroRaSheetObject.IIxroRaFieldValueList<IxroRaFieldValue> data = ixroRasSheetObject.GetData(columns);

            // Ceiling division: 25 rows with a page size of 10 give 2 + 1 = 3 pages. The value
            // stays null for any page other than 0.
            var totalPages = request.Page == 0
                    ? (data.Count / data.PageSize) + (data.Count % data.PageSize == 0 ? 0 : 1)
                    : (int?)null;
            // Pages are zero-based: page 2 with a page size of 10 skips 20 rows.
            int skip = request.Page * data.PageSize;
            int take = data.PageSize;

            // Headers

            int[] optionalIndexes = data.Headers
                .Select((header, index) => new { header, index })
                .Where(hi => request.OptionalDatasetFieldNodeObjectIds.Contains(hi.header.Id))
                .Select(hi => hi.index)
                .ToArray();

            int[] datasetIndexes = Enumerable.Range(0, data.Headers.Length)
                .Except(optionalIndexes)
                .ToArray();

            // The column filter admits fieldless columns only when they are optional, so the
            // non-optional headers are expected to carry a field here.
            string[] datasetFieldIds = datasetIndexes.Select(i => ((IxroRaColumn)data.Headers[i]).GetField().Id).ToArray();

            // An optional column may have no field, so its field id in the map can be null.
            var objectMaps = optionalIndexes
                .Select(i => (IxroRaColumn)data.Headers[i])
                .Select(column => new { column, field = column.GetField() })
                .Select(cf => new DatasetNodeResponse.ObjectMap(cf.column.Id, cf.field?.Id))
                .ToArray();

            // Rows

            FilterFieldValue[][] fieldValues = data.Skip(skip).Take(take)
                .Select(row => datasetIndexes.Select(i => row[i] == null ? null : row[i].ToFilterFieldValue()).ToArray())
                .ToArray();

            // Takes the same page slice as the plain values, projected over the optional indexes.
            // Null cells stay null in both arrays.
            DescriptiveFilterFieldValue[][] optionalFieldValues = data.Skip(skip).Take(take)
                .Select(row => optionalIndexes.Select(i => row[i] == null ? null : row[i].ToDescriptiveFilterFieldValue()).ToArray())
                .ToArray();

            // Response

            return new DatasetNodeResponse(request) {
                TotalPages = totalPages,
                DatasetFieldIds = datasetFieldIds,
                DatasetFieldValues = fieldValues,
                OptionalDatasetFieldNodeObjects = objectMaps,
                OptionalFieldValues = optionalFieldValues
            };
        }
    }
}
