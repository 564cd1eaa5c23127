/*
 * Manages tasks that import filters and users, adding trigger handling to the generic CRUD
 * service. OnUpdate, ChangeAction and ChangeActionMany each compare a task's Enabled flag before
 * and after the edit. When the flag changes, every enabled time-based trigger of that task gets
 * NextRun recomputed from the current UTC time. GetTriggerService returns a trigger service bound
 * to one task id, sharing the session manager, time-zone provider and the trigger permission
 * filter built once in the constructor.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using NodaTime;

namespace Garvovex.JaldaRex.Repo.Service
{
	public class ImportTaskService  
	: BaseCrudService<ImportFiltersAndRecipientsTask>, IImportTaskService 
	{
		private readonly QueryUtils                 _queryUtils;
		private readonly TimeBasedTriggerPermissionFilter<ImportFiltersAndRecipientsTask> _triggerPermissionFilter;
		private readonly IDateTimeZoneProvider _tzProvider;
		
		public ImportTaskService(ISessionManager sessionManager, IAuthenticationService authenticationService, IAuthorizationService authorizationService,
		                      QueryUtils queryUtils, IDateTimeZoneProvider tzProvider,
		                      ICrudPermissionFilter<ImportFiltersAndRecipientsTask> crudPermissionFilter)
			:base(sessionManager, queryUtils, crudPermissionFilter)
		{
			_queryUtils = queryUtils;
			_tzProvider = tzProvider;
			// This filter wraps a new ImportTaskPermissionFilter rather than the
			// crudPermissionFilter passed in, and every service from GetTriggerService shares it.
			_triggerPermissionFilter = new TimeBasedTriggerPermissionFilter<ImportFiltersAndRecipientsTask>(sessionManager, new ImportTaskPermissionFilter(authenticationService, authorizationService));
		}

		public override ImportFiltersAndRecipientsTask Create(ImportFiltersAndRecipientsTask t)
		{
			var session = GetSession();
			session.Save(t);
			return t;
		}

		public ITimeBasedTriggerService GetTriggerService(Guid taskId)
		{
			return new TimeBasedTriggerService<ImportFiltersAndRecipientsTask>(GetSessionManager(), _queryUtils, _tzProvider, taskId, _triggerPermissionFilter);
		}

		protected override bool OnUpdate(ImportFiltersAndRecipientsTask t)
		{
			var session = GetSession();

			var task = session.Query<ImportFiltersAndRecipientsTask>().First(a => a.Id == t.Id);
			
			// Read before the assignment below overwrites Enabled; only a change of this flag, not
			// of the other copied fields, leads to the NextRun recomputation further down.
			var enabledChanged = task.Enabled != t.Enabled;
			task.Name = t.Name;
			task.Description = t.Description;
			task.Enabled = t.Enabled;
			task.ImportFilePath = t.ImportFilePath;
				
			task.UserImportCreated = t.UserImportCreated;
			task.UserImportUpdated = t.UserImportUpdated;
			task.UserRemoveNonExistent = t.UserRemoveNonExistent;
			task.UserRemoveNonExistentAssociations = t.UserRemoveNonExistentAssociations;

			task.FilterImportCreated = t.FilterImportCreated;
			task.FilterImportUpdated = t.FilterImportUpdated;
			task.FilterRemoveNonExistent = t.FilterRemoveNonExistent;
			task.FilterRemoveNonExistentFields = t.FilterRemoveNonExistentFields;
            
			session.Update(task);

			if (enabledChanged)
			{
				// Disabled triggers are skipped; each enabled one gets NextRun from
				// ComputeFirstRunAfter with the current UTC time.
				var triggers = session.Query<TimeBasedTrigger>().Where(tr => tr.Task.Id == task.Id && tr.Enabled).ToList();
				triggers.ForEach(tr => tr.NextRun = tr.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow));
			}

			return true;
		}

		protected override ImportFiltersAndRecipientsTask OnDelete(Guid id)
		{
			var session = this.GetSession();

			var entity = session.Get<ImportFiltersAndRecipientsTask>(id);

			// An unknown id returns null before the base delete runs.
			if (entity == null) return null;

			var result = base.OnDelete(id);

			// The ToList snapshot lets RemoveFilterImport alter FilterImports without breaking the
			// loop; detaching happens after the base delete, on the entity fetched before it.
			var toRemoveFilters = entity.FilterImports.ToList();
			foreach (var item in toRemoveFilters)
			{
				entity.RemoveFilterImport(item);
			}

			var toRemoveUsers = entity.UserImports.ToList();
			foreach (var item in toRemoveUsers)
			{
				entity.RemoveUserImport(item);
			}

			return result;
		}

		public override ImportFiltersAndRecipientsTask ChangeAction(Guid id, ImportFiltersAndRecipientsTask t, Action<ImportFiltersAndRecipientsTask, ImportFiltersAndRecipientsTask> changeAction)
		{
			var session = GetSession();

			// Enabled is captured before base.ChangeAction applies changeAction, so the check
			// below compares the stored value with the changed one.
			var dbTask = session.Load<ImportFiltersAndRecipientsTask>(t.Id);
			var enabled = dbTask.Enabled;

			var res = base.ChangeAction(id, t, changeAction);

			if (enabled != res.Enabled)
			{
				var triggers = session.Query<TimeBasedTrigger>().Where(tr => tr.Task.Id == dbTask.Id && tr.Enabled).ToList();
				triggers.ForEach(tr => tr.NextRun = tr.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow));
			}

			return res;
		}

		public override bool ChangeActionMany(Guid[] ids, Action<ImportFiltersAndRecipientsTask> changeAction)
		{
			// A null array returns false, while an empty array returns true with nothing done.
			if (ids == null) return false;

			foreach (var id in ids)
			{
				var session = GetSession();

				var dbTask = session.Load<ImportFiltersAndRecipientsTask>(id);
				var enabled = dbTask.Enabled;

				// The permission check runs for each task before its change is applied.
				CrudPermissionFilter.CheckUpdate(dbTask);
				
				changeAction(dbTask);

				if (enabled != dbTask.Enabled)
				{
					var triggers = session.Query<TimeBasedTrigger>().Where(tr => tr.Task.Id == dbTask.Id && tr.Enabled).ToList();
					triggers.ForEach(tr => tr.NextRun = tr.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow));
				}
			}
			return true;
		}
	}
}
