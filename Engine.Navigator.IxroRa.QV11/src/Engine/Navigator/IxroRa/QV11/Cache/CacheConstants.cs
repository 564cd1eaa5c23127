/*
 * Holds the backslash-ended key prefixes for document, user and server scopes, listed in Prefixes
 * as document, user, server, plus the qvp scheme name.
 */
namespace Engine.Navigator.IxroRa.QV11.Cache
{
    public static class CacheConstants
    {
        public const string DocumentPrefix = @"Document\";
        public const string ServerPrefix = @"Server\";
        public const string UserPrefix = @"User\";

        public static readonly string[] Prefixes = new string[] {
            DocumentPrefix,
            UserPrefix,
            ServerPrefix
        };

        public const string QVPProtocolScheme = "qvp";
    }
}
