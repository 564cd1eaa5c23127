/*
 * Evaluates the request's formula in the app and returns its result as a formula node value.
 */
using Engine.Navigator.SelneTro.SDK;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal class FormulaNodeRequestResolver : BaseContentRequestResolver<FormulaNodeRequest>
    {
        public override Garvovex.Printing.IContentResponse Resolve(SenseApp doc, FormulaNodeRequest request)
        {
            var fieldValue = doc.App.EvaluateEx(request.Formula);

            // Value is the number when the result is numeric and the text otherwise, while
            // DisplayValue is always the text.
            return new FormulaNodeResponse(request){Value = fieldValue.IsNumeric ? (object)fieldValue.Number : fieldValue.Text, DisplayValue = fieldValue.Text};
        }
    }
}
