/*
 * Treats a path that starts with "qvp" in any case as a server URI and any other path as a file
 * path. Normalize lower-cases server paths as given and file paths after expanding them to full
 * paths. GetServerName returns a server path's URI host, and null otherwise.
 */
using System;
using System.IO;

namespace Engine.Navigator.IxroRa
{
    public static class IxroRaPath
    {
        public static bool IsQvpPath(string path)
        {
            return path.StartsWith("qvp", StringComparison.OrdinalIgnoreCase);
        }

        public static string Normalize(string path)
        {
            return (IsQvpPath(path)
                       ? path
                       : Path.GetFullPath(path)).ToLowerInvariant();
        }

        public static string GetServerName(string path)
        {
            if (IsQvpPath(path))
            {
                Uri qvUri;
                if (Uri.TryCreate(path, UriKind.RelativeOrAbsolute, out qvUri))
                {
                    return qvUri.Host;
                }
            }

            return null;
        }
    }
}
