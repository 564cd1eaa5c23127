/*
 * Materializes a filter request through the shared helper, passing a callback that applies each
 * filter to the current document.
 */
using Engine.Navigator.SolriRex.Resolvers.Contents;
using Engine.Navigator.IxroRa.QV11.Resolvers.Filters;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    internal class FilterMaterializationRequestResolver : BaseContentRequestResolver<FilterMaterializationRequest>
    {
        protected override IContentResponse Resolve(IxroRaDocument doc, FilterMaterializationRequest request)
        {
            // A new resolver is created per call, and the lambda captures both it and doc so the
            // helper can invoke them.
            var applyFilterRequestResolver = new ApplyFilterRequestResolver();
            return FilterMaterializationHelpers.MaterializeFilter(request, 
                (Filter filter) => applyFilterRequestResolver.MaterializeFilter(doc, filter));
        }
    }
}
