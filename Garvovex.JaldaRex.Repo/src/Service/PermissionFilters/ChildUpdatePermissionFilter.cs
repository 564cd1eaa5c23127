/*
 * Checks update permission for child objects of type T. The check covers the whole section, or the
 * owning app when an app-id resolver is supplied.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Service.PermissionFilters
{
    public class ChildUpdatePermissionFilter<T> : IChildUpdatePermissionFilter<T>
    {
        private readonly IAuthorizationService _authorizationService;
        /// <summary>
        /// Optional; null means the permission check is not tied to any particular app.
        /// </summary>
        private readonly Func<T, Guid> _appIdResolver;
        private readonly Model.ActionSection _section;
        private readonly Model.ActionName _updateActionName;

        /// <summary>
        /// Chains to the full constructor with the action fixed to Edit.
        /// </summary>
        public ChildUpdatePermissionFilter(IAuthorizationService authorizationService,
            Model.ActionSection section, Func<T, Guid> appIdResolver = null) : this(authorizationService, section, Model.ActionName.Edit, appIdResolver)
        {
        }

        public ChildUpdatePermissionFilter(IAuthorizationService authorizationService,
            Model.ActionSection section, Model.ActionName updateActionName = Model.ActionName.Edit, Func<T, Guid> appIdResolver = null)
        {
            _authorizationService = authorizationService;
            _appIdResolver = appIdResolver;
            _section = section;
            _updateActionName = updateActionName;
        }

        /// <summary>
        /// Without a resolver the check covers the whole section. With one, obj is mapped to its
        /// owning app id, so a child whose app id is X is checked with CheckAppPermission(X,
        /// section, action). Nothing is returned, so any denial has to come from the authorization
        /// service call.
        /// </summary>
        public void CheckUpdate(T obj)
        {
            if (_appIdResolver == null)
            {
                _authorizationService.CheckPermission(_section, _updateActionName);
                return;
            }
            var appId = _appIdResolver(obj);
            _authorizationService.CheckAppPermission(appId, _section, _updateActionName);
        }
    }
}
