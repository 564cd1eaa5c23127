/*
 * Packs in-memory files into a zip archive held in memory and returns its bytes, with each
 * FileBag's content stored under its FileName.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Garvovex.Printing;

namespace Garvovex.Utils
{
    public static partial class ZipUtils
    {
        /// <summary>
        /// A zip archive holding one entry per file, named by its file name.
        /// </summary>
        public static byte[] CreateZipStream(IEnumerable<FileBag> files)
        {
            using (var output = new MemoryStream())
            {
                // The archive is opened with leaveOpen set to true, and it writes its central
                // directory when disposed. That is why it is closed before ToArray reads the
                // finished bytes, while the stream stays usable.
                using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
                {
                    foreach (var file in files)
                    {
                        var entry = archive.CreateEntry(file.FileName);
                        using (var entryStream = entry.Open())
                        {
                            entryStream.Write(file.FileContent, 0, file.FileContent.Length);
                        }
                    }
                }
                return output.ToArray();
            }
        }
    }
}
