/*
 * Opens an app at a location and creates an app-bound session when the caller supplies none.
 */
using Garvovex.Engine;

namespace Engine.Navigator.SelneTro.SDK.Extensions
{
    internal static class LocationExtensionsEx
    {
        public static IApp AppEx(this ILocation location, IAppIdentifier appIdentifier, ISession session = null, bool noData = false)
        {
            if (session == null)
                session = Session.WithApp(appIdentifier);

            var hub = location.Hub(session);

            try
            {
                return hub.OpenApp(appIdentifier.AppId, noData: noData);
            }
            catch (System.Exception)
            {
                // If OpenApp throws, the hub created here is disposed and the original exception
                // is rethrown with its stack intact.
                hub.Dispose();
                throw;
            }
        }
    }
}
