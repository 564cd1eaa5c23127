using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using HttpMultipartParser;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    /// <summary>
    /// Stores an uploaded file, so that the routes taking a file id (report and app import, SAML
    /// metadata) can be given one.
    /// </summary>
    [Authorize]
    [RoutePrefix("npe/files")]
    public class FilesController : ApiController
    {
        private readonly IFileService _fileService;
        private readonly FileNameResolver _fileNameResolver;
        private readonly HttpHelper _httpHelper;

        public FilesController(IFileService fileService, FileNameResolver fileNameResolver, HttpHelper httpHelper)
        {
            _fileService = fileService;
            _fileNameResolver = fileNameResolver;
            _httpHelper = httpHelper;
        }

        /// <summary>
        /// Takes a multipart/form-data body with one file part and answers the stored file with its id.
        /// </summary>
        [HttpPost, Route("")]
        public HttpResponseMessage Post()
        {
            if (!Request.Content.IsMimeMultipartContent())
                return Request.CreateResponse(HttpStatusCode.NotAcceptable, "This request is not properly formatted");

            var part = new MultipartFormDataParser(Request.Content.ReadAsStreamAsync().Result, Encoding.UTF8).Files.Find(f => true);
            if (part == null)
                return Request.CreateResponse(HttpStatusCode.BadRequest, "No file part found in the multipart content.");

            var extension = _fileService.GetFileExtension(part.FileName);
            return _httpHelper.WithSessionAndErrorHandling<FileUpload, Repo.Model.File>(Request, "Uploaded file is empty.",
                () => _fileService.SaveOrUpdate(part.FileName, extension,
                    _fileNameResolver.GetTempFolderName(), Guid.NewGuid().ToString("N") + Path.GetExtension(part.FileName), part.Data));
        }
    }
}
