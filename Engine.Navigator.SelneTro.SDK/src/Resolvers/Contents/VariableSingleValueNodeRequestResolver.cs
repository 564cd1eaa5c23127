/*
 * Resolves a single-value node that refers to an app variable. The object id without the variable
 * prefix is the variable name. A definition starting with "=" is evaluated in the app; any other
 * definition is returned as plain text.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    using System;
    using System.Linq;
    using global::Garvovex.Printing;
    using global::Garvovex.Reporting.Engine.Messages.Requests;
    using global::Garvovex.Reporting.Engine.Messages.Responses;
    using Extensions;

    internal class VariableSingleValueNodeRequestResolver :
        BaseContentRequestResolver<SingleValueNodeRequest>
    {
        public override IContentResponse Resolve(SenseApp doc, SingleValueNodeRequest request)
        {
            var varName = request.ObjectId.RemovePrefix(Constants.VariableIdPrefix);
            global::SelneTro.Client.VariableObjectViewListContainer variable;
            try
            {
                // First throws when no variable has that name; the catch wraps the error with the
                // name in its message and keeps the original as the inner exception.
                variable = doc.GetVariableList().Items.First(item => item.Name == varName);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Variable not found : {0}", varName), ex);
            }
            // Leading whitespace is ignored, so " =Sum(x)" counts as an expression.
            if (variable.Definition.Trim().StartsWith("="))
            {
                var expression = doc.App.EvaluateEx(variable.Definition ?? "=Null");
                // An evaluation result of "-" falls back to the definition text.
                if (expression.Text == "-")
                    expression.Text = variable.Definition;

                // A numeric result keeps its number as the value, while the display value stays
                // the text.
                return new SingleValueNodeResponse(request)
                {
                    DisplayValue = expression.Text,
                    Value = expression.IsNumeric ? (object)expression.Number : expression.Text,
                };
            }
            else
            {
                return new SingleValueNodeResponse(request)
                {
                    DisplayValue = variable.Definition,
                    Value = variable.Definition,
                };
            }
        }
    }
}
