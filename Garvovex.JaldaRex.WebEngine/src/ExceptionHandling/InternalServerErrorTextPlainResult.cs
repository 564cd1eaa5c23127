using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace Garvovex.JaldaRex.WebEngine.ExceptionHandling
{
    /// <summary>
    /// An action result to return 500 Internal Server Error response with a text message
    /// in the response body. The content is in plain text format.
    /// </summary>
    public class InternalServerErrorTextPlainResult : IHttpActionResult
    {
        #region Properties - Backing Fields
        /// <summary>
        /// The backing fields are written only by the constructor through private setters, so the
        /// result is immutable once built.
        /// </summary>
        private string _content;
        private Encoding _encoding;
        private HttpRequestMessage _request;
        #endregion
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalServerErrorTextPlainResult"/> class.
        /// </summary>
        /// <param name="content">The content of the result.</param>
        /// <param name="encoding">The encoding of the response body.</param>
        /// <param name="request">The request.</param>
        public InternalServerErrorTextPlainResult(string content, Encoding encoding, HttpRequestMessage request)
        {
            // All three arguments are required; the checks run before any property is set, so an
            // instance is never partly built.
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            Content = content;
            Encoding = encoding;
            Request = request;
        }

        #endregion
        #region Properties      
        /// <summary>
        /// Gets the content of the result.
        /// </summary>
        public string Content
        {
            get { return _content; }
            private set { _content = value; }
        }

        /// <summary>
        /// Gets the encoding.
        /// </summary>
        public Encoding Encoding
        {
            get { return _encoding; }
            private set { _encoding = value; }
        }

        /// <summary>
        /// Gets the request.
        /// </summary>
        public HttpRequestMessage Request
        {
            get { return _request; }
            private set { _request = value; }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Creates the actual execution of the method.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A <see cref="HttpResponseMessage"/> instance.</returns>
        public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        {
            // The response is built synchronously, so the cancellation token is never observed.
            return Task.FromResult(Execute());
        }

        /// <summary>
        /// Creates the actual text/plain message and internal server error result.
        /// </summary>
        /// <returns>A <see cref="HttpResponseMessage"/> instance.</returns>
        private HttpResponseMessage Execute()
        {
            // RequestMessage links the reply to its request; StringContent sets a text/plain
            // content type with the given encoding's charset.
            var response = new HttpResponseMessage(HttpStatusCode.InternalServerError)
            {
                RequestMessage = Request,
                Content = new StringContent(Content, Encoding)
            };
            return response;
        }
        #endregion
    }
}
