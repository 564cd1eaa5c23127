/*
 * Saves, reads, updates and deletes File records along with their stored content. Content comes in
 * as a Stream and goes out as a FileStream, or as a StreamReader using the encoding the caller
 * picks. One DeleteFromFileSystem overload also hands back a physical path through an out
 * parameter.
 */
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.IO;
using System.Collections.Generic;
using File = Garvovex.JaldaRex.Repo.Model.File;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IFileService
    {
        File SaveOrUpdate(String fileName, string fileExtension, String folder, String diskFileName, Stream stream);
        File Get(Guid id);
        File Delete(Guid id);
        File Update(File file, Stream stream);
        FileStream Read(Guid id);
        StreamReader ReadAsText(Guid id, System.Text.Encoding encoding);
        Dictionary<Guid, string> GetAllFilePaths();
        string GetFileExtension(string filename);
        bool DeleteFromFileSystem(File file, out string physicalPath);
        bool DeleteFromFileSystem(Guid id);
    }
}
