/*
 * Contract for resolving a content request against a document and one of its objects.
 */
namespace Engine.Navigator.IxroRa.QV11.Resolvers.Contents
{
    using Garvovex.Printing;

    internal interface IContentRequestResolver
    {
        IContentResponse Resolve(IxroRaDocument doc, IContentRequest request, IxroRaObject ixroRaObject);
    }
}
