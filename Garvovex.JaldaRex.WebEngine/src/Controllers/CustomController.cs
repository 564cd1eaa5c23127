/*
 * Serves the newsstand's custom styling and branding over HTTP: a stylesheet built from stored
 * settings, a small settings bundle (title and logo id) and the raw bytes of a logo file. The
 * stylesheet and logo endpoints each run their work inside a session from the shared HttpHelper
 * and hand back an in-memory stream wrapped in a FileResult. Settings come from ISettingsService,
 * and logo metadata and content come from IFileService. Stored logo paths are resolved against
 * Options.RootFolderPath.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;


namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/custom/newsstand")]
    public class CustomController : ApiController
    {
        private readonly IFileService _fileService;
        private readonly HttpHelper _http;
        private readonly Options _options;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// All four dependencies are injected and kept for the controller's lifetime.
        /// </summary>
        public CustomController(ISettingsService settingsService, IFileService fileService, Options options, HttpHelper http)
        {
            _settingsService = settingsService;
            _fileService = fileService;
            _options = options;
            _http = http;
        }    

        [HttpGet]
        [Route("css")]
        public HttpActionResultWithErrorHandling<bool> GetCustomCssFile()
        {
            // The whole stylesheet is built inside the session callback, so settings and file
            // lookups happen within that session.
            return new HttpActionResultWithErrorHandling<bool>(Request, () => _http.SessionManager.WithSession(s =>
            {
                var navBarTextColor = _settingsService.Get<string>(Repo.Settings.NewsStandStylePrimaryColor);
                var linkColor = _settingsService.Get<string>(Repo.Settings.NewsStandStyleLinkColor);
                var navBarBackgroundColor = _settingsService.Get<string>(Repo.Settings.NewsStandStyleBackgroundColor);
                var logoId = _settingsService.Get<string>(Repo.Settings.NewsStandLogoId);

                int height = 0;
                // With no logo configured, height stays 0 and the logo rule renders as
                // "height:0px".
                if (!string.IsNullOrEmpty(logoId))
                {
                    // The setting is parsed as a Guid here, so a value that isn't a GUID makes the
                    // constructor throw.
                    var file = _fileService.Get(new Guid(logoId));
                    var pathString = Path.Combine(_options.RootFolderPath, file.DiskFilePath);
                    using (var image = Image.FromFile(pathString))
                    {
                        // The logo height is capped at 28 pixels. For example, a 40px-tall image
                        // gives 28 and a 20px one gives 20.
                        height = image.Height < 28 ? image.Height : 28;
                    }
                }

                // Doubled braces are literal CSS braces for string.Format. {0} colours the navbar
                // text and the body, {2} is the navbar background, {1} colours links and
                // link-style buttons, and {3} is the capped logo height.
                var text = string.Format(@".navbar-default,.navbar-default .navbar-brand,.navbar-default .navbar-nav > li > a,.navbar-default .navbar-nav > li > a:hover,.navbar-default .navbar-nav > .open > a,.navbar-default .navbar-nav > .open > a:hover,.navbar-default .navbar-nav > .open > a:focus,.dropdown-menu > li > a,.dropdown-menu > li > a:hover,.dropdown-menu > li > a:focus,.navbar-inverse, .navbar-inverse .navbar-text{{ color: {0}; background-color: {2} }} body,legend{{ color: {0} }} a, a:hover, a:focus,.linky-button, .linky-button:hover, .linky-button:focus {{ color: {1} }} .navbar-default .navbar-brand .newsstand-logo{{ height:{3}px }} ", navBarTextColor, linkColor, navBarBackgroundColor, height);

                byte[] fileByte = Encoding.UTF8.GetBytes(text);

                var ms = new MemoryStream();
                ms.Write(fileByte, 0, fileByte.Length);

                // The write leaves the position at the end, so the stream is rewound. Otherwise
                // anything reading from the current position would get an empty body.
                if (ms.CanSeek)
                {
                    ms.Seek(0, SeekOrigin.Begin);
                }

                return new FileResult(ms, "newsstand.css", "text/css");
            }));
        }

        [Route("settings")]
        [HttpGet]
        public HttpResponseMessage GetNewsStandSettings()
        {
            return _http.WithSessionAndErrorHandling<Dictionary<string, object>, Dictionary<string, object>>(Request, "not found", () =>
            {
                var title = _settingsService.Get<string>(Repo.Settings.NewsStandTitle);
                var logoId = _settingsService.Get<string>(Repo.Settings.NewsStandLogoId);
                // A whitespace-only logo id counts as no logo here.
                bool hasLogo = !string.IsNullOrWhiteSpace(logoId);

                return new Dictionary<string, object> { { "title", title }, { "logoId", logoId }, { "hasLogo", hasLogo } };
            });
        }

        [HttpGet]
        [Route("logo/{logoId}")]
        public HttpActionResultWithErrorHandling<bool> GetLogoPreview(Guid logoId)
        {
            // The public route just delegates to the private builder.
            return GetLogo(logoId);
        }

        private HttpActionResultWithErrorHandling<bool> GetLogo(Guid logoId)
        {
            return new HttpActionResultWithErrorHandling<bool>(Request, () =>
            {
                // The buffer is created outside the session callback and handed to the FileResult
                // rather than disposed here.
                var ms = new MemoryStream();
                return _http.SessionManager.WithSession(s =>
                {
                    // File metadata supplies the download name, while Read supplies the content.
                    var file = _fileService.Get(logoId);
                    string extension;
                    // The file stream is copied completely into memory and disposed, so the
                    // response doesn't depend on it staying open.
                    using (var f = _fileService.Read(logoId))
                    {
                        extension = Path.GetExtension(f.Name);
                        f.CopyTo(ms);
                    }

                    if (ms.CanSeek)
                    {
                        ms.Seek(0, SeekOrigin.Begin);
                    }

                    // Unlike the stylesheet, no content type is passed here, only the stored file
                    // name.
                    var result = new FileResult(ms, file.FileName);

                    return result;
                });
            });
        }
    }
}
