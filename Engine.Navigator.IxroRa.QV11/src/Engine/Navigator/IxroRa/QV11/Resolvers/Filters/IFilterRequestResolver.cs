/*
 * Contract for resolving a filter request against a document into a filter response.
 */
namespace Engine.Navigator.IxroRa.QV11.Resolvers.Filters
{
    using Garvovex.Printing;

    internal interface IFilterRequestResolver
    {
        IFilterResponse Resolve(IxroRaDocument doc, IFilterRequest request);
    }
}
