/*
 * Stores and queries engine records through the NHibernate session supplied by the base CRUD
 * service, and enforces license limits on them. Creation rejects a host already stored (compared
 * case-insensitively), looks up or inserts the row for that host, and copies the name, description
 * and enabled flag onto it. It then flushes and checks the engine count against the license.
 * Update copies the same three fields onto the loaded record. The two query methods only read
 * engine status and processor counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    internal class EngineService : BaseCrudService<Model.Engine>, IEngineService
    {
        /// <summary>
        /// Thread count given to an engine whose AvailableProcessors has no value.
        /// </summary>
        public const int DefaultPerEngineResolverThreads = 8;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Static, so license checks from every EngineService instance run one at a time.
        /// </summary>
        private static readonly object Lock = new object();
        public EngineService(ISessionManager sessionManager, QueryUtils queryUtils, ILicenseService licenseService, ICrudPermissionFilter<Model.Engine> permissionFilter)
            :base(sessionManager, queryUtils, permissionFilter)
        {
            _licenseService = licenseService;
        }

        public override Model.Engine OnCreate(Model.Engine t)
        {
            // A null or empty host skips the duplicate check entirely.
            if (IsHostNameAlreadyUsed(t.Host))
            {
                throw new ServiceException("Host Name already used", ServiceExceptionCode.DuplicateEngineHost);
            }

            Model.Engine engine = GetOrCreateByEndpoint(t.Host);
            engine.Name = t.Name;
            engine.Description = t.Description;
            engine.Enabled = t.Enabled;

            // Pending inserts and changes are written before the license count is read by
            // CheckLicenseLimits.
            GetSession().Flush();

            CheckLicenseLimits();

            return engine;
        }

        /// <summary>
        /// Maps engine Id to thread count for at most MaxEngines enabled engines that are Online or
        /// Running with a positive processor count, largest first; e.g. MaxEngines 2 and engines
        /// with 4, 16 and 8 processors yields the 16 and 8 entries.
        /// </summary>
        public Dictionary<Guid, int> AssignableResolversThread()
        {
            if (!_licenseService.IsLicensed)
            {
                return new Dictionary<Guid, int>();
            }

            var maxResolvers = _licenseService.MaxEngines;

            if (maxResolvers == 0)
            {
                return new Dictionary<Guid, int>();
            }

            var session = GetSession();

            var assignedEngines =
                session.Query<Model.Engine>()
                    .Where(e => e.Enabled && (e.Status == EngineStatus.Online || e.Status == EngineStatus.Running))
                    .Where(e => e.AvailableProcessors > 0)
                    .OrderByDescending(e => e.AvailableProcessors)
                    .Take(maxResolvers)
                    .ToDictionary(e => e.Id, e => e.AvailableProcessors.GetValueOrDefault(DefaultPerEngineResolverThreads));

            return assignedEngines;
        }

        /// <summary>
        /// Running engines are not counted here, only Online ones.
        /// </summary>
        public bool IsAnyEngineOnline()
        {
            var session = GetSession();

            return
                session.QueryOver<Model.Engine>()
                    .Where(e => e.Enabled && e.Status == EngineStatus.Online)
                    .RowCount() > 0;
        }

        /// <summary>
        /// First throws InvalidOperationException when no row matches, which is caught to save a
        /// new Offline engine for the host.
        /// </summary>
        private Model.Engine GetOrCreateByEndpoint(string host)
        {
            var session = GetSession();
            Model.Engine toReturn;
            try
            {
                toReturn = session.Query<Model.Engine>().First(e => e.Host == host);
            }
            catch (InvalidOperationException)
            {
                //reset status
                toReturn = new Model.Engine()
                {
                    Host = host,
                    Status = EngineStatus.Offline,
                };
                session.Save(toReturn);
            }
            return toReturn;
        }

        /// <summary>
        /// Host and status are left as stored; only name, description and enabled change.
        /// </summary>
        protected override bool OnUpdate(Model.Engine t)
        {
            var session = GetSession();
            var update = session.Get<Model.Engine>(t.Id);
            update.Name = t.Name;
            update.Description = t.Description;
            update.Enabled = t.Enabled;
            session.Update(update);

            return true;
        }

        private void CheckLicenseLimits()
        {
            lock (Lock)
            {
                // Strictly greater, so reaching the limit is allowed: with MaxEngines 3 a count of
                // 3 passes and 4 throws.
                if (_licenseService.GetCurrentEnginesCount() > _licenseService.MaxEngines)
                {
                    throw new LicenseServiceException("Max Engine Limit reached per active license", ServiceExceptionCode.MaxEnginesExceeded, _licenseService.MaxEngines);
                }
            }
        }

        private bool IsHostNameAlreadyUsed(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return false;
            }

            // Both sides are lowercased, so "Node1" and "node1" count as the same host.
            var session = GetSession();
            var hosts = session
                .Query<Model.Engine>()
                .Where(r => r.Host != null)
                .Where(r => r.Host.ToLowerInvariant() == host.ToLowerInvariant());

            return hosts.Any();
        }
    }
}
