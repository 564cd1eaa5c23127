using System.IO;
using System.IO.Compression;

namespace Garvovex.Utils
{
    /// <summary>
    /// Packs a saved report with its side files into one zip archive.
    /// </summary>
    internal static class ZipUtils
    {
        /// <summary>
        /// Writes "name.zip" beside the file, holding the file and, when present, its "name_files"
        /// folder with the folder's relative paths; returns the zip's path.
        /// </summary>
        public static string CreateZip(string fileName)
        {
            var zipName = Path.ChangeExtension(fileName, ".zip");
            var folderName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + "_files");

            using (var archive = ZipFile.Open(zipName, ZipArchiveMode.Create))
            {
                archive.CreateEntryFromFile(fileName, Path.GetFileName(fileName));
                if (Directory.Exists(folderName))
                {
                    var baseLength = Path.GetDirectoryName(fileName).Length + 1;
                    foreach (var file in Directory.GetFiles(folderName, "*", SearchOption.AllDirectories))
                    {
                        archive.CreateEntryFromFile(file, file.Substring(baseLength).Replace(Path.DirectorySeparatorChar, '/'));
                    }
                }
            }
            return zipName;
        }
    }
}
