using System;
using System.IO;
using System.IO.Compression;

namespace Garvovex.Utils
{
    public static partial class ZipUtils
    {
        /// <summary>
        /// A copy of the zip archive with every entry renamed by the function; the content of the
        /// entries is kept. The returned stream is positioned at its start.
        /// </summary>
        public static MemoryStream RenameZipEntries(MemoryStream zipStream, Func<string, string> rename)
        {
            zipStream.Seek(0, SeekOrigin.Begin);
            var output = new MemoryStream();
            using (var source = new ZipArchive(zipStream, ZipArchiveMode.Read, true))
            using (var target = new ZipArchive(output, ZipArchiveMode.Create, true))
            {
                foreach (var entry in source.Entries)
                {
                    var renamed = target.CreateEntry(rename(entry.FullName));
                    renamed.LastWriteTime = entry.LastWriteTime;
                    using (var from = entry.Open())
                    using (var to = renamed.Open())
                    {
                        from.CopyTo(to);
                    }
                }
            }
            output.Seek(0, SeekOrigin.Begin);
            return output;
        }
    }
}
