/*
 * Serves the values of one field of one data connection, both as a stored, paged list and through
 * a search that runs as a scheduler task. The constructor fixes the connection and field ids for
 * the instance. CreateSearchRequest stores the request in a cache and enqueues a task that carries
 * only the search id. Callers then poll SearchStatus and read SearchResult, and both look the
 * request up in that cache by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NHibernate;
using NHibernate.Type;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class DataConnectionFieldValuesService : BaseCrudService<DataConnectionFieldValue>, IDataConnectionFieldValuesService
    {
        private readonly Guid _connectionId;
        private readonly Guid _fieldId;
        private readonly IDbCache<FieldValueSearchRequest> _requestCache;
        private readonly ITaskExecutionService _taskExecutionService;

        public DataConnectionFieldValuesService(
            ISessionManager sessionManager, 
            IDbCache<FieldValueSearchRequest> requestCache,
            ITaskExecutionService taskExecutionService, 
            QueryUtils queryUtils, 
            Guid connectionId, 
            Guid fieldId) : base(sessionManager, queryUtils)
        {
            _taskExecutionService = taskExecutionService;
            _requestCache = requestCache;
            _fieldId = fieldId;
            _connectionId = connectionId;
        }

        public override DataPage<DataConnectionFieldValue> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            var query = session.QueryOver<DataConnectionFieldValue>();
            // The join keeps only values whose field matches both ids, so a field id that belongs
            // to another connection yields an empty page.
            query.JoinQueryOver(v => v.DataConnectionField)
                .Where(f => f.Id == _fieldId)
                .Where(f => f.DataConnection.Id == _connectionId);
            // Sorting and filters apply to the values themselves, not to the joined field.
            return QueryUtils.GetDataPage(query, page, pageSize, sorting, filters);
        }

        public Guid CreateSearchRequest(string query, int pageSize = 1000)
        {
            var session = GetSession();
            // Load returns a proxy, and the row is fetched when QvName is read below, so a missing
            // field id surfaces as an NHibernate exception there.
            var field = session.Load<DataConnectionField>(_fieldId);

            // The request starts as Running with a ten-minute ExpireAfter and holds the query and
            // the field's QvName, neither of which the task config carries.
            var request = new FieldValueSearchRequest
            {
                Id = Guid.NewGuid(),
                ConnectionId = _connectionId,
                FieldQvName = field.QvName,
                Query = query,
                ExpireAfter = TimeSpan.FromMinutes(10),
                Status = FieldValueSearchRequestStatus.Running
            };

            // The request is put in the cache before the task is enqueued, so it already exists
            // under its id when the task is scheduled.
            _requestCache.Put(request);

            _taskExecutionService.EnqueueAnonymousTask(
                "Garvovex.JaldaRex.Scheduler.Task.SearchFieldValueEngineTask",
                new SearchFieldValuesTaskConfig
                {
                    SearchId = request.Id
                },
                new SchedulingOptions()
                {
                    Priority = 1000,
                    MaxRetry = 1
                });

            return request.Id;
        }

        /// <summary>
        /// Unlike SearchResult, an unknown or expired id is an error here, which lets callers tell
        /// a vanished search apart from one with no matches.
        /// </summary>
        public FieldValueSearchRequestStatus SearchStatus(Guid searchId)
        {
            var r = _requestCache.Get(searchId);
            // An expired or unknown id makes Get return null here.
            if (r == null)
            {
                throw new KeyNotFoundException("Search request " + searchId + " was not found or has expired.");
            }
            return r.Status;
        }

        public DataPage<DataConnectionFieldValue> SearchResult(Guid searchId)
        {
            var r = _requestCache.Get(searchId);

            // Unknown ids, requests whose Results is still null and empty results all return the
            // same empty page.
            if (r == null || r.Results == null || r.Results.Length == 0)
            {
                return new DataPage<DataConnectionFieldValue>();
            }

            // Results become values with no field reference, returned as a single page whose Total
            // equals the result count.
            var dp = new DataPage<DataConnectionFieldValue>
            {
                Result = r.Results.Select(x => new DataConnectionFieldValue
                {
                    DataConnectionField = null,
                    DisplayValue = x.DisplayValue,
                    NumericValue = x.NumericValue,
                }).ToList(),
                Total = r.Results.Length
            };

            return dp;
        }
    }
}
