/*
 * Runs an app import by building an AppImporter from the injected services, the string cipher, the
 * base session manager and the caller's settings, then returning that importer's result.
 */
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Common.Utils;
using AutoMapper;
using Garvovex.JaldaRex.Common;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AppImportService : BaseService, IAppImportService
    {
        private readonly IAppService _appService;
        private readonly IDataConnectionService _dataConnectionService;
        private readonly IReportService _reportService;
        private readonly IStringCipher _stringCipher;

        public AppImportService(ISessionManager sessionManager, IAppService appService, IDataConnectionService dataConnectionService, IReportService reportService, IStringCipher stringCipher) : base(sessionManager)
        {
            _appService = appService;
            _dataConnectionService = dataConnectionService;
            _reportService = reportService;
            _stringCipher = stringCipher;
        }

        public AppImportResult ImportApp(AppImportSettings settings)
        {
            // A fresh importer is built for each call, so settings and import state are not
            // carried from one import into the next.
            var importer = new AppImporter(_stringCipher) { SessionManager = GetSessionManager(), AppService = _appService, DataConnectionService = _dataConnectionService, ReportService = _reportService, Settings = settings};

            return importer.Import();
        }
    }
}
