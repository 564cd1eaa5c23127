/*
 * Resolves a dataset field node by reading the first value of the field's first group field
 * definition and returning it as a descriptive value that carries a number when the cell is
 * numeric.
 */
using System.Linq;
using Engine.Navigator.SelneTro.SDK;
using Engine.Navigator.SelneTro.SDK.Extensions;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal class FieldDatasetFieldNodeRequestResolver : BaseContentRequestResolver<DatasetFieldNodeRequest, global::SelneTro.Client.AppField>
    {
        public override Garvovex.Printing.IContentResponse Resolve(SenseApp app, DatasetFieldNodeRequest request, global::SelneTro.Client.AppField appField)
        {
            var fieldId = appField.DimensionInfo.GroupFieldDefs.First();

            // Each First() throws if the field, the page or the matrix row is empty.
            var cell = app.App.GetFieldValue(fieldId).First().Matrix.First().First();

            // Null cell text becomes an empty string, so both value forms get a non-null display
            // text.
            var displayValue = cell.Text ?? "";

            return new DatasetFieldNodeResponse(request)
            {
                Value = (cell.IsNumeric())
                            ? new DescriptiveFilterFieldValue(cell.Num, displayValue)
                            : new DescriptiveFilterFieldValue(displayValue)
            };
        }
    }
}
