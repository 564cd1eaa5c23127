/*
 * Provides permission checks and a row-limiting query for entities that are governed by
 * section-wide rights rather than per app. SubQuery selects the Expression projection of every
 * entity of type T, but only when the current user holds a resolved permission with the read
 * action in this section; otherwise it yields nothing. Each Check method ignores the entity it is
 * given and checks the section together with the action for that operation. EnginePermissionFilter
 * applies this to engines in the Engine section.
 */
using System;
using System.Linq.Expressions;
using Garvovex.JaldaRex.Repo.Model;
using NHibernate.Criterion;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    /// <summary>
    /// It filters the requested entities based on whether 
    /// the current logged in user has the read right in the given section
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class CrudGlobalPermissionFilter<T> : ICrudPermissionFilter<T>
    {
        /// <summary>
        /// Protected so derived filters can use the same services for checks of their own.
        /// </summary>
        protected readonly IAuthenticationService AuthenticationService;
        protected readonly IAuthorizationService AuthorizationService;
        private readonly ActionName _createActionName;
        private readonly ActionName _deleteActionName;
        private readonly ActionName _readActionName;
        private readonly ActionSection _section;
        private readonly ActionName _updateActionName;

        /// <summary>
        /// The project constructor for CrudGlobalPermissionFilter. 
        /// </summary>
        /// <param name="authenticationService"></param>
        /// <param name="authorizationService"></param>
        /// <param name="section"></param>
        /// <param name="createActionName"></param>
        /// <param name="readActionName"></param>
        /// <param name="updateActionName"></param>
        /// <param name="deleteActionName"></param>
        protected CrudGlobalPermissionFilter(IAuthenticationService authenticationService,
            IAuthorizationService authorizationService,
            ActionSection section, 
            ActionName createActionName = ActionName.Create,
            ActionName readActionName = ActionName.View, 
            ActionName updateActionName = ActionName.Edit, 
            ActionName deleteActionName = ActionName.Delete)
        {
            AuthenticationService = authenticationService;
            AuthorizationService = authorizationService;

            _section = section;
            _createActionName = createActionName;
            _readActionName = readActionName;
            _updateActionName = updateActionName;
            _deleteActionName = deleteActionName;
        }

        /// <summary>
        /// When overridden in a derived class.
        /// Returns an expression for the needed query filter.
        /// </summary>
        public abstract Expression<Func<T, object>> Expression { get; set; }
        /// <summary>
        /// Overridable accessors; the Check methods and the read filter in SubQuery read the action
        /// names through them, so a derived class can change one action without new constructor
        /// arguments.
        /// </summary>
        protected virtual ActionSection ActionSection => _section;
        protected virtual ActionName CreateActionName => _createActionName;
        protected virtual ActionName UpdateActionName => _updateActionName;
        protected virtual ActionName DeleteActionName => _deleteActionName;
        protected virtual ActionName ReadActionName => _readActionName;

        /// <summary>
        /// Rebuilt on every read so it follows the user logged in at that moment; the setter
        /// discards values.
        /// </summary>
        public virtual QueryOver<T> SubQuery
        {
            get
            {
                User currentUser = AuthenticationService.GetCurrentUser();
                Guid userId = currentUser != null ? currentUser.Id : Guid.Empty;
                // The EXISTS subquery does not refer to the outer entity, so the filter is all or
                // nothing: with a View permission in the Engine section every engine id is
                // returned, and without one no engine id is.
                QueryOver<T, T> sub = QueryOver.Of<T>()
                    .WithSubquery
                    .WhereExists(QueryOver.Of<ResolvedPermission>()
                        .Where(p => p.User.Id == userId)
                        .Where(p => p.ActionSection == _section)
                        .Where(p => p.ActionName == ReadActionName)
                        .Select(p => p.User.Id)
                    );

                // Projects through the derived class's Expression, so the subquery yields whatever
                // value that expression selects, such as the entity Id.
                return sub.Select(Expression);
            }
            set
            {
            }
        }

        /// <summary>
        /// Not virtual, like CheckDelete, so derived classes can change read and delete checks only
        /// through ReadActionName and DeleteActionName.
        /// </summary>
        public void CheckRead(T obj)
        {
            AuthorizationService.CheckPermission(ActionSection, ReadActionName);
        }

        /// <summary>
        /// The entity is not consulted; only the section and the create action decide.
        /// </summary>
        public virtual void CheckCreate(T obj)
        {
            AuthorizationService.CheckPermission(ActionSection, CreateActionName);
        }

        public virtual void CheckUpdate(T obj)
        {
            AuthorizationService.CheckPermission(ActionSection, UpdateActionName);
        }

        public void CheckDelete(T obj)
        {
            AuthorizationService.CheckPermission(ActionSection, DeleteActionName);
        }
    }

    /// <summary>
    /// Represents access based on users permissions to engines
    /// </summary>
    public class EnginePermissionFilter : CrudGlobalPermissionFilter<Model.Engine>
    {
        /// <summary>
        /// Uses the Engine section with the default Create, View, Edit and Delete actions.
        /// </summary>
        public EnginePermissionFilter(IAuthenticationService authenticationService, IAuthorizationService authorizationService)
            : base(authenticationService, authorizationService, ActionSection.Engine)
        {
        }
        /// <summary>
        /// Projects each engine to its Id for SubQuery; assignments are ignored.
        /// </summary>
        public override Expression<Func<Model.Engine, object>> Expression
        {
            get { return engine => engine.Id; }
            set { }
        }

    }
}
