/*
 * Generic CRUD service over an NHibernate session. It provides paged queries, lookups by id,
 * create, update, delete, bulk changes and model validation. An optional permission filter checks
 * each entity that is read, created, updated or deleted, and narrows queries with a subquery.
 * Create, update and delete first run the filter check, then call a virtual On… method that does
 * the session work. Subclasses can override those methods or wrap the public ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class BaseCrudService<T> : BaseService where T : class
    {
        protected readonly QueryUtils QueryUtils;
        /// <summary>
        /// May be null; then no permission check or query restriction is applied.
        /// </summary>
        private readonly ICrudPermissionFilter<T> _crudPermissionFilter;

        public BaseCrudService(ISessionManager sessionManager, QueryUtils queryUtils) : this(sessionManager, queryUtils, null)
        {
        }

        public BaseCrudService(ISessionManager sessionManager, QueryUtils queryUtils, ICrudPermissionFilter<T> crudPermissionFilter) : base(sessionManager)
        {
            QueryUtils = queryUtils;
            _crudPermissionFilter = crudPermissionFilter;
        }

        /// <summary>
        /// Every method in this class reads the field directly, so overriding this property or
        /// WhereSubQuery does not change their checks.
        /// </summary>
        protected virtual ICrudPermissionFilter<T> CrudPermissionFilter
        {
            get { return _crudPermissionFilter; }
        }

        protected virtual ICrudPermissionFilter<T> WhereSubQuery
        {
            get { return _crudPermissionFilter; }
        }

        /// <summary>
        /// Paging, sorting, filtering and the permission filter are all handed to
        /// QueryUtils.GetDataPage.
        /// </summary>
        public virtual DataPage<T> GetDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            var query = session.QueryOver<T>();
            return QueryUtils.GetDataPage(query, page, pageSize, sorting, filters, _crudPermissionFilter);
        }

        /// <summary>
        /// Like GetDataPage, but takes an offset and limit instead of a page number.
        /// </summary>
        public virtual DataPage<T> GetDataList(int offset = 0, int limit = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            var query = session.QueryOver<T>();
            return QueryUtils.GetDataList(query, offset, limit, sorting, filters, _crudPermissionFilter);
        }

        /// <summary>
        /// Makes the same QueryUtils.GetDataPage call as GetDataPage.
        /// </summary>
        public virtual DataPage<T> GetApiDataPage(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            var query = session.QueryOver<T>();
            return QueryUtils.GetDataPage(query, page, pageSize, sorting, filters, _crudPermissionFilter);
        }

        /// <summary>
        /// The read check runs only when an entity was found, so a missing id gives null without
        /// any check.
        /// </summary>
        public virtual T Get(Guid id)
        {
            var session = GetSession();
            var entity = session.Get<T>(id);
            if (_crudPermissionFilter != null && entity != null)
            {
                _crudPermissionFilter.CheckRead(entity);
            }
            return entity;
        }

        /// <summary>
        /// A null array returns false and an empty array returns true. Each id goes through Delete,
        /// so every one gets its own permission check.
        /// </summary>
        public bool DeleteMany(Guid[] ids)
        {
            if (ids == null)
                return false;

            foreach (var id in ids)
            {
                Delete(id);
            }
            return true;
        }

        /// <summary>
        /// With a filter, a missing entity returns null before OnDelete, and the entity must pass
        /// both the read check and the delete check. Without a filter, OnDelete runs directly.
        /// </summary>
        public T Delete(Guid id)
        {
            if (_crudPermissionFilter != null)
            {
                var entity = Get(id);
                if (entity == null)
                    return null;

                _crudPermissionFilter.CheckDelete(entity);
            }
            return OnDelete(id);
        }

        /// <summary>
        /// Loads the entity through the virtual Get, so an override of Get also applies here.
        /// </summary>
        protected virtual T OnDelete(Guid id)
        {
            var session = GetSession();
            var entity = Get(id);
            session.Delete(entity);
            return entity;
        }

        /// <summary>
        /// The update check runs on the entity passed in, before OnUpdate calls session.Update.
        /// </summary>
        public virtual bool Update(T t)
        {
            if (_crudPermissionFilter != null)
            {
                _crudPermissionFilter.CheckUpdate(t);
            }
            return OnUpdate(t);
        }

        protected virtual bool OnUpdate(T t)
        {
            var session = GetSession();
            session.Update(t);
            return true;
        }

        /// <summary>
        /// Create runs the create check on the given entity and then OnCreate saves it in the
        /// current session and returns the same instance.
        /// </summary>
        public virtual T Create(T t)
        {
            if (_crudPermissionFilter != null)
            {
                _crudPermissionFilter.CheckCreate(t);
            }
            return OnCreate(t);
        }

        /// <summary>
        /// The create permission check of Create for an entity that is not built yet; only
        /// filters that decide without the entity can be asked this way.
        /// </summary>
        protected void CheckCreate()
        {
            if (_crudPermissionFilter != null)
            {
                _crudPermissionFilter.CheckCreate(null);
            }
        }

        public virtual T OnCreate(T t)
        {
            var session = GetSession();
            session.Save(t);
            return t;
        }

        /// <summary>
        /// Lists entities whose Id is in ids, narrowed by the filter's subquery. The rows and the
        /// row count are both queued as futures, so NHibernate can send them in one round trip.
        /// </summary>
        public virtual DataPage<T> GetIds(Guid[] ids)
        {
            var session = GetSession();
            var query = session.QueryOver<T>();
            query.Where(Restrictions.In(Projections.Id(), ids));
            if (_crudPermissionFilter != null)
            {
                query.WithSubquery.WhereProperty(_crudPermissionFilter.Expression).In(_crudPermissionFilter.SubQuery);
            }

            var result = query.Future<T>();
            // The count comes from the same restricted query, so Total counts the matching ids and
            // is 0 when none match.
            var total = query.ToRowCountQuery().Future<int>();
            return new DataPage<T>
            {
                Result = result.ToList(),
                Total = total.FirstOrDefault()
            };
        }

        /// <summary>
        /// The opposite of GetIds, but paged.
        /// </summary>
        public virtual DataPage<T> NotIds(Guid[] ids, int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
        {
            var session = GetSession();
            var query = session.QueryOver<T>();
            query.Where(!Restrictions.In(Projections.Id(), ids));
            if (_crudPermissionFilter != null)
            {
                query.WithSubquery.WhereProperty(_crudPermissionFilter.Expression).In(_crudPermissionFilter.SubQuery);
            }
            // The filter's subquery is already on the query, so null is passed as the filter
            // argument here.
            return QueryUtils.GetDataPage<T, T>(query, page, pageSize, sorting, filters, null);
        }

        /// <summary>
        /// Permission is checked on the incoming model and on the loaded entity; changeAction
        /// copies from domainModel into entity.
        /// </summary>
        public virtual T ChangeAction(Guid id, T domainModel, Action<T, T> changeAction)
        {
            // Get runs the read check first, then the filter checks update on both the incoming
            // model and the loaded entity before changeAction runs.
            var entity = Get(id);
            if (_crudPermissionFilter != null)
            {
                _crudPermissionFilter.CheckUpdate(domainModel);
                _crudPermissionFilter.CheckUpdate(entity);
            }
            // The changes land on the entity loaded in the current session. Nothing here calls
            // Update or Save.
            changeAction(domainModel, entity);
            return entity;
        }

        /// <summary>
        /// A null array returns false. Each id is loaded with a read check and an update check,
        /// then changed in place.
        /// </summary>
        public virtual bool ChangeActionMany(Guid[] ids, Action<T> changeAction)
        {
            if (ids == null)
                return false;

            foreach (var id in ids)
            {
                var entity = Get(id);
                if (_crudPermissionFilter != null)
                {
                    _crudPermissionFilter.CheckUpdate(entity);
                }
                changeAction(entity);
            }
            return true;
        }

        /// <summary>
        /// validateAllProperties is true, so every data-annotation attribute is checked, not just
        /// Required.
        /// </summary>
        public virtual void Validate(T model)
        {
            var context = new ValidationContext(model);
            var results = new List<ValidationResult>();
            if (!Validator.TryValidateObject(model, context, results, true))
            {
                // Only the first failure's message is reported, in a ServiceException with code
                // InvalidModel.
                var message = results.First().ErrorMessage;
                throw new ServiceException(message, ServiceExceptionCode.InvalidModel);
            }
        }
    }
}
