/*
 * Adds API-level validation on top of FilterService for filters that carry their own field lists.
 * Create checks that the app exists, lets the base service save the filter, then attaches the
 * fields. Update loads the stored filter, refuses a change of app, checks Edit permission on that
 * app, copies the scalar properties and replaces every field. Both paths go through
 * AddFieldsToFilter, which checks each field against a generated data connection of the same app
 * and copies that field's QvId before creating it.
 */
using NHibernate;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class ApiFilterService : FilterService, IApiFilterService
    {
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Called with a filter id to get a FilterFieldService for that filter's fields.
        /// </summary>
        private readonly FilterFieldService.Factory _filterFieldFactory;
        
        #region Constructor and properties

        public ApiFilterService(
            ISessionManager sessionManager,
            IAuthorizationService authorizationService,
            QueryUtils queryUtils,
            ICrudPermissionFilter<Filter> permissionFilter,
            FilterFieldService.Factory filterFieldFactory
            )
            : base(sessionManager, queryUtils, permissionFilter)
        {
            _authorizationService = authorizationService;
            _filterFieldFactory = filterFieldFactory;
        }

        #endregion

        public override Filter Create(Filter filter)
        {
            var session = GetSession();

            // Get returns null for an unknown id, so a bad App.Id is reported as malformed input
            // before base.Create is reached.
            var app = session.Get<App>(filter.App.Id);
            // Check if App exists
            if (app == null)
            {
                throw new ServiceException(string.Format("Wrong app id {0}", filter.App.Id), ServiceExceptionCode.MalformedParameters);
            }

            var f = base.Create(filter);
            
            // Fields are attached to the filter returned by base.Create, so they point at the
            // saved entity and its Id rather than at the incoming object.
            AddFieldsToFilter(f, filter.Fields);

            return f;
        }

        public override bool Update(Filter filter)
        {
            var session = GetSession();
            var dbFilter = session.Get<Filter>(filter.Id);
            if (dbFilter == null)
            {
                throw new ServiceException(string.Format("Filter with id {0} not found", filter.Id), ServiceExceptionCode.ResourceNotFound);
            }
            var newApp = session.Get<App>(filter.App.Id);
            // The app may not be moved: a request naming a different app, even one that exists, is
            // rejected with the same error as an unknown app.
            if (newApp == null || dbFilter.App.Id != filter.App.Id)
            {
                throw new ServiceException(string.Format("Wrong app id {0}", filter.App.Id), ServiceExceptionCode.MalformedParameters);
            }
            // Permission is checked against the stored app, after validation and before any
            // property is changed.
            _authorizationService.CheckAppPermission(dbFilter.App.Id, ActionSection.Filter, ActionName.Edit);
            dbFilter.Name = filter.Name;
            dbFilter.Description = filter.Description;
            dbFilter.Enabled = filter.Enabled;
            // ToList takes a copy because RemoveField changes Fields while the loop runs. Every
            // old field is unlinked and deleted, then the request's list is added in full.
            dbFilter.Fields.ToList().ForEach(f =>
            {
                dbFilter.RemoveField(f);
                session.Delete(f);
            });
            AddFieldsToFilter(dbFilter, filter.Fields);
            return true;
        }

        private void AddFieldsToFilter(Filter dbFilter, System.Collections.Generic.IList<FilterField> fields)
        {
            var filterFieldService = _filterFieldFactory(dbFilter.Id);

            var session = GetSession();

            //Validate filter fields
            foreach (var filterField in fields)
            {
                var connectionId = filterField.DataConnection.Id;
                var dbDataConnection = session.Get<DataConnection>(connectionId);
                // A connection from another app is treated like an unknown one.
                if (dbDataConnection == null || dbDataConnection.App.Id != dbFilter.App.Id)
                {
                    throw new ServiceException(string.Format("Wrong connection id {0}", connectionId), ServiceExceptionCode.MalformedParameters);
                }
                if (dbDataConnection.CacheStatus != DataConnection.CacheStatusEnum.Generated)
                {
                    throw new ServiceException(string.Format("Connection with id {0} has not been generated yet", connectionId), ServiceExceptionCode.MalformedParameters);
                }
                // Fields are matched on the connection field's QvName, and the first match wins.
                var dataConnectionField = dbDataConnection.Fields.FirstOrDefault(f => f.QvName == filterField.Name);
                if (dataConnectionField == null)
                {
                    throw new ServiceException(string.Format("Connection with id {0} does not contain a field with name {1}", connectionId, filterField.Name), ServiceExceptionCode.MalformedParameters);
                }
                // Each field is checked just before it is created, so an invalid field further
                // down the list throws after earlier fields have already gone through Create.
                filterField.QvId = dataConnectionField.QvId;
                filterField.Filter = dbFilter;
                filterFieldService.Create(filterField);
            }
        }
    }
}
