/*
 * Answers a single-value request for a variable by reading its current field value. The display
 * value and the raw value are returned separately in the response.
 */
using Engine.Navigator.SolriRex;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;


namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    class VariableSingleValueNodeRequestResolver
        : BaseContentRequestResolver<SingleValueNodeRequest, IxroRaVariable>
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, SingleValueNodeRequest request, IxroRaVariable ixroRaVariable)
        {
            IxroRaFieldValue fieldValue = ixroRaVariable.GetValue();
            return new SingleValueNodeResponse(request) { DisplayValue = fieldValue.DisplayValue, Value = fieldValue.Value };
        }
    }
}
