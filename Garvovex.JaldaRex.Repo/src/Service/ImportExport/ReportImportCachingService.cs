/*
 * Saves an uploaded report template through IFileService in the imports folder, then records in an
 * in-memory dictionary which stored file belongs to which import id. CacheTemplateFile must run
 * first for an import. The read, get and delete methods look up that id and throw
 * KeyNotFoundException if it is absent. The dictionary belongs to the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Model.ImportExport;
using File = Garvovex.JaldaRex.Repo.Model.File;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public class ReportImportCachingService : IReportImportCachingService
    {
        private readonly IFileService _fileService;
        private readonly Dictionary<Guid, File> _cache;
        private readonly string _folderPath = "imports";

        public ReportImportCachingService(IFileService fileService)
        {
            _fileService = fileService;
            _cache = new Dictionary<Guid, File>();
        }

        public void CacheTemplateFile(ReportImport import, Stream templateFileStream, string fileExtension)
        {
            // The n format writes the Guid as 32 digits without hyphens, so the name is those
            // digits, a dot and the extension.
            var fileName = string.Format("{0:n}.{1}", import.Id, fileExtension);

            File file = _fileService.SaveOrUpdate($"import_{fileName}", fileExtension, _folderPath, fileName, templateFileStream);
            // Caching again for the same import replaces the entry instead of throwing.
            _cache[import.Id] = file;
        }

        public byte[] GetTemplateFileBytes(ReportImport import)
        {
            File file = _cache[import.Id];

            using (var stream = _fileService.Read(file.Id))
            {
                // Copying into a MemoryStream returns the whole content whatever the source stream
                // supports. Only the source stream is disposed.
                var memoryStream = new MemoryStream();
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public File GetTemplateFile(ReportImport import)
        {
            return _cache[import.Id];
        }

        public void DeleteTemplateFile(ReportImport import)
        {
            _fileService.Delete(_cache[import.Id].Id);
        }
    }
}
