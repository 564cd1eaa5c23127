/*
 * Reports which login methods are enabled for a given portal under npe/login-settings. Two boolean
 * settings give Windows and JaldaRex authentication, and the SAML configurations registered for
 * the portal are mapped to login settings. The answer is a dictionary keyed windows, saml and
 * jaldarex, and it is returned without further remapping.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using AutoMapper;
using Garvovex.JaldaRex.Repo;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.WebEngine.Model;
using SamlConfiguration = Garvovex.JaldaRex.Repo.Model.SamlConfiguration;

namespace Garvovex.JaldaRex.WebEngine.Controllers
{
    [RoutePrefix("npe/login-settings")]
    public class LoginSettingsController : ApiController
    {
        private readonly HttpHelper _http;
        private readonly IMapper _mapper;
        private readonly ISamlConfigurationService _samlConfigurationService;
        private readonly ISettingsService _settingsService;

        public LoginSettingsController(ISettingsService settingsService, ISamlConfigurationService samlConfigurationService, HttpHelper http, IMapper mapper)
        {
            _settingsService = settingsService;
            _samlConfigurationService = samlConfigurationService;
            _http = http;
            _mapper = mapper;
        }

        [HttpGet]
        [Route("{portalId}")]
        public HttpResponseMessage Get(string portalId)
        {
            return _http.WithSessionErrorHandlingNoRemapping(Request, "not found", () =>
            {
                var samlSettings = GetSamlSettings(portalId);

                var windows = _settingsService.Get<bool>(Settings.AuthWindowsEnabled);
                var jaldarex = _settingsService.Get<bool>(Settings.AuthJaldaRexEnabled);

                // These keys are the names the response exposes, and the saml entry is always an
                // array, empty when no configuration applies.
                var result = new Dictionary<string, object>()
                {
                    {"windows", windows},
                    {"saml", samlSettings},
                    {"jaldarex", jaldarex}
                };

                return result;
            });
        }

        private SamlLoginSetting[] GetSamlSettings(string portalId)
        {
            SamlPortal portal;
            var settings = new List<SamlLoginSetting>();
            // The portal id is parsed as a SamlPortal name, ignoring case. Enum.TryParse also
            // accepts numeric text such as "7" even when no member has that value, while an id
            // that fails to parse skips the lookup and yields an empty array.
            if (System.Enum.TryParse(portalId, true, out portal))
                try
                {
                    var samlConfigs = _samlConfigurationService.GetByPortal(portal);
                    settings = _mapper.Map<List<SamlConfiguration>, List<SamlLoginSetting>>(samlConfigs.ToList());
                }
                catch (System.Exception)
                {
                }

            return settings.ToArray();
        }
    }
}
