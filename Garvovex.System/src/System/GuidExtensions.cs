/*
 * Builds a temp-folder path named by the GUID's 32 hex digits. The N format contains no dots, so
 * ChangeExtension only appends to it.
 */
using System;
using System.IO;

namespace System
{
    public static class GuidExtensions
    {
        public static string GetTempFilename(this Guid guid, string extension = "")
        {
            return Path.ChangeExtension(
                Path.Combine(Path.GetTempPath(), guid.ToString("N")),
                extension
            );
        }
    }
}
