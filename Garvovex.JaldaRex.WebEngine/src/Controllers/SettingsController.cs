/*
 * Reads and writes application settings for authorized callers, always through HttpHelper's
 * session and error wrapper. The general endpoints return every setting as a dictionary and save a
 * posted dictionary; on a failed save, they return the errors as the response body. The
 * authentication endpoints join the web-auth settings with the JWT configuration into one model on
 * read. On write, they save the settings first and then use the stored JWT flag to decide whether
 * to update JWT. Both write paths end with the user service's admin check.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [Authorize]
    [RoutePrefix("npe/settings")]
    public class SettingsController : ApiController
    {
        private readonly HttpHelper _http;
        private readonly IJwtConfigurationService _jwtConfigurationService;
        private readonly ISettingsService _settingsService;
        private readonly IUserService _userService;
        protected readonly IMapper Mapper;

        public SettingsController(ISettingsService settingsService, IUserService userService,
            IJwtConfigurationService jwtConfigurationService, IMapper mapper, HttpHelper http)
        {
            _settingsService = settingsService;
            _userService = userService;
            _jwtConfigurationService = jwtConfigurationService;
            Mapper = mapper;
            _http = http;
        }

        [HttpGet]
        [Route("")]
        public HttpResponseMessage Get(int page, int count, string orderBy)
        {
            return _http.WithSessionAndErrorHandling<Dictionary<string, object>, Dictionary<string, object>>(Request,
                "not found",
                delegate { return _settingsService.GetAll(); });
        }

        [Route("")]
        [HttpPut]
        public HttpResponseMessage Put(Dictionary<string, object> settings)
        {
            return _http.WithSessionAndErrorHandling<List<string>, List<string>>(Request, "not found",
                delegate
                {
                    var errors = new List<string>();
                    // Only SaveException is caught: its Errors list becomes the response body, and
                    // other exceptions reach the wrapper. An empty list means the save went
                    // through.
                    try
                    {
                        _settingsService.Save(settings);
                    }
                    catch (SettingsService.SaveException ex)
                    {
                        errors = ex.Errors;
                    }

                    // This runs after every save attempt, whether or not a SaveException was
                    // raised.
                    _userService.CheckAdminUsers();
                    return errors;
                });
        }

        [HttpGet]
        [Route("authentication")]
        public HttpResponseMessage GetAuthorizationSettings(int page, int count, string orderBy)
        {
            return _http.WithSessionAndErrorHandling<AuthenticationSettings, Repo.Model.AuthenticationSettings>(
                Request,
                "not found",
                delegate
                {
                    // Combines what GetAll returns for web-auth with the current JWT configuration
                    // into one repository model.
                    var authSettings = new Repo.Model.AuthenticationSettings
                    {
                        Auth = _settingsService.GetAll("web-auth"),
                        Jwt = _jwtConfigurationService.Get()
                    };
                    return authSettings;
                });
        }

        [Route("authentication")]
        [HttpPut]
        public HttpResponseMessage PutAuthorizationSettings(AuthenticationSettings settings)
        {
            return _http.WithSessionAndErrorHandling<AuthenticationSettings, Repo.Model.AuthenticationSettings>(
                Request, "not found",
                delegate
                {
                    // There is no SaveException handler here, so a failed save propagates to the
                    // wrapper and nothing after it runs.
                    _settingsService.Save(settings.Auth);
                    _userService.CheckAdminUsers();
                    var authSettings = Mapper.Map<Repo.Model.AuthenticationSettings>(settings);
                    // The flag is read after the Save above, so it sees whatever this call just
                    // stored. When the flag is off, the posted JWT values are mapped and returned
                    // but not persisted.
                    if (_settingsService.Get<bool>(Repo.Settings.AuthJwtEnabled))
                    {
                        _jwtConfigurationService.Update(authSettings.Jwt);
                    }
                        
                    return authSettings;
                });
        }
    }
}
