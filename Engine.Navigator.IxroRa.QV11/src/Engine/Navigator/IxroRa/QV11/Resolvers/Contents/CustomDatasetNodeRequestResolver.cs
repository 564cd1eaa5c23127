/*
 * Returns the possible values of exactly one field, 1024 per page, as one-element rows. The
 * request's page number selects the slice of values. The field id decides which response slots are
 * filled: when it is listed among the request's optional ids, the optional slots get descriptive
 * values, and otherwise the dataset slots get plain filter values. A page count is returned only
 * with page 0.
 */
using System.Linq;

using Engine.Navigator.SolriRex;

using Garvovex.Printing.Filters;

using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class CustomDatasetNodeRequestResolver : BaseContentRequestResolver<CustomDatasetNodeRequest>
    {
        private const int PageSize = 1024;
        protected override Garvovex.Printing.IContentResponse Resolve(IxroRaDocument doc, CustomDatasetNodeRequest customDatasetNodeRequest)
        {            
            if (customDatasetNodeRequest.FieldIds == null || customDatasetNodeRequest.FieldIds.Length != 1)
            {
                throw new System.ArgumentException("The request need to contains only one FieldId");
            }
            string fieldId = customDatasetNodeRequest.FieldIds[0];
            IxroRaField field = doc.GetField(customDatasetNodeRequest.FieldIds[0]);
            IxroRaArrayOfFieldValue values = field.GetPossibleValues();
            // Ceiling division, computed only for page 0 and null for any other page. For example,
            // 2500 values give 2 full pages plus 452 left over, so 3 pages; 2048 values give 2; no
            // values give 0.
            int? totalPages = customDatasetNodeRequest.Page == 0
                ? (values.Count / PageSize) + (values.Count % PageSize == 0 ? 0 : 1)
                : default(int?);

            // Page n starts at value n*1024, so page 2 covers values 2048 to 3071. A page past the
            // end yields no rows.
            var page = values.Skip(customDatasetNodeRequest.Page * PageSize).Take(PageSize);
            if (customDatasetNodeRequest.OptionalDatasetFieldNodeObjectIds.Contains(fieldId))
            {
                return new CustomDatasetNodeResponse(customDatasetNodeRequest)
                {
                    TotalPages = totalPages,
                    OptionalFieldIds = new[] { field.Id },
                    OptionalFieldValues = page.Select(v => new[] { v.ToDescriptiveFilterFieldValue() }).ToArray()
                };
            }
            else
            {
                return new CustomDatasetNodeResponse(customDatasetNodeRequest)
                {
                    TotalPages = totalPages,
                    DatasetFieldIds = new[] { field.Id },
                    DatasetFieldValues = page.Select(v => new[] { v.ToFilterFieldValue() }).ToArray()
                };
            }
        }
    }
}
