/*
 * Answers a dataset field node request by reading the current value of the IxroRaField passed in
 * with the request. It puts that value, converted with ToDescriptiveFilterFieldValue, into the
 * response's Value.
 */
using Engine.Navigator.SolriRex;

using Garvovex.Printing.Filters;

using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Engine.Messages;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class FieldDatasetFieldNodeRequestResolver : BaseContentRequestResolver<DatasetFieldNodeRequest, IxroRaField>
    {
        protected override Garvovex.Printing.IContentResponse Resolve(IxroRaDocument doc, DatasetFieldNodeRequest request, IxroRaField ixroRaField)
        {
            IxroRaFieldValue value = ixroRaField.GetValue();

            return new DatasetFieldNodeResponse(request)
            {
                Value = value.ToDescriptiveFilterFieldValue()
            };
        }
    }
}
