/*
 * Turns a filter request on an app into a filter response.
 */
using Garvovex.Printing;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Filters
{
    internal interface IFilterRequestResolver
    {
        IFilterResponse Resolve(SenseApp doc, IFilterRequest request);
    }
}
