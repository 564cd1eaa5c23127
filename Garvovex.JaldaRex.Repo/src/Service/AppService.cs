/*
 * Manages App entities through an NHibernate session, adding permission checks, name uniqueness
 * and trigger rescheduling to the generic CRUD base. Create and OnUpdate both use FindDuplicateApp
 * to reject a name held by another app, and both require a current user before writing. When an
 * app's Enabled flag flips through OnUpdate, ChangeAction or ChangeActionMany, NextRun is
 * recomputed from the current UTC time for each time-based trigger on that app's tasks. Update
 * checks that the id exists before delegating to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Authentication;
using Garvovex.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using NodaTime;
using NHibernate;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AppService : BaseCrudService<App>, IAppService
    {
        private readonly IAuthorizationService _authService;
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Time-zone source handed to ComputeFirstRunAfter whenever triggers are rescheduled.
        /// </summary>
        private readonly IDateTimeZoneProvider _tzProvider;

        public AppService(ISessionManager sessionManager, QueryUtils queryUtils, IAuthenticationService authenticationService, IAuthorizationService authService, IDateTimeZoneProvider tzProvider, ICrudPermissionFilter<App> permissionFilter) : base(sessionManager, queryUtils, permissionFilter)
        {
            _authenticationService = authenticationService;
            _authService = authService;
            _tzProvider = tzProvider;
        }

        /// <summary>
        /// The permission check is section-wide, not per app, because the app has no persisted
        /// identity to check against yet.
        /// </summary>
        public override App Create(App a)
        {
            _authService.CheckPermission(ActionSection.App, ActionName.Create, "User must have a permission to create app");

            ISession s = GetSession();
            // Passing a.Id excludes only the row with that id, so for a new app any existing app
            // with the same name counts as a duplicate.
            var duplicateApp = FindDuplicateApp(a.Id, a.Name);
            if (duplicateApp != null)
            {
                throw new ServiceException("Duplicate App Name", ServiceExceptionCode.DuplicateApp);
            }

            var user = _authenticationService.GetCurrentUser();
            if (user == null)
            {
                throw new AuthenticationException("The current user is invalid");
            }

            // Only Name, Enabled and Description are copied into a fresh App, so the argument's Id
            // and any other properties are not carried over.
            var newApp = new App { Name = a.Name, Enabled = a.Enabled, Description = a.Description };
            s.Save(newApp);

            return newApp;
        }

        /// <summary>
        /// A missing id is reported as a ResourceNotFound ServiceException before the base update
        /// runs.
        /// </summary>
        public override bool Update(App t)
        {
            if (Get(t.Id)== null)
            {
                throw new ServiceException("An app with the given id does not exist", ServiceExceptionCode.ResourceNotFound);
            }
            return base.Update(t);
        }

        protected override bool OnUpdate(App a)
        {
            // Unlike Create, the permission is checked against this specific app's id.
            _authService.CheckAppPermission(a.Id, ActionSection.App, ActionName.Edit, "User must have a permission to update this app");

            ISession s = GetSession();
            var duplicateApp = FindDuplicateApp(a.Id, a.Name);
            if (duplicateApp != null)
            {
                throw new ServiceException("Duplicate App Name", ServiceExceptionCode.DuplicateApp);
            }

            var user = _authenticationService.GetCurrentUser();
            if (user == null)
            {
                throw new SecurityException("Invalid user");
            }

            // The persisted entity is loaded and the Enabled comparison is taken before any field
            // is overwritten, because after the assignments result and a always agree.
            var result = s.Load<App>(a.Id);
            var enabledHasChanged = result.Enabled != a.Enabled;

            result.Name = a.Name;
            result.Enabled = a.Enabled;
            result.Description = a.Description;

            s.Update(result);

            if (enabledHasChanged) //Recompute triggers
            {
                // Every TimeBasedTrigger whose Task is among the app's AppTasks gets its NextRun
                // recomputed from the current UTC time, since enabling or disabling the app
                // changes when they should next fire.
                s.QueryOver<TimeBasedTrigger>().WhereRestrictionOn(tr => tr.Task).IsIn(result.AppTasks.ToList()).List()
                    .ForEach(tr => tr.NextRun = tr.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow));
            }

            return true;
        }

        protected override App OnDelete(Guid id)
        {
            _authService.CheckAppPermission(id, ActionSection.App, ActionName.Delete, "User must have a permission to delete this app");

            var s = GetSession();
            var a = s.Load<App>(id);
            // The roles are snapshotted with ToList, so RemoveRole can be called for each one
            // without iterating a.Roles directly.
            var roles = a.Roles.ToList();
            roles.ForEach(a.RemoveRole);
            // Each report's on-demand requests have their Report set to null before the app is
            // deleted, so those requests remain but no longer point at a report.
            a.Reports.ForEach(report =>
            {
                report.OnDemandRequests.ForEach(ondemandRequest =>
                {
                    ondemandRequest.Report = null;
                });
            });
            s.Delete(a);

            return a;
        }

        /// <summary>
        /// Looks for an app other than the given id whose name matches exactly, and returns null
        /// when there is none.
        /// </summary>
        private App FindDuplicateApp(Guid id, string name)
        {
            var s = GetSession();

            var app = s.QueryOver<App>().Where(r => r.Name == name).Where(r => r.Id != id).SingleOrDefault();
            return app;
        }

        public override App ChangeAction(Guid id, App app, Action<App, App> changeAction)
        {
            ISession s = GetSession();
            var persistedApp = s.Load<App>(id);
            // Enabled is captured from the loaded entity before the base change runs; for example,
            // true before and false after means the triggers get recomputed.
            bool enabledBefore = persistedApp.Enabled;
            var changedApp =  base.ChangeAction(id, app, changeAction);

            if (enabledBefore != changedApp.Enabled) //Recompute triggers
            {
                s.QueryOver<TimeBasedTrigger>().WhereRestrictionOn(tr => tr.Task).IsIn(persistedApp.AppTasks.ToList()).List()
                    .ForEach(tr => tr.NextRun = tr.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow));
            }

            return changedApp;
        }

        /// <summary>
        /// A null array returns false without touching anything, and an empty array returns true.
        /// Each app is loaded, checked for Edit permission, mutated in place by changeAction, and
        /// its triggers are rescheduled if Enabled flipped; no Update or Save call is made here.
        /// </summary>
        public override bool ChangeActionMany(Guid[] ids, Action<App> changeAction)
        {
            if (ids == null)
                return false;

            foreach (Guid appId in ids)
            {
                ISession s = GetSession();
                var app = s.Load<App>(appId);
                bool enabledBefore = app.Enabled;
                // If the permission check fails for a later id, the loop stops after the earlier
                // apps in the array have already been changed in this session.
                _authService.CheckAppPermission(app.Id, ActionSection.App, ActionName.Edit);
                changeAction(app);

                if (enabledBefore != app.Enabled) //Recompute triggers
                {
                    s.QueryOver<TimeBasedTrigger>().WhereRestrictionOn(tr => tr.Task).IsIn(app.AppTasks.ToList()).List()
                    .ForEach(tr => tr.NextRun = tr.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow));
                }
            }
            return true;
        }
    }
}
