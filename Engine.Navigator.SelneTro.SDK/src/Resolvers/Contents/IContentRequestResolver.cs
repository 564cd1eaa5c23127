/*
 * Turns a content request on an app and one engine object into a content response.
 */
using Garvovex.Engine;
using Garvovex.Printing;

namespace Engine.Navigator.SelneTro.SDK.Resolvers.Contents
{
    internal interface IContentRequestResolver
    {
        IContentResponse Resolve(string connectionString, SenseApp app, IContentRequest request, IQixClassBase senseObject);
    }
}
