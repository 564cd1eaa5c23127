/*
 * Reads the single value a chart object holds and returns it as a dataset field node value.
 */
using Engine.Navigator.SelneTro.SDK.Extensions;
using Garvovex.Engine;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    class SheetObjectDatasetFieldNodeRequestResolver : SheetObjectRequestResolver<DatasetFieldNodeRequest>
    {
        public override IContentResponse Resolve(SenseApp doc, DatasetFieldNodeRequest datasetFieldRequest, GenericObject genericObject)
        {
            // Fetches one row from offset zero, keyed by the request's object id.
            var columnDataPages = genericObject.ExtractDataFromCharts(new[] { datasetFieldRequest.ObjectId }, 1, 0, false);

            var result = new DatasetFieldNodeResponse(datasetFieldRequest);

            // Each visited cell overwrites result.Value, so the last cell wins; numeric cells keep
            // both number and text, and null text becomes an empty string.
            columnDataPages[datasetFieldRequest.ObjectId].ForEachCell(cell => result.Value = cell.IsNumeric() ? new DescriptiveFilterFieldValue(cell.Num, cell.Text ?? "") : new DescriptiveFilterFieldValue(cell.Text ?? ""));

            return result;
        }
    }
}
