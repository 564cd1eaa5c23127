/*
 * Provides the permission checks and the row-limiting query for entities that belong to an app, so
 * a user sees and changes only entities of apps they hold rights on. Reading SubQuery builds a
 * detached query of app ids for which the current user has a resolved permission with the read
 * action in this filter's section. It then hands that query to the derived class's GetQueryOver,
 * which decides how the entity links to its app. The Check methods take one of two paths: with an
 * app-id resolver they check the permission for the entity's own app, and without one they check
 * the section as a whole. GenerateConnectionCacheTaskPermissionFilter applies this to connection
 * cache tasks through each task's App.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;
using NHibernate.Criterion;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    /// <summary>
    /// It filters the requested entities based on whether 
    /// the current logged in user is has any right to specific app
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class CrudAppPermissionFilter<T> : ICrudPermissionFilter<T>
    {
        /// <summary>
        /// Maps an entity to the id of the app it belongs to; when it is null, every Check method
        /// falls back to a section-wide check with no app.
        /// </summary>
        private readonly Func<T, Guid> _appIdResolver;
        /// <summary>
        /// Protected so derived filters can reach the current user and run checks of their own.
        /// </summary>
        protected readonly IAuthenticationService AuthenticationService;
        protected readonly IAuthorizationService AuthorizationService;
        private readonly ActionSection _section;
        private readonly ActionName _createActionName;
        private readonly ActionName _deleteActionName;
        private readonly ActionName _readActionName;
        private readonly ActionName _updateActionName;

        /// <summary>
        /// When overridden in a derived class.
        /// Returns an expression for the needed query filter.
        /// </summary>
        public abstract Expression<Func<T, object>> Expression { get; set; }

        /// <summary>
        /// The project constructor for CrudAppPermissionFilter. 
        /// </summary>
        /// <param name="authenticationService"></param>
        /// <param name="authorizationService"></param>
        /// <param name="section"></param>
        /// <param name="appIdResolver"></param>
        /// <param name="createActionName"></param>
        /// <param name="readActionName"></param>
        /// <param name="updateActionName"></param>
        /// <param name="deleteActionName"></param>
        protected CrudAppPermissionFilter(IAuthenticationService authenticationService,
            IAuthorizationService authorizationService,
            ActionSection section, 
            Func<T, Guid> appIdResolver = null, 
            ActionName createActionName = ActionName.Create,
            ActionName readActionName = ActionName.View, 
            ActionName updateActionName = ActionName.Edit, 
            ActionName deleteActionName = ActionName.Delete)
        {
            AuthenticationService = authenticationService;
            AuthorizationService = authorizationService;
            _appIdResolver = appIdResolver;

            _section = section;
            _createActionName = createActionName;
            _readActionName = readActionName;
            _updateActionName = updateActionName;
            _deleteActionName = deleteActionName;
        }

        /// <summary>
        /// These overridable accessors let a derived filter swap the action used for one operation
        /// without new constructor arguments; the Check methods and the read filter in SubQuery
        /// read the actions through them.
        /// </summary>
        protected virtual ActionSection ActionSection => _section;
        protected virtual ActionName CreateActionName => _createActionName;
        protected virtual ActionName UpdateActionName => _updateActionName;
        protected virtual ActionName DeleteActionName => _deleteActionName;
        protected virtual ActionName ReadActionName => _readActionName;

        /// <summary>
        /// Built anew on each read, so the result follows whoever is logged in at that moment;
        /// values assigned to the setter are discarded.
        /// </summary>
        public virtual QueryOver<T> SubQuery
        {
            get
            {
                User currentUser = AuthenticationService.GetCurrentUser();
                Guid userId = currentUser != null ? currentUser.Id : Guid.Empty;
                // Detached and not executed here: it selects App.Id from ResolvedAppPermission
                // rows matching this user, this section and the read action, so that a derived
                // class can use it as an IN list.
                var allowedApps = (QueryOver.Of<ResolvedAppPermission>()
                        .Where(p => p.User.Id == userId)
                        .Where(p => p.ActionSection == _section)
                        .Where(p => p.ActionName == ReadActionName)
                        .Select(p => p.App.Id)
                    );

                // The derived class joins the entity to its app and keeps only rows whose app id
                // is in allowedApps.
                return GetQueryOver(allowedApps);
            }
            set
            {
            }
        }

        /// <summary>
        /// Receives the detached list of allowed app ids and must return a detached query over T
        /// restricted to those apps.
        /// </summary>
        protected abstract QueryOver<T> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps);

        /// <summary>
        /// With a resolver, the entity's app id goes into an app-scoped check; for example, a
        /// connection cache task whose App.Id is X is checked as CheckAppPermission(X,
        /// ActionSection.Connection, ActionName.View) under the defaults.
        /// </summary>
        public virtual void CheckRead(T obj)
        {
            if (_appIdResolver == null)
            {
                AuthorizationService.CheckPermission(ActionSection, ReadActionName);
                return;
            }
            Guid appId = _appIdResolver(obj);
            AuthorizationService.CheckAppPermission(appId, ActionSection, ReadActionName);
        }

        public virtual void CheckCreate(T obj)
        {
            if (_appIdResolver == null)
            {
                AuthorizationService.CheckPermission(ActionSection, CreateActionName);
                return;
            }
            Guid appId = _appIdResolver(obj);
            AuthorizationService.CheckAppPermission(appId, ActionSection, CreateActionName);
        }

        public virtual void CheckUpdate(T obj)
        {
            if (_appIdResolver == null)
            {
                AuthorizationService.CheckPermission(ActionSection, UpdateActionName);
                return;
            }
            Guid appId = _appIdResolver(obj);
            AuthorizationService.CheckAppPermission(appId, ActionSection, UpdateActionName);
        }

        /// <summary>
        /// Not virtual, unlike the other checks, so a derived class can only change delete
        /// behaviour by overriding DeleteActionName.
        /// </summary>
        public void CheckDelete(T obj)
        {
            if (_appIdResolver == null)
            {
                AuthorizationService.CheckPermission(ActionSection, DeleteActionName);
                return;
            }
            Guid appId = _appIdResolver(obj);
            AuthorizationService.CheckAppPermission(appId, ActionSection, DeleteActionName);
        }
    }

    /// <summary>
    /// Represents access based on users permissions to connection cache tasks
    /// </summary>
    public class GenerateConnectionCacheTaskPermissionFilter : CrudAppPermissionFilter<GenerateConnectionCacheTask>
    {
        /// <summary>
        /// Uses the Connection section with the default Create, View, Edit and Delete actions, and
        /// resolves each task to its app through task.App.Id, so every task passed to a Check
        /// method must have App set.
        /// </summary>
        public GenerateConnectionCacheTaskPermissionFilter(IAuthenticationService authenticationService,
            IAuthorizationService authorizationService)
            : base(authenticationService, authorizationService, ActionSection.Connection, task => task.App.Id)
        {
        }
        /// <summary>
        /// Projects each task to its Id; assignments are ignored.
        /// </summary>
        public override Expression<Func<GenerateConnectionCacheTask, object>> Expression
        {
            get { return task => task.Id; }
            set { }
        }

        protected override QueryOver<GenerateConnectionCacheTask> GetQueryOver(QueryOver<ResolvedAppPermission, ResolvedAppPermission> allowedApps)
        {
            // Joins each task to its App, keeps tasks whose app id is in the allowed list, and
            // selects the task ids.
            var subQuery =
                QueryOver.Of<GenerateConnectionCacheTask>()
                    .JoinQueryOver(t => t.App)
                    .WithSubquery
                    .WhereProperty(a => a.Id)
                    .In(allowedApps)
                    .Select(t => t.Id);

            return subQuery;
        }
    }
}
