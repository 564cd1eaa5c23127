using System.IO;
using System.IO.Compression;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public static class ZipStreamExtensions
    {
        /// <summary>
        /// Writes every entry of the zip archive held in the stream below the folder.
        /// </summary>
        public static void ExtractZipToDirectory(this MemoryStream zipStream, string directory)
        {
            zipStream.Position = 0;
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Read, true))
            {
                Directory.CreateDirectory(directory);
                archive.ExtractToDirectory(directory);
            }
        }
    }
}
