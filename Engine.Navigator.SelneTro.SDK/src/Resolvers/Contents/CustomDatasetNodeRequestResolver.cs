/*
 * Answers a custom dataset node request for exactly one field by reading one page of that field's
 * possible values from the app and returning them one value per row. The field size is read first
 * so the response for page 0 can report the total page count. If the field appears in the
 * request's optional dataset field node ids, the values go out as descriptive values in the
 * optional slots; otherwise they go out as plain filter values in the dataset slots. Both helpers
 * build their rows in the order the page cells are visited.
 */
using System;
using System.Linq;
using Engine.Navigator.SelneTro.SDK;
using Engine.Navigator.SelneTro.SDK.Extensions;
using Garvovex.Engine;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal class CustomDatasetNodeRequestResolver : BaseContentRequestResolver<CustomDatasetNodeRequest>
    {
        /// <summary>
        /// Rows per page, used both to count pages and to fetch a page, so the two always agree.
        /// </summary>
        public const int PageSize = 128;

        public override Garvovex.Printing.IContentResponse Resolve(SenseApp app, CustomDatasetNodeRequest customDatasetNodeRequest)
        {
            // A null list, an empty list and a list of two or more ids are all rejected here.
            if (customDatasetNodeRequest.FieldIds == null || customDatasetNodeRequest.FieldIds.Count() != 1)
                throw new ArgumentException("The request needs to contain only one FieldId");

            var fieldId = customDatasetNodeRequest.FieldIds[0];

            // The field id goes through RemovePrefix("F\\") before each app call, both here and at
            // the page fetch below.
            var count = app.App.GetFieldSize(fieldId.RemovePrefix("F\\"));

            // Ceiling division is reported only for page 0; every later page gets null. For
            // example, 300 values give 300 / 128 = 2 with a remainder, so 3 pages, 256 values give
            // exactly 2, and 0 values give 0.
            var totalPages = customDatasetNodeRequest.Page == 0 ? ((int?) ((count % PageSize == 0) ? (count / PageSize) : ((count / PageSize) + 1))) : null;

            var paginatedFieldValue = app.App.GetPossibleFieldValuesByPage(
                    fieldId.RemovePrefix("F\\"),
                    customDatasetNodeRequest.Page,
                    PageSize);
            
            if (customDatasetNodeRequest.OptionalDatasetFieldNodeObjectIds.Contains(fieldId))
            {
                Garvovex.Reporting.Engine.Messages.Responses.DescriptiveFilterFieldValue[][] descriptiveFilterFieldValues = GetDescriptiveFilterFieldValues(paginatedFieldValue);

                var response = new CustomDatasetNodeResponse(customDatasetNodeRequest){
                            OptionalFieldIds = new [] { fieldId },
                            OptionalFieldValues = descriptiveFilterFieldValues,
                            TotalPages = totalPages
                    };


                return response;
            }
            else
            {
                FilterFieldValue[][] filterFieldValues = GetFilterFieldValues(paginatedFieldValue);

                return new CustomDatasetNodeResponse(customDatasetNodeRequest)
                           {
                               DatasetFieldIds = new[] {fieldId},
                               DatasetFieldValues = filterFieldValues,
                               TotalPages = totalPages
                           };
            }
        }

        private FilterFieldValue[][] GetFilterFieldValues(System.Collections.Generic.IEnumerable<NxDataPage> paginatedFieldValue)
        {
            // The array length comes from CellRowCount, and i advances once per visited cell, so
            // ForEachCell must visit exactly that many cells for every row to be filled and no
            // index to run past the end.
            var TempFieldValues = new FilterFieldValue[(paginatedFieldValue.CellRowCount())][];
            var i = 0;
            paginatedFieldValue.ForEachCell(cell =>
            {
                TempFieldValues[i] = new[] { cell.ToFilterFieldValue()};
                i++;
            });
            return TempFieldValues;
        }

        private DescriptiveFilterFieldValue[][] GetDescriptiveFilterFieldValues(System.Collections.Generic.IEnumerable<NxDataPage> paginatedFieldValue)
        {
            // Same sizing rule as GetFilterFieldValues: one single-value row per visited cell, so
            // the cell count must match CellRowCount.
            var descriptiveFilterFieldValues = new DescriptiveFilterFieldValue[(paginatedFieldValue.CellRowCount())][];
            var j = 0;
            paginatedFieldValue.ForEachCell(cell =>
            {
                descriptiveFilterFieldValues[j] = new[] { cell.ToDescriptiveFilterFieldValue()};
                j++;
            });
            return descriptiveFilterFieldValues;
        }
    }
}
