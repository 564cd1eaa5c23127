/*
 * Adds input checks for API callers on top of UserGroupService: creating a group needs a non-blank
 * name, and updating one needs a non-blank name and a non-null description. The base class's
 * duplicate-name and existence checks run only after these pass.
 */
namespace Garvovex.JaldaRex.Repo.Service
{
    using Garvovex.JaldaRex.Repo.Model;
    using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
    internal class ApiUserGroupService : UserGroupService, IApiUserGroupService
    {
        public ApiUserGroupService(ISessionManager sessionManager,
            Utils.QueryUtils queryUtils,
            ICrudPermissionFilter<UserGroup> permissionFilter) : base(sessionManager, queryUtils, permissionFilter)
        {
        }

        public override UserGroup OnCreate(UserGroup g)
        {
            // A name made only of whitespace, such as "  ", fails here with MalformedParameters
            // just like null or "".
            if (string.IsNullOrWhiteSpace(g.Name))
            {
                throw new ServiceException("Malformed parameters", ServiceExceptionCode.MalformedParameters);
            }

            return base.OnCreate(g);
        }

        protected override bool OnUpdate(UserGroup g)
        {
            // An empty description "" passes this test; only null is rejected.
            if (string.IsNullOrWhiteSpace(g.Name) || (g.Description == null))
            {
                throw new ServiceException("Malformed parameters", ServiceExceptionCode.MalformedParameters);
            }

            return base.OnUpdate(g);
        }
    }
}
