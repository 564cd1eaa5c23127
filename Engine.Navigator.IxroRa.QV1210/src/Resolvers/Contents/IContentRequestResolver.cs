/*
 * Contract for turning a content request on a document object into a response.
 */
using Garvovex.Printing;

namespace Engine.Navigator.IxroRa.QV1210.Resolvers.Contents
{
    internal interface IContentRequestResolver
    {
        IContentResponse Resolve(IxroRaDocument doc, IContentRequest request, IxroRaObject ixroRaObject);
    }
}
