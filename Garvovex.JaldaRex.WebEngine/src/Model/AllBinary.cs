/*
 * Wraps a set of named byte arrays into one multipart HTTP response for Web API. PartContent holds
 * one immutable part, and MultiPartContentResult takes an array of them and builds the response
 * when the framework calls ExecuteAsync. Each part becomes an octet-stream section under the given
 * boundary, and the response is returned with status 200.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class PartContent
    {
        /// <summary>
        /// Fields are set only in the constructor, so a part cannot change after it is built.
        /// </summary>
        private readonly byte[] _content;
        private readonly string _contentName;
        private readonly string _fileName;

        public PartContent(byte[] content, string contentName, string fileName)
        {
            this._content = content;
            this._contentName = contentName;
            this._fileName = fileName;
        }

        public byte[] Content { get { return _content; } }
        public string ContentName { get { return _contentName; } }
        public string FileName { get { return _fileName; } }
    }

    public class MultiPartContentResult : IHttpActionResult
    {
        private readonly string _boundary;
        private readonly PartContent[] _parts;

        /// <summary>
        /// The boundary defaults to a fixed string when the caller passes none.
        /// </summary>
        public MultiPartContentResult(PartContent[] parts, string boundary = "----partboundary----")
        {
            this._parts = parts;
            this._boundary = boundary;

            // Both a null array and an empty one throw ArgumentNullException, so a result always
            // has at least one part.
            if (parts == null || parts.Length == 0)
            {
                throw new System.ArgumentNullException("parts");
            }
        }

        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // The type is written out in full because the Model namespace declares its own Task
            // class. If the token is already cancelled, the task ends cancelled without building a
            // response.
            var task = System.Threading.Tasks.Task.Run(() =>
                {
                    var content = new MultipartFormDataContent(this._boundary);

                    foreach (var part in this._parts)
                    {
                        var imagePart = new ByteArrayContent(part.Content);
                        imagePart.Headers.Add("Content-Type", "application/octet-stream");
                        content.Add(imagePart, part.ContentName, part.FileName);
                        // The header is set on each pass, so it ends up with the file name of the
                        // last part.
                        content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = part.FileName };
                    }

                    var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = content };
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                    return response;
                }, cancellationToken);

            return task;
        }
    }
}
