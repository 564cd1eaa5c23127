/*
 * Contract for resolving a filter request against a document into a response.
 */
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV1210.Resolvers.Filters
{
    internal interface IFilterRequestResolver
    {
        IFilterResponse Resolve(IxroRaDocument doc, IFilterRequest request);
    }
}
