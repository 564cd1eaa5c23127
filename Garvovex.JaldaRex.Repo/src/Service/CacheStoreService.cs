/*
 * Stores string values as database rows keyed by a Guid, each tagged with a type name and an
 * expiry time, and purges expired rows in the background. Put, Contains, Get and Delete work on
 * the caller's current session from GetSession. The purge runs on a timer thread and opens its own
 * session through the session manager. No purge happens until Start is called, which Autofac does
 * for IStartable components.
 */
using Autofac;
using NHibernate.Linq;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using ISession = NHibernate.ISession;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class CacheStoreService : BaseService, IStartable
    {
        /// <summary>
        /// Kept in a field so the timer stays referenced while the service lives; a
        /// System.Threading.Timer with no live reference can be collected and stop firing.
        /// </summary>
        private Timer _deleteExpiredTimer;
        private readonly NPLog _log;

        public CacheStoreService(ISessionManager sessionManager, NPLog logger) : base(sessionManager)
        {
            _log = logger;
        }

        public void Start()
        {
            // A due time of zero runs the first purge at once, then every ten minutes.
            _deleteExpiredTimer = new Timer(_ =>
            {
                DeleteExpired();
            }, null, TimeSpan.Zero, TimeSpan.FromMinutes(10));
        }

        public void Put(Guid id, string value, Type type, System.DateTime expireOnUtc)
        {
            var session = GetSession();
            var cachedResult = new CacheItem()
            {
                Id = id,
                ValueType = type.ToString(),
                ExpireOn = expireOnUtc,
                Value = value
            };

            // SaveOrUpdate lets a second Put with the same id replace the earlier value, type and
            // expiry.
            session.SaveOrUpdate(cachedResult);
        }

        public bool Contains(Guid id, Type type)
        {
            var session = GetSession();
            // Matches the type's ToString name as Put stored it, so an id saved under another type
            // counts as absent.
            return session.QueryOver<CacheItem>()
                .Where(r => r.Id == id &&
                            r.ValueType == type.ToString())
                .RowCount() > 0;
        }

        public string Get(Guid id)
        {
            var session = GetSession();
            // Unlike Contains, this filters by id alone and ignores the stored type.
            return session.QueryOver<CacheItem>()
                .Where(r => r.Id == id)
                .Select(r => r.Value)
                .FutureValue<string>()
                .Value;
        }

        public void Delete(Guid id)
        {
            var session = GetSession();
            var cache = session.Load<CacheItem>(id);
            session.Delete(cache);
        }


        private void DeleteExpired()
        {
            GetSessionManager().WithSession(session =>
            {
                // Only rows whose ExpireOn is strictly earlier than the current UTC time qualify,
                // which is why Put takes its expiry in UTC.
                var list = session.Query<CacheItem>()
                        .Where(r => r.ExpireOn < System.DateTime.UtcNow)
                        .ToList();

                foreach (var item in list)
                {
                    try
                    {
                        session.Delete(item);
                        _log.DebugFormat("Cached item {0} of type {1} has been deleted because it was expired.", item.Id, item.ValueType);
                    }
                    catch (Exception ex)
                    {
                        _log.WarnFormat("Cannot purge cached item {0} of type {1} due to exception {2}:{3}.", item.Id, item.ValueType, ex.GetType(), ex.Message);
                    }
                }
            }, IsolationLevel.ReadCommitted);
        }
    }
}
