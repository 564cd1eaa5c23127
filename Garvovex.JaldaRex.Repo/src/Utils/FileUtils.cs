using System;
using System.IO;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Creates a new, empty directory with a unique name under the system temporary folder.
        /// </summary>
        public static string CreateTmpDirectory()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
