/*
 * Manages Role entities on top of a generic CRUD base: it creates, updates, clones and deletes
 * roles through an NHibernate session, and checks for duplicate names, system roles and a
 * developer licence limit. A static table, built by the constructors, maps each (section, action)
 * pair to the pairs it implies. After a role's actions are set on create or update, the service
 * keeps adding implied actions until a pass adds nothing more. Apps and actions sent by the caller
 * are swapped for session-loaded instances before saving, so the role points at existing rows.
 * Licence limits are checked last, on the fully expanded role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using NHibernate.Criterion;
using NHibernate.Util;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using Action = Garvovex.JaldaRex.Repo.Model.Action;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class RoleService : BaseCrudService<Role>, IRoleService
    {
        /// <summary>
        /// Static, so the lock in CheckLicenseLimits makes every RoleService instance in the
        /// process check licence counts one at a time.
        /// </summary>
        private static object _lock = new object();
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// Maps an action, given as (section, name), to the actions that holding it implies. The
        /// map is static and shared by all instances; each instance constructor adds to it, and
        /// ImpliedAction skips targets already listed.
        /// </summary>
        private static readonly Dictionary<Tuple<ActionSection, ActionName>, List<Tuple<ActionSection, ActionName>>> impliedActions =
            new Dictionary<Tuple<ActionSection, ActionName>, List<Tuple<ActionSection, ActionName>>>();

        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(RoleService));

        /// <summary>
        /// Seeds App.Create with an empty list, so the key exists with no implied actions unless a
        /// later ImpliedAction call appends to it.
        /// </summary>
        static RoleService()
        {
            impliedActions[new Tuple<ActionSection, ActionName>(ActionSection.App, ActionName.Create)] =
                new List<Tuple<ActionSection, ActionName>>();
        }

        /// <summary>
        /// Registers the implication rules each time an instance is built. Running it again leaves
        /// the lists unchanged, because ImpliedAction ignores a target already present. The
        /// three-argument form implies an action in the same section; the four-argument form may
        /// cross sections.
        /// </summary>
        public RoleService(ISessionManager sessionManager, QueryUtils queryUtils, ICrudPermissionFilter<Role> permissionFilter, ILicenseService licenseService)
            : base(sessionManager, queryUtils, permissionFilter)
        {
            _licenseService = licenseService;

            ImpliedAction(ActionSection.App, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.App, ActionName.Delete, ActionName.View);

            // For most content sections, any action implies App.View, so a role that can touch
            // connections, filters or reports can also see apps.
            ImpliedAction(ActionSection.Connection, ActionName.View, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Connection, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.Connection, ActionName.Create, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Connection, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.Connection, ActionName.Edit, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Connection, ActionName.Delete, ActionName.View);
            ImpliedAction(ActionSection.Connection, ActionName.Delete, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Connection, ActionName.ReloadMetadata, ActionName.View);
            ImpliedAction(ActionSection.Connection, ActionName.ReloadMetadata, ActionSection.App, ActionName.View);

            ImpliedAction(ActionSection.Filter, ActionName.View, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Filter, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.Filter, ActionName.Create, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Filter, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.Filter, ActionName.Edit, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Filter, ActionName.Delete, ActionName.View);
            ImpliedAction(ActionSection.Filter, ActionName.Delete, ActionSection.App, ActionName.View);

            // Report.Edit implies three actions: Report.View, App.View and Filter.View.
            ImpliedAction(ActionSection.Report, ActionName.View, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.Report, ActionName.Create, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Edit, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Edit, ActionSection.Filter, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.EditTemplate, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.EditTemplate, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Delete, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Delete, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Preview, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Preview, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Subscribe, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Subscribe, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Report, ActionName.Export, ActionName.View);
            // Import implies Report.Create and Filter.Create, which in turn imply Edit and then
            // View through the transitive expansion.
            ImpliedAction(ActionSection.Report, ActionName.Import, ActionName.Create);
            ImpliedAction(ActionSection.Report, ActionName.Import, ActionSection.Filter, ActionName.Create);

            ImpliedAction(ActionSection.PublishReportTask, ActionName.View, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Create, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Create, ActionSection.Report, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Create, ActionSection.Connection, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Create, ActionSection.Filter, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Edit, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Edit, ActionSection.Report, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Edit, ActionSection.Connection, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Edit, ActionSection.Filter, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Delete, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.Delete, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.PublishReportTask, ActionName.RunNow, ActionName.View);

            ImpliedAction(ActionSection.User, ActionName.Create, ActionSection.Filter, ActionName.View);
            ImpliedAction(ActionSection.User, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.User, ActionName.Edit, ActionSection.Filter, ActionName.View);
            ImpliedAction(ActionSection.User, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.User, ActionName.Delete, ActionName.View);

            ImpliedAction(ActionSection.Group, ActionName.Create, ActionSection.User, ActionName.View);
            ImpliedAction(ActionSection.Group, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.Group, ActionName.Edit, ActionSection.User, ActionName.View);
            ImpliedAction(ActionSection.Group, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.Group, ActionName.Delete, ActionName.View);

            // Security.View is registered twice with the same target; the second call leaves the
            // list unchanged.
            ImpliedAction(ActionSection.Security, ActionName.View, ActionSection.User, ActionName.View);
            ImpliedAction(ActionSection.Security, ActionName.View, ActionSection.User, ActionName.View);
            ImpliedAction(ActionSection.Security, ActionName.Create, ActionSection.User, ActionName.View);
            ImpliedAction(ActionSection.Security, ActionName.Create, ActionSection.Group, ActionName.View);
            ImpliedAction(ActionSection.Security, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.Security, ActionName.Edit, ActionSection.User, ActionName.View);
            ImpliedAction(ActionSection.Security, ActionName.Edit, ActionSection.Group, ActionName.View);
            ImpliedAction(ActionSection.Security, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.Security, ActionName.Delete, ActionName.View);

            ImpliedAction(ActionSection.TaskManager, ActionName.Edit, ActionName.View);

            // Downloading a published report implies being able to preview it.
            ImpliedAction(ActionSection.PublishedReport, ActionName.Download, ActionName.Preview);

            ImpliedAction(ActionSection.UserImportTask, ActionName.View, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Create, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Create, ActionSection.Report, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Create, ActionSection.Connection, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Create, ActionSection.Filter, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Edit, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Edit, ActionSection.Report, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Edit, ActionSection.Connection, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Edit, ActionSection.Filter, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Delete, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.Delete, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.UserImportTask, ActionName.RunNow, ActionName.View);

            ImpliedAction(ActionSection.Destination, ActionName.View, ActionSection.App, ActionName.View);
            ImpliedAction(ActionSection.Destination, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.Destination, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.Destination, ActionName.Delete, ActionName.View);

            ImpliedAction(ActionSection.Engine, ActionName.Create, ActionName.Edit);
            ImpliedAction(ActionSection.Engine, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.Engine, ActionName.Delete, ActionName.View);

            ImpliedAction(ActionSection.Settings, ActionName.Edit, ActionName.View);
            ImpliedAction(ActionSection.Settings, ActionName.Delete, ActionName.View);
        }

        /// <summary>
        /// Create a clone of an existing <see cref="Role"/>
        /// </summary>
        /// <param name="roleId">Id of the <see cref="Role"/> to be cloned.</param>
        public Role CreateRoleClone(Guid roleId, bool rename)
        {
            // Only writes a debug log line and does not affect the result.
            _log.DebugFormat("The CreateRoleClone method of the service RoleService has been called.");
            var session = GetSession();
            // The create check runs before the source role is loaded, so a caller who may not
            // create roles cannot clone one either.
            CheckCreate();
            var roleToClone = session.Load<Role>(roleId);
            // The clone is never a system role, so it can later be edited and deleted. It gets a
            // fresh "Copy of" name so the name check on updates still passes.
            var newRole = new Role
            {
                Description = roleToClone.Description,
                Enabled = roleToClone.Enabled,
                IsSystemRole = false,
                HasAllActions = false,
                HasAllApps = roleToClone.HasAllApps,
                Name = FindNameForClonedRole(roleToClone, session)
            };
            // Copies the source's explicit actions. Implied actions are not expanded again here,
            // because the source's set is copied as it stands.
            foreach (Action action in roleToClone.Actions)
            {
                newRole.AddAction(action);
            }
            foreach (App app in roleToClone.Apps)
            {
                newRole.AddApp(app);
            }
            // The clone's HasAllActions is false, so a source with HasAllActions has every Action
            // row copied onto the clone as an explicit action instead.
            if (roleToClone.HasAllActions)
            {
                var allActions = session.QueryOver<Action>().List();
                foreach (Action a in allActions)
                {
                    newRole.AddAction(a);
                }
            }
            // Saving the new role here is the only persistence step; the returned object is the
            // instance just passed to Save.
            session.Save(newRole);
            return newRole;
        }

        /// <summary>
        /// Shorthand for an implication inside a single section, e.g. (Report, Edit, View) records
        /// Report.Edit implying Report.View.
        /// </summary>
        private static void ImpliedAction(ActionSection actionSection, ActionName fromActionName, ActionName toActionName)
        {
            ImpliedAction(actionSection, fromActionName, actionSection, toActionName);
        }

        private static void ImpliedAction(ActionSection fromActionSection, ActionName fromActionName,
            ActionSection toActionSection, ActionName toActionName)
        {
            var from = new Tuple<ActionSection, ActionName>(fromActionSection, fromActionName);
            var to = new Tuple<ActionSection, ActionName>(toActionSection, toActionName);
            // Appends the target to an existing list unless it is already there; otherwise it
            // starts a new one-element list, so no list holds the same target twice.
            if (impliedActions.ContainsKey(from))
            {
                var toActionList = impliedActions[from];
                if (!toActionList.Contains(to))
                {
                    toActionList.Add(to);
                }
            }
            else
            {
                var toActionList = new List<Tuple<ActionSection, ActionName>>() { to };
                impliedActions[from] = toActionList;
            }
        }

        /// <summary>
        /// Rejects a duplicate name and rebinds apps to session-loaded instances. The base class
        /// then creates the role, its actions are expanded, and the licence limit is checked on the
        /// result.
        /// </summary>
        public override Role OnCreate(Role t)
        {
            var session = GetSession();

            // The role's own Id is excluded from the duplicate search, so only another role with
            // the same name counts.
            var existingRole = FindDuplicate(t.Id, t.Name);
            if (existingRole != null)
            {
                throw new ServiceException("Duplicate Role Name", ServiceExceptionCode.DuplicateRole);
            }

            //Pull the role's apps from the database instead of saving as new/detached apps 
            var tmpApps = t.Apps.ToList();
            // The incoming apps are first copied into a list and the collection cleared, then each
            // is replaced by session.Load of its Id. The role then refers to persistent App rows
            // rather than detached or new objects.
            t.Apps.Clear();
            tmpApps.ForEach(a => { t.AddApp(session.Load<App>(a.Id)); });

            var ret = base.OnCreate(t);
            // Runs after base.OnCreate, so the expansion works on the role returned by the base
            // class.
            ApplyTransitiveClosureOfImpliedActions(ret, session);
            CheckLicenseLimits(ret);

            return ret;
        }

        /// <summary>
        /// Copies the editable fields from the caller's role onto the loaded database row instead
        /// of saving the incoming object. The system-role guard uses the stored IsSystemRole, not
        /// the caller's value.
        /// </summary>
        protected override bool OnUpdate(Role t)
        {
            var session = GetSession();
            var existingRole = FindDuplicate(t.Id, t.Name);
            if (existingRole != null)
            {
                throw new ServiceException("Duplicate Role Name", ServiceExceptionCode.DuplicateRole);
            }

            var dbRole = session.Get<Role>(t.Id);

            if (dbRole.IsSystemRole)
            {
                throw new SecurityException("Can not modify a system role.");
            }

            dbRole.Name = t.Name;
            dbRole.Description = t.Description;
            dbRole.Enabled = t.Enabled;
            dbRole.HasAllApps = t.HasAllApps;

            // ToList snapshots the actions before each is removed, so removal does not change the
            // collection being iterated. The caller's actions are then re-added as session-loaded
            // instances by Id.
            dbRole.Actions.ToList().ForEach(dbRole.RemoveAction);
            t.Actions.ForEach(a => dbRole.AddAction(session.Load<Action>(a.Id)));
            // Expands implied actions right after the new action set is in place, before apps are
            // replaced and licence limits checked.
            ApplyTransitiveClosureOfImpliedActions(dbRole, session);

            dbRole.Apps.ToList().ForEach(dbRole.RemoveApp);
            t.Apps.ForEach(a => dbRole.AddApp(session.Load<App>(a.Id)));
            CheckLicenseLimits(dbRole);

            // Returns true on every path that does not throw.
            return true;
        }

        /// <summary>
        /// Blocks any change on a system role by reading the stored row first, then hands off to
        /// the base implementation.
        /// </summary>
        public override Role ChangeAction(Guid id, Role domainModel, Action<Role, Role> changeAction)
        {
            var role = GetSession().Get<Role>(id);
            if (role.IsSystemRole)
            {
                throw new SecurityException("Can not modify a system role.");
            }
            return base.ChangeAction(id, domainModel, changeAction);
        }

        private void CheckLicenseLimits(Role dbRole)
        {
            // Counting and comparing happen under one shared lock, so concurrent saves in this
            // process do not check the count at the same time. Only developer roles or roles with
            // all actions trigger the check. Example: with MaxDevelopers = 5 and a current count
            // of 6, the exception reports 5 as the limit.
            lock (_lock) {
                if (dbRole.IsDeveloper || dbRole.HasAllActions)
                {
                    if (_licenseService.GetCurrentDevelopersCount() > _licenseService.MaxDevelopers)
                    {
                        throw new LicenseServiceException("Max Developers limit reached for this license", ServiceExceptionCode.MaxDevelopersExceeded, _licenseService.MaxDevelopers);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing. A system role is refused, and any
        /// other role has its recipients, apps and actions detached before the base class deletes
        /// it.
        /// </summary>
        protected override Role OnDelete(Guid id)
        {
            var session = GetSession();
            var deletedRole = session.Get<Role>(id);
            if (deletedRole == null)
                return null;
            if (deletedRole.IsSystemRole)
            {
                throw new SecurityException("Can not delete a system role.");
            }

            // Each loop iterates over a ToList snapshot, because removing an item changes the live
            // collection.
            foreach (var recipient in deletedRole.Recipients.ToList())
            {
                deletedRole.RemoveRecipient(recipient);
            }

            foreach (var app in deletedRole.Apps.ToList())
            {
                deletedRole.RemoveApp(app);
            }

            foreach (var action in deletedRole.Actions.ToList())
            {
                deletedRole.RemoveAction(action);
            }

            return base.OnDelete(id);
        }

        /// <summary>
        /// Adds, one level per pass, every implied action the role lacks, then calls itself again
        /// while the last pass added anything. Example: Report.Import adds Report.Create and
        /// Filter.Create, the next pass adds their Edit and App.View, and a later pass adds the
        /// View actions.
        /// </summary>
        private bool ApplyTransitiveClosureOfImpliedActions(Role role, NHibernate.ISession session)
        {
            //just to make it more clear, iterating more than once in pratice means that a chain of implied actions is at least 2
            bool returnValue = false;
            // Actions found are collected here and added only after the loop, because adding to
            // role.Actions while enumerating it would modify the collection being iterated.
            List<Model.Action> listOfActionsToAdd = new List<Model.Action>();
            foreach (Model.Action currentAction in role.Actions)
            {
                var currentActionTuple = new Tuple<ActionSection, ActionName>(currentAction.Section, currentAction.Name);
                if (impliedActions.ContainsKey(currentActionTuple))
                {
                    var impliedActionList = impliedActions[currentActionTuple];
                    foreach (var tupleToAdd in impliedActionList)
                    {
                        // A target the role already holds is skipped, matched on section and name.
                        // This is what makes a pass add nothing once the set is closed, ending the
                        // recursion.
                        if (!role.Actions.Any(a => a.Section.Equals(tupleToAdd.Item1) && a.Name.Equals(tupleToAdd.Item2)))
                        {
                            var toAdd = tupleToAdd;
                            // Looks up the single stored Action row for the implied (section,
                            // name) pair, so the role gets the persistent entity.
                            Action impliedAction = session.QueryOver<Action>()
                                .Where(a => a.Section == toAdd.Item1 && a.Name == toAdd.Item2).SingleOrDefault();
                            listOfActionsToAdd.Add(impliedAction);
                            returnValue = true;
                        }
                    }
                }
            }
            listOfActionsToAdd.ForEach(role.AddAction);

            // The && short-circuits, so the recursion stops on the first pass that adds nothing
            // and the final result is false.
            return returnValue && ApplyTransitiveClosureOfImpliedActions(role, session);
        }

        /// <summary>
        /// Tries "Copy of X", then "Copy #2 of X", "Copy #3 of X" and so on until a name has no
        /// matching row. Example: for role "Sales", when "Copy of Sales" exists and "Copy #2 of
        /// Sales" does not, the result is "Copy #2 of Sales".
        /// </summary>
        private string FindNameForClonedRole(Role role, NHibernate.ISession session)
        {
            string newName = "";
            bool nameExists = true;
            int i = 1;
            while (nameExists)
            {
                if (i == 1)
                {
                    // TrimStart drops leading whitespace from the source name, so " Sales" yields
                    // "Copy of Sales".
                    newName = $"Copy of {role.Name.TrimStart()}";
                } else
                {
                    newName = $"Copy #{i} of {role.Name.TrimStart()}";
                }
                // Each candidate name costs one row-count query; the loop ends at the first
                // candidate whose count is zero.
                nameExists = session.QueryOver<Role>().Where(r => r.Name == newName).ToRowCountQuery().FutureValue<int>().Value > 0;
                i++;
            }

            return newName;
        }

        /// <summary>
        /// Finds a role with the same name but a different Id, so a role keeps its own name on
        /// update without being reported as a duplicate; no match gives null.
        /// </summary>
        private Role FindDuplicate(Guid id, string name)
        {
            NHibernate.ISession session = GetSession();

            var existingRole = session.QueryOver<Role>()
                    .Where(r => r.Name == name)
                    .Where(r => r.Id != id);

            return existingRole.SingleOrDefault();
        }
    }
}
