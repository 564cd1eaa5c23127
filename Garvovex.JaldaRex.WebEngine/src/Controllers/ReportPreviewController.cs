/*
 * Serves HTTP endpoints under npe/reportpreview for published reports: paged listing and
 * filtering, file download, page thumbnails, report info, history and starring. Listing calls go
 * to paged controllers built from the preview service's page functions, and a starred filter
 * switches to a separate one. Calls into the generator or service run inside the session manager's
 * WithSession. A thumbnail request generates the image, can queue pregeneration of nearby pages,
 * then reads the PNG from disk under a file lock into memory for the response.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using Garvovex.JaldaRex.WebEngine.Utils;
using File = System.IO.File;
using Task = System.Threading.Tasks.Task;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/reportpreview")]
    [Authorize]
    public class ReportPreviewController : ApiController
    {
        private readonly FileStreamLocker _fileStreamLocker;
        private readonly HttpHelper _httpHelper;
        private readonly PagedController<PublishedReport, Repo.Model.PublishedReport> _pagedController;
        private readonly PagedController<PublishedReport, Repo.Model.PublishedReport> _pagedControllerForStarred;
        private readonly IReportPreviewService _previewService;
        private readonly ReportPreviewGenerator _reportPreviewGenerator;
        private readonly ISessionManager _sessionManager;
        private readonly SubsetController<PublishedReport, Repo.Model.PublishedReport> _subsetController;
        private readonly PagedController<PublishedReport, Repo.Model.PublishedReport>.ActionFactory _pagedControllerFactory;

        public ReportPreviewController(ReportPreviewGenerator reportPreviewGenerator,
            ISessionManager sessionManager, IReportPreviewService previewService, HttpHelper httpHelper,
            PagedController<PublishedReport, Repo.Model.PublishedReport>.ActionFactory pagedControllerFactory, 
            SubsetController<PublishedReport, Repo.Model.PublishedReport>.Factory subsetControllerFactory,
            FileStreamLocker fileStreamLocker)
        {
            _reportPreviewGenerator = reportPreviewGenerator;
            _sessionManager = sessionManager;
            _previewService = previewService;
            _httpHelper = httpHelper;
            _fileStreamLocker = fileStreamLocker;
            // The two paged controllers differ only in the page function they wrap, so Filter can
            // pick one per request without building anything new.
            _pagedController = pagedControllerFactory(previewService.GetDataPage);
            // The factory is kept so CreateHistoryController can build a controller per report,
            // since the history service depends on the report id.
            _pagedControllerFactory = pagedControllerFactory;
            _pagedControllerForStarred = pagedControllerFactory(previewService.GetDataPageForStarred);
            _subsetController = subsetControllerFactory(previewService);
        }

        private bool IsInternetExplorer()
        {
            return Regex.IsMatch(Request.Headers.UserAgent.ToString(), @"Trident/7.*rv:11|MSIE|Edge", RegexOptions.IgnoreCase);
        }

        [Route("")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            return _pagedController.Get(Request, page, count, orderBy);
        }

        [Route("filter")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage Filter(FilterRequest filterRequest)
        {
            // The operation check is on Equals only; a starred filter with any other operation
            // leaves the default controller in use.
            var starred = filterRequest.Filters.Where(f => f.Op == Repo.Model.QueryFilterOperation.Equals && f.Field.ToLowerInvariant() == "starred");
            // SingleOrDefault throws InvalidOperationException if more than one equals-starred
            // filter is sent; with zero it returns null and the plain controller is used.
            var controller = starred.SingleOrDefault() != null ? _pagedControllerForStarred : _pagedController;
            // All filters, including the starred one, are still passed on to the chosen
            // controller.
            return controller.Get(Request, filterRequest.Page, filterRequest.Count, filterRequest.OrderBy, filterRequest.Filters.ToArray());
        }

        [Route("{reportId}/download")]
        [System.Web.Http.HttpGet]
        public FileResult Download(Guid reportId)
        {
            FileStream reportStream = null;
            string fileName = null;

            // The stream and file name come back through out parameters set inside the session
            // lambda, which is why both locals are declared before the call.
            _sessionManager.WithSession(() => _reportPreviewGenerator.GetReportDownloadInfo(reportId, IsInternetExplorer(), out reportStream, out fileName));

            // A null stream after the call is the not-found signal from the generator.
            if (reportStream == null)
            {
                throw new FileNotFoundException(string.Format("The report with id {0} could not be found in server's file system.", reportId));
            }

            // note that the content type is null as we can't infer it from the paginate file
            return new FileResult(reportStream, fileName);
        }

        [Route("{reportId}/page/{page}/preview")]
        public async Task<HttpResponseMessage> GetThumbnail(Guid reportId, int page, int width = 400, int height = 300, bool pregen = false)
        {
            // The path is resolved before generation so the File.Exists check below looks at the
            // file the generator should have written.
            var imagePath = _sessionManager.WithSession(() => _reportPreviewGenerator.GetPreviewPath(reportId, page, width, height));

            var task = Task.Factory.StartNew(() => _sessionManager.WithSession(() => _reportPreviewGenerator.PreviewAsync(reportId, page, width, height, 60000)));
            await task;


            if (pregen)
            {
                // Integer division snaps the page down to a multiple of 5, and the window spans 10
                // pages either side, clamped at page 1: page 23 gives 20, so pages 10 to 30; page
                // 3 gives 0, so pages 1 to 10.
                var relativeTo = (page / 5) * 5;
                var from = Math.Max(relativeTo - 10, 1);
                var to = relativeTo + 10;

                // The pregeneration task is not awaited, so the thumbnail response does not wait
                // for the surrounding pages.
                var t = Task.Factory.StartNew(() =>
                    _sessionManager.WithSession(
                        () => _reportPreviewGenerator.PregeneratePreview(reportId, from, to, width, height, 60000)));
                if (t.IsFaulted)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "The image generation failed.");
                }
            }

            // A missing file after generation is answered with 404 and no body.
            if (!File.Exists(imagePath))
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            // The response is created outside the lock callback so the callback can fill in its
            // content and headers.
            var result = new HttpResponseMessage(HttpStatusCode.OK);

            _fileStreamLocker.Lock(imagePath, FileAccess.Read, 10 * 1000, stream =>
            {
                // moving the read to MS in order to release the file and avoid locks
                MemoryStream ms = new MemoryStream();
                stream.CopyTo(ms);
                if (ms.CanSeek)
                {
                    // CopyTo leaves the memory stream at its end; rewinding is needed or
                    // StreamContent would send an empty body.
                    ms.Seek(0, SeekOrigin.Begin);
                }

                result.Content = new StreamContent(ms);
                result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png");
                result.Content.Headers.ContentLength = ms.Length;

                // The image may be cached publicly for one minute.
                var cacheControlHeaderValue = new System.Net.Http.Headers.CacheControlHeaderValue()
                {
                    MaxAge = TimeSpan.FromMinutes(1),
                    Public = true
                };

                result.Headers.CacheControl = cacheControlHeaderValue;
            });

            return result;
        }

        /// <summary>
        /// For note refer to <see cref="Garvovex.JaldaRex.WebEngine.Model.PublishedReportInfo"/>
        /// </summary>
        /// <param name="reportId">The published report id</param>
        /// <returns>The report info</returns>
        [Route("{reportId}/info")]
        [System.Web.Http.HttpGet]
        public HttpResponseMessage GetReportInfo(Guid reportId)
        {
            return _httpHelper.WithSessionAndErrorHandling<PublishedReportInfo, Repo.Model.PublishedReportInfo>(Request, "The page count could not be inferred",
                () => _reportPreviewGenerator.GetPublishedReportInfo(reportId));
        }

        [Route("{reportId}/history")]
        public HttpResponseMessage GetReports(Guid reportId, int page, int count, string orderBy)
        {
            // A new paged controller is built for every history request.
            return CreateHistoryController(reportId).Get(Request, page, count, orderBy);
        }

        private PagedController<PublishedReport, Repo.Model.PublishedReport> CreateHistoryController(Guid reportId)
        {
            // The history data source is obtained per report id and its GetDataPage backs the
            // returned controller.
            var historyService = _previewService.GetHistoryService(reportId);
            return _pagedControllerFactory(historyService.GetDataPage);
        }

        [Route("getIds")]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage GetIds(Guid[] ids)
        {
            // The id subset lookup is fully handled by the subset controller built over the
            // preview service in the constructor.
            return _subsetController.GetIds(Request, ids);
        }

        [Route("{publishedReportId}/togglestar")]
        [System.Web.Http.HttpPut]
        public HttpResponseMessage ToggleStar(Guid publishedReportId)
        {
            // The toggled report is mapped to the web PublishedReport model; failures become an
            // error response with this message.
            return _httpHelper.WithSessionAndErrorHandling<PublishedReport, Repo.Model.PublishedReport>(Request, "The report could not be found",
                () => _previewService.ToggleStar(publishedReportId));
        }
    }
}
