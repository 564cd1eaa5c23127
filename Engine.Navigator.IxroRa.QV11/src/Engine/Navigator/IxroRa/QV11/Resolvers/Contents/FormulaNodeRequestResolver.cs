/*
 * Evaluates the request's formula against the given document. Both the resulting raw value and its
 * display text are copied into the response.
 */
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class FormulaNodeRequestResolver : BaseContentRequestResolver<FormulaNodeRequest>
    {
        protected override Garvovex.Printing.IContentResponse Resolve(IxroRaDocument doc, FormulaNodeRequest request)
        {
            var value = doc.Evaluate(request.Formula);

            return new FormulaNodeResponse(request)
            {
                Value = value.Value,
                DisplayValue = value.DisplayValue
            };
        }
    }
}
