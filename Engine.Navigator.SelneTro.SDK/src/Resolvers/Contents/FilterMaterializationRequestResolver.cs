/*
 * Materializes a filter request by handing each filter to an ApplyFilterRequestResolver against
 * the same app, with the shared helper doing the rest of the work.
 */
using Engine.Navigator.SelneTro.SDK.Resolvers.Filters;
using Engine.Navigator.SolriRex.Resolvers.Contents;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal class FilterMaterializationRequestResolver : BaseContentRequestResolver<FilterMaterializationRequest, global::SelneTro.Client.AppField>
    {
        public override Garvovex.Printing.IContentResponse Resolve(SenseApp doc, FilterMaterializationRequest request, global::SelneTro.Client.AppField appField)
        {
            // A new resolver is created for each request, and the lambda closes over it and doc.
            var applyFilterRequestResolver = new ApplyFilterRequestResolver();
            return FilterMaterializationHelpers.MaterializeFilter(request, filter => applyFilterRequestResolver.MaterializeFilter(doc, filter));
        }
    }
}
