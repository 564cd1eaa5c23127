/*
 * Wraps a file, given as a disk path or an open stream, as a Web API result that sends it as an
 * attachment download. The constructors capture the stream, its length, the download name and an
 * optional content type, and ExecuteAsync builds a 200 response from them on a thread-pool task.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;


namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class FileResult : IHttpActionResult
    {
        private readonly string _contentType;
        private readonly long _fileLength;
        private readonly string _fileName;
        private readonly Stream _fileStream;
        private readonly string _extension;

        /// <summary>
        /// The file is opened here, so a missing file throws at construction. The MIME extension
        /// comes from the path, not from fileName.
        /// </summary>
        public FileResult(string filePath, string fileName, string contentType = null)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            _fileStream = new FileInfo(filePath).OpenRead();
            _extension = Path.GetExtension(filePath);
            _fileLength = _fileStream.Length;
            _fileName = fileName;
            _contentType = contentType;
        }

        /// <summary>
        /// Length is read immediately, so the stream must support it; a non-seekable stream throws
        /// NotSupportedException. The extension comes from fileName.
        /// </summary>
        public FileResult(Stream fileStream, string fileName, string contentType = null)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            _fileStream = fileStream;
            _fileLength = fileStream.Length;
            _fileName = fileName;
            _contentType = contentType;
            _extension = Path.GetExtension(_fileName);
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // If the token is already cancelled, Task.Run returns a cancelled task and no response
            // is built.
            var result = System.Threading.Tasks.Task.Run(() =>
            {
                var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new StreamContent(_fileStream) };
                // The content type comes from the explicit value first, then from an extension
                // lookup, then application/octet-stream; for example, null with ".pdf" gives
                // application/pdf.
                var contentType = _contentType ?? MimeMapping.GetMimeMapping(_extension);
                contentType = contentType ?? "application/octet-stream";

                response.Content.Headers.ContentLength = _fileLength;
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                // The file name is wrapped in double quotes, and the disposition Size repeats
                // Content-Length.
                response.Content.Headers.ContentDisposition =
                    new ContentDispositionHeaderValue("attachment")
                    {
                        FileName = string.Format("\"{0}\"", _fileName),
                        Size = _fileLength
                    };
                return response;
            }, cancellationToken);
            return result;
        }
    }
}
