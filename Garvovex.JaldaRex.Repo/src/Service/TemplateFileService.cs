/*
 * Manages template files for the report types that the configuration options leave enabled. A type
 * map built from the options' disable flags gives the allowed types. Those allowed types drive
 * upload checks, the list of type names and the filter on paged queries. Updates ask for the
 * Settings section's Edit permission before the base update runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Common.Configuration;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class TemplateFileService : BaseCrudService<TemplateFile>, ITemplateFileService
    {
        readonly IAuthorizationService _authorizationService;

        private readonly Options _options;

        readonly Utils.QueryUtils _queryUtils;

        public TemplateFileService(ISessionManager sessionManager, Utils.QueryUtils queryUtils, Options options, IAuthorizationService authorizationService)
            : base(sessionManager, queryUtils)
        {
            _queryUtils = queryUtils;
            _options = options;
            _authorizationService = authorizationService;
        }

        /// <summary>
        /// Rebuilt from the options on each access, so callers see the current flag values.
        /// </summary>
        private List<ReportTypeId> AllowedTypes
        {
            get
            {
                return ReportTypeTemplateMap().Where(t => t.Value)
                    .Select(kvp => kvp.Key)
                    .ToList();
            }
        }

        public override bool Update(TemplateFile t)
        {
            // The permission check comes before base.Update, so the update is reached only after
            // the check returns.
            _authorizationService.CheckPermission(ActionSection.Settings, ActionName.Edit, null);

            return base.Update(t);
        }

        public bool CanUpload(ReportTypeId type)
        {
            // Returns false for any type whose template is disabled, and for any type missing from
            // the map.
            return AllowedTypes.Contains(type);
        }

        /// <summary>
        /// With only Excel and Word enabled, this yields the names Excel and Word, in map order.
        /// </summary>
        public string[] AllowedReportTypes => AllowedTypes.Select(t => t.ToString()).ToArray();

        public override DataPage<TemplateFile> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();

            // Paging is limited to stored templates whose type is enabled. The caller's filters
            // and sorting are applied on top of that.
            var query = session.QueryOver<TemplateFile>()
                               .Where(t => t.Type.IsIn(AllowedTypes));

            return _queryUtils.GetDataPage(query, page, pageSize, sorting, filters);
        }

        /// <summary>
        /// Each value is the negation of a disable flag. For example, DisableWordTemplate set to
        /// true maps Word to false, which drops Word from AllowedTypes.
        /// </summary>
        private Dictionary<ReportTypeId, bool> ReportTypeTemplateMap()
        {
            return new Dictionary<ReportTypeId, bool>
            {
                {ReportTypeId.Excel, !_options.DisableExcelTemplate},
                {ReportTypeId.Html, !_options.DisableHtmlTemplate},
                {ReportTypeId.PowerPoint, !_options.DisablePowerPointTemplate},
                {ReportTypeId.Word, !_options.DisableWordTemplate},
                {ReportTypeId.PixelPerfect, !_options.DisablePixelPerfectTemplate}
            };
        }
    }
}
