/*
 * Answers whether a user may perform an action, either globally through ResolvedPermission rows or
 * within one app through ResolvedAppPermission rows, and turns failed checks into
 * SecurityException. Each Has method looks for at least one matching row in the current session.
 * The Check methods wrap them and throw, and the overloads without a user id get the caller from
 * the authentication service. The task identity user skips the row lookups in HasPermission and
 * HasAppPermission and is always appended by GetUserList. GetAllPermissionsForApp merges both
 * kinds of row for the current user into one nested map.
 */
using System;
using System.Linq;
using System.Security;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Security;
using NHibernate.Util;
using NPLogging;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AuthorizationService : BaseService, IAuthorizationService
    {
        private readonly IAuthenticationService _authenticationService;

        public AuthorizationService(IAuthenticationService authenticationService, ISessionManager sessionManager)
            : base(sessionManager)
        {
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// Grants by existence: one ResolvedAppPermission row matching user, app, section and
        /// action is enough, and rows are counted rather than loaded.
        /// </summary>
        public bool HasAppPermission(Guid userId, Guid appId, ActionSection section, ActionName action)
        {
            // The task identity user is granted everything here before the session is touched, so
            // it needs no permission rows.
            if (userId == JaldaRexTaskIdentity.User.Id)
            {
                return true;
            }

            var session = GetSession();
            var query = session.QueryOver<ResolvedAppPermission>()
                .Where(p => p.User.Id == userId)
                .Where(p => p.App.Id == appId)
                .Where(p => p.ActionSection == section)
                .Where(p => p.ActionName == action);
            // RowCount issues a count query, and several matching rows still give a single yes.
            return query.RowCount() > 0;
        }

        /// <summary>
        /// Same check for the current user, whose id is read from the authentication service on
        /// each call.
        /// </summary>
        public bool HasAppPermission(Guid appId, ActionSection section, ActionName action)
        {
            return HasAppPermission(_authenticationService.GetCurrentUserId(), appId, section, action);
        }

        /// <summary>
        /// Lists users holding the given app permission, one entry per matching row, then always
        /// appends the task identity user, so the list is never empty even when no row matches.
        /// </summary>
        public System.Collections.Generic.List<User> GetUserList(Guid appId, ActionSection section, ActionName action)
        {
            var session = GetSession();
            var query = session.QueryOver<ResolvedAppPermission>()
                .Where(p => p.App.Id == appId)
                .Where(p => p.ActionSection == section)
                .Where(p => p.ActionName == action);
            var userList = query.List().Select(rup => rup.User).ToList();
            userList.Add(JaldaRexTaskIdentity.User);
            return userList;
        }

        /// <summary>
        /// Global counterpart of HasAppPermission, filtered by user, section and action only; the
        /// task identity user again passes without a query.
        /// </summary>
        public bool HasPermission(Guid userId, ActionSection section, ActionName action)
        {
            if (userId == JaldaRexTaskIdentity.User.Id)
            {
                return true;
            }

            var session = GetSession();
            var query = session.QueryOver<ResolvedPermission>()
                .Where(p => p.User.Id == userId)
                .Where(p => p.ActionSection == section)
                .Where(p => p.ActionName == action);
            return query.RowCount() > 0;
        }

        public bool HasPermission(ActionSection section, ActionName action)
        {
            return HasPermission(_authenticationService.GetCurrentUserId(), section, action);
        }

        /// <summary>
        /// Throws SecurityException when the check fails, and a non-null violationMessage replaces
        /// the generated text; for example, section TaskExecution with action View gives "The user
        /// has no TaskExecution.View permission".
        /// </summary>
        public void CheckPermission(Guid userId, ActionSection section, ActionName action, string violationMessage = null)
        {
            if (!HasPermission(userId, section, action))
            {
                throw new SecurityException(violationMessage ?? ViolationMessage(section, action));
            }
        }

        public void CheckPermission(ActionSection section, ActionName action, string violationMessage = null)
        {
            if (!HasPermission(section, action))
            {
                throw new SecurityException(violationMessage ?? ViolationMessage(section, action));
            }
        }


        /// <summary>
        /// Like CheckPermission but checked against app rows, and the generated message also names
        /// the app id.
        /// </summary>
        public void CheckAppPermission(Guid userId, Guid appId, ActionSection section, ActionName action, string violationMessage = null)
        {
            if (!HasAppPermission(userId, appId, section, action))
            {
                throw new SecurityException(violationMessage ?? ViolationMessage(appId, section, action));
            }
        }

        public void CheckAppPermission(Guid appId, ActionSection section, ActionName action, string violationMessage = null)
        {
            if (!HasAppPermission(appId, section, action))
            {
                throw new SecurityException(violationMessage ?? ViolationMessage(appId, section, action));
            }
        }

        /// <summary>
        /// Builds a section to action to true map for the current user, where only granted pairs
        /// appear, so a missing key means no permission and no entry is ever false. App rows come
        /// first, limited to appId when it has a value and taken from every app when it is null.
        /// Global rows follow, and a pair found in both is simply set to true again.
        /// </summary>
        public System.Collections.Generic.Dictionary<ActionSection, System.Collections.Generic.Dictionary<ActionName, bool>> GetAllPermissionsForApp(Guid? appId)
        {
            var session = GetSession();

            var userId = _authenticationService.GetCurrentUserId();
            var query = session.QueryOver<ResolvedAppPermission>().Where(p => p.User.Id == userId);
            if (appId.HasValue)
            {
                query.Where(p => p.App.Id == appId.Value);
            }

            // This LINQ query runs when ForEach enumerates it below.
            var permissionsQuery = session.Query<ResolvedPermission>().Where(p => p.User.Id == userId);

            var permissions = new System.Collections.Generic.Dictionary<ActionSection, System.Collections.Generic.Dictionary<ActionName, bool>>();
            query.List().ForEach(a =>
            {
                System.Collections.Generic.Dictionary<ActionName, bool> actionDict;

                // Inner dictionaries are created the first time a section is seen, so sections
                // with no granted action stay absent.
                if (!permissions.TryGetValue(a.ActionSection, out actionDict))
                {
                    actionDict = new System.Collections.Generic.Dictionary<ActionName, bool>();
                    permissions[a.ActionSection] = actionDict;
                }

                actionDict[a.ActionName] = true;
            });

            permissionsQuery.ForEach(a =>
            {
                System.Collections.Generic.Dictionary<ActionName, bool> actionDict;
                
                if (!permissions.TryGetValue(a.ActionSection, out actionDict))
                {
                    actionDict = new System.Collections.Generic.Dictionary<ActionName, bool>();
                    permissions[a.ActionSection] = actionDict;
                }

                actionDict[a.ActionName] = true;
                
            });


            // Admins by role get TaskExecution.View even without any row, and a null current user
            // skips this step.
            var user = _authenticationService.GetCurrentUser();
            if (user != null && user.IsAdminFromRoles())
            {
                // TaskExecution may already be filled by the queries above, which happens when an
                // admin also holds a TaskExecution permission row; View is merged into it.
                System.Collections.Generic.Dictionary<ActionName, bool> taskDict;
                if (!permissions.TryGetValue(ActionSection.TaskExecution, out taskDict))
                {
                    taskDict = new System.Collections.Generic.Dictionary<ActionName, bool>();
                    permissions[ActionSection.TaskExecution] = taskDict;
                }

                taskDict[ActionName.View] = true;
            }
            return permissions;
        }

        /// <summary>
        /// App-level message, for example "The user has no TaskExecution.View permission for the
        /// app " followed by the Guid.
        /// </summary>
        private string ViolationMessage(Guid appId, ActionSection section, ActionName action)
        {
            return $"The user has no {section}.{action} permission for the app {appId}";
        }

        private string ViolationMessage(ActionSection section, ActionName action)
        {
            return $"The user has no {section}.{action} permission";
        }

    }
}
