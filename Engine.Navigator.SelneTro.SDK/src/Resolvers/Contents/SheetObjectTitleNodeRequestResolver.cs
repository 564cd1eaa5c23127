/*
 * Produces a visualization's title as both the display value and the value, evaluating its title
 * string expression in the app when one is set.
 */
namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    using global::Garvovex.Engine;
    using global::Garvovex.Printing;
    using global::SelneTro.Client;
    using global::SelneTro.Client.Visualizations;
    using global::Garvovex.Reporting.Engine.Messages.Requests;
    using global::Garvovex.Reporting.Engine.Messages.Responses;

    internal class SheetObjectTitleNodeRequestResolver :
        BaseContentRequestResolver<TitleNodeRequest, VisualizationBase>
    {

        public override IContentResponse Resolve(SenseApp doc, TitleNodeRequest request, VisualizationBase visualizationBase)
        {
            // When there is no title expression, the title stays an empty string.
            dynamic title = ""; string customTitle;
            if (visualizationBase.Properties.Title.StringExpression != null)
            {
                customTitle = doc.App.Evaluate(visualizationBase.Properties.Title.StringExpression.Expr);
                // If the evaluation gives "-", the raw expression text is used instead, so the
                // caller sees the unevaluated expression.
                title = customTitle != "-" ? customTitle : visualizationBase.Properties.Title.StringExpression.Expr;
            }
            return new TitleNodeResponse(request) { DisplayValue = title, Value = title };
        }
    }
}
