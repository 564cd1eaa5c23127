/*
 * Keeps uploaded file contents on disk under a fixed root folder and keeps a matching File record
 * holding the name, size and MD5 digest. Save, Update and SaveOrUpdate all call ResolveFilePath,
 * which checks the folder and name, expands environment variables and creates the folder, and then
 * SaveFile, which copies and hashes the stream. An empty stream writes nothing and makes those
 * callers return null. SaveOrUpdate finds an existing record by disk name and expanded folder to
 * choose between Update and Save. The read, listing and delete methods map stored records back to
 * paths under the same root.
 */
using NHibernate;
using NHibernate.Hql.Ast.ANTLR;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using File = Garvovex.JaldaRex.Repo.Model.File;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class DiskFileService : BaseCrudService<File>, IFileService
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(DiskFileService));
        /// <summary>
        /// One hasher is created with the service and reused by every SaveFile call.
        /// </summary>
        private readonly MD5CryptoServiceProvider _md5;
        /// <summary>
        /// Expanded once in the constructor; every path built by this service is combined under it.
        /// </summary>
        private readonly string _rootFolder;

        public DiskFileService(ISessionManager sessionManager, QueryUtils queryUtils, string rootFolder)
            : base(sessionManager, queryUtils)
        {
            _rootFolder = Environment.ExpandEnvironmentVariables(rootFolder);
            _md5 = new MD5CryptoServiceProvider();
        }

        /// <summary>
        /// Writes the bytes before creating the record, so an empty stream leaves no record. Folder
        /// is stored in its expanded form, which is the form SaveOrUpdate later matches on.
        /// </summary>
        private File Save(string fileName, string fileExtension, string folder, string diskFileName, Stream stream)
        {
            fileExtension = NormalizeFileExtension(fileExtension);

            string resolvedFolder;
            var targetPath = ResolveFilePath(folder, diskFileName, out resolvedFolder);
            string digest;
            long size;
            var res = SaveFile(targetPath, stream, out size, out digest);

            if (!res)
            {
                // The empty file special case.
                return null;
            }

            var file = Create(new File
            {
                Created = DateTime.Now,
                Description = fileName,
                Digest = digest,
                DiskFileName = diskFileName,
                FileName = fileName,
                FileExtension = fileExtension,
                FileSize = size,
                Folder = resolvedFolder,
                Deleted = false
            });

            return file;
        }

        /// <summary>
        /// The version check runs before any disk write, so a stale copy throws without touching
        /// the stored bytes. Otherwise the content is overwritten at the stored folder and disk
        /// name, and the caller's fields are copied onto the freshly loaded entity.
        /// </summary>
        public File Update(File f, Stream stream)
        {
            if (f == null)
            {
                return null;
            }

            // Reload the current state of the file.
            var originalFile = Get(f.Id);

            if (originalFile == null)
            {
                return null;
            }

            if (originalFile.Version != f.Version)
            {
                throw new StaleObjectStateException(typeof(File).Name, f.Id);
            }

            // use original file paths
            string resolvedFolder;
            var targetPath = ResolveFilePath(f.Folder, f.DiskFileName, out resolvedFolder);
            string digest;
            long size;
            var res = SaveFile(targetPath, stream, out size, out digest);

            if (!res)
            {
                // The empty file special case.
                return null;
            }

            // Created is reset to the time of this update, not kept from the first save.
            originalFile.Created = DateTime.Now;
            originalFile.Description = f.Description;
            originalFile.Digest = digest;
            originalFile.DiskFileName = f.DiskFileName;
            originalFile.FileName = f.FileName;
            originalFile.FileExtension = f.FileExtension;
            originalFile.FileSize = size;
            originalFile.Folder = resolvedFolder;
            originalFile.Deleted = false;
            return originalFile;
        }

        /// <summary>
        /// ResolveFilePath runs here only for its checks, folder creation and expanded folder, so
        /// the lookup compares against the same form Save stores. For example, folder "reports" and
        /// disk name "a.pdf" find the record saved earlier with that pair.
        /// </summary>
        public File SaveOrUpdate(string fileName, string fileExtension, string folder, string diskFileName, Stream stream)
        {
            fileExtension = NormalizeFileExtension(fileExtension);
            string resolvedFolder;
            ResolveFilePath(folder, diskFileName, out resolvedFolder);

            var session = GetSession();

            var queryOver = session.QueryOver<File>()
                .Where(f => f.DiskFileName == diskFileName)
                .Where(f => f.Folder == resolvedFolder);

            // If several records share the pair, the first one returned is updated.
            if (queryOver.RowCount() > 0)
            {
                return Update(queryOver.List()[0], stream);
            }

            return Save(fileName, fileExtension, folder, diskFileName, stream);
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it. FileMode.Open throws if the
        /// record exists but its file is gone from disk, and FileShare.ReadWrite lets writers open
        /// the file while it is being read.
        /// </summary>
        public FileStream Read(Guid id)
        {
            var file = Get(id);
            if (file == null)
            {
                return null;
            }

            string resolvedFolder;
            var targetPath = ResolveFilePath(file.Folder, file.DiskFileName, out resolvedFolder);

            var fileStream = new FileStream(targetPath,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite);

            return fileStream;
        }

        public StreamReader ReadAsText(Guid id, Encoding encoding)
        {
            var file = Read(id);
            if (file == null)
            {
                return null;
            }

            // Disposing the reader also closes the underlying FileStream.
            var streamReader = new StreamReader(file, encoding);
            return streamReader;
        }

        /// <summary>
        /// Only records not flagged Deleted are listed. Resolving each path also creates any
        /// missing folder, and a record with a rooted folder or blank name makes the whole call
        /// throw.
        /// </summary>
        public Dictionary<Guid, string> GetAllFilePaths()
        {
            var session = GetSession();
            var filePaths = new Dictionary<Guid, string>();
            var files = session.QueryOver<File>()
                .Where(f => !f.Deleted)
                .List();

            foreach (var file in files)
            {
                string resolvedFolder;
                var fullFilePath = ResolveFilePath(file.Folder, file.DiskFileName, out resolvedFolder);
                filePaths[file.Id] = fullFilePath;
            }

            return filePaths;
        }

        /// <summary>
        /// Path.GetExtension gives ".pdf" for "a.pdf" and ".gz" for "b.tar.gz", so the result is
        /// "pdf" or "gz" without the dot. A name with no extension gives an empty string.
        /// </summary>
        public string GetFileExtension(string filename)
        {
            var fileExtension = Path.GetExtension(filename);
            if (!string.IsNullOrEmpty(fileExtension))
            {
                return fileExtension.Remove(0, 1);
            }

            return string.Empty;
        }

        public bool DeleteFromFileSystem(File file, out string physicalPath)
        {
            physicalPath = null;

            if (file == null)
            {
                return false;
            }

            // The stored folder is already expanded, so it is combined directly without
            // ResolveFilePath and no folder is created. Only the disk file is removed; the record
            // is left as it is.
            physicalPath = Path.Combine(_rootFolder, file.Folder, file.DiskFileName);
            if (!System.IO.File.Exists(physicalPath))
            {
                return false;
            }

            System.IO.File.Delete(physicalPath);
            return true;
        }

        public bool DeleteFromFileSystem(Guid id)
        {
            var file = Get(id);
            if (file == null)
            {
                return false;
            }

            var physicalFileName = "";
            // The out path is discarded; only the result is returned.
            return DeleteFromFileSystem(file, out physicalFileName);
        }

        /// <summary>
        /// "PDF" becomes "pdf". Null and empty values are passed through unchanged.
        /// </summary>
        private string NormalizeFileExtension(string fileExtension)
        {
            if (string.IsNullOrEmpty(fileExtension))
            {
                return fileExtension;
            }

            return fileExtension.ToLowerInvariant();
        }

        public void EnsureFolderExists(string path)
        {
            if (!Directory.Exists(path))
            {
                try
                {
                    Directory.CreateDirectory(path);
                    _log.InfoFormat("Create {0} folder", path);
                }
                catch (Exception ex)
                {
                    // The failure is logged and then rethrown unchanged, so the caller still sees
                    // the original exception.
                    _log.Error($"Error while creating {path} folder.", ex);
                    throw;
                }
            }
        }

        private string ResolveFilePath(string folder, string diskFileName, out string resolvedFolder)
        {
            resolvedFolder = null;

            // A rooted folder would make Path.Combine drop the root folder, so only relative
            // folders are accepted.
            if (Path.IsPathRooted(folder))
            {
                throw new InvalidOperationException($"The path {folder} should not be rooted, it must be relative.");
            }

            var trimmedDiskFileName = diskFileName.Trim();
            if (string.IsNullOrEmpty(trimmedDiskFileName))
            {
                throw new InvalidPathException($"The file name {diskFileName} must be not null and not empty.");
            }

            // With root "D:\store", folder "docs" and name "a.txt", this returns
            // "D:\store\docs\a.txt" and sets the resolved folder to "docs".
            resolvedFolder = Environment.ExpandEnvironmentVariables(folder);
            var finalPath = Path.Combine(_rootFolder, resolvedFolder);
            EnsureFolderExists(finalPath);
            return Path.Combine(finalPath, diskFileName);
        }

        private bool SaveFile(string targetFilePath, Stream sourceStream, out long size, out string digest)
        {
            digest = null;
            size = 0;

            if (sourceStream == null)
            {
                throw new ServiceException("Source stream must be not null.", ServiceExceptionCode.GenericError);
            }

            // Special case: empty file.
            if (sourceStream.Length == 0)
            {
                return false;
            }

            // Keep sourceStream original position.
            var originalPosition = sourceStream.Position;

            try
            {
                // FileMode.Create truncates any existing file, so an update replaces the old
                // content completely.
                using (var fs = System.IO.File.Open(targetFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // Copying always starts at the beginning, whatever position the caller left
                    // the stream at.
                    sourceStream.Seek(0, SeekOrigin.Begin);
                    fs.Seek(0, SeekOrigin.Begin);
                    var buffer = new byte[4096];
                    int bytesRead;

                    while ((bytesRead = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fs.Write(buffer, 0, bytesRead);
                    }
                }

                // The copy leaves the stream at its end, so it is rewound and read a second time
                // for hashing.
                sourceStream.Seek(0, SeekOrigin.Begin);
                var hash = _md5.ComputeHash(sourceStream);
                var sBuilder = new StringBuilder();

                foreach (var b in hash)
                {
                    // Each byte becomes two lowercase hex digits, so the 16-byte MD5 hash gives a
                    // 32-character digest.
                    sBuilder.Append(b.ToString("x2"));
                }

                digest = sBuilder.ToString();
                size = sourceStream.Length;
            }
            finally
            {
                // Runs even when the copy or the hash throws, so the caller's stream position is
                // always restored.
                sourceStream.Seek(originalPosition, SeekOrigin.Begin);
            }

            return true;
        }
    }
}
