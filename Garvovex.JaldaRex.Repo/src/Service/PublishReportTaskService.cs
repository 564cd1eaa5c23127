/*
 * Stores, updates and queries publish-report tasks on top of the generic CRUD base class. Each
 * write path loads the persisted task from the current session, checks the caller's permission on
 * the task's app, and then copies values from the incoming task onto the persisted one, leaving
 * persistence to the session. Whenever a task's Enabled flag changes, UpdateTriggers recomputes
 * the next run of that task's enabled time-based triggers. SMTP sender and copy addresses are
 * resolved through the email service, so destinations refer to stored address entities rather than
 * to the incoming objects. The factory methods return child services for one task id that share
 * this service's session manager and, unless skipped, a permission filter.
 */
using System;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service.PermissionFilters;
using Garvovex.JaldaRex.Repo.Utils;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using NodaTime;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Util;

namespace Garvovex.JaldaRex.Repo.Service
{
	/// <summary>
	/// PublishReportTaskService
	/// </summary>
	public class PublishReportTaskService : BaseCrudService<PublishReportTask>, IPublishReportTaskService
	{
		/// <summary>
		/// Delegate signature that creates an instance from only a permission filter; the other
		/// constructor arguments are not part of it.
		/// </summary>
		public delegate PublishReportTaskService Factory(ICrudPermissionFilter<PublishReportTask> permissionFilter);

		private readonly IAuthorizationService          _authorizationService;
		private readonly IEmailService                  _emailService;
        private readonly QueryUtils                     _queryUtils;
		/// <summary>
		/// The same filter is given to the base class; it is also passed to most child services,
		/// and OnDelete checks it for null to decide whether to run the delete permission check.
		/// </summary>
		private readonly ICrudPermissionFilter<PublishReportTask> _taskPermissionFilter;
		/// <summary>
		/// Built in the constructor rather than injected, and used only by GetTriggerService.
		/// </summary>
		private readonly TimeBasedTriggerPermissionFilter<PublishReportTask> _triggerPermissionFilter;
        private readonly IDateTimeZoneProvider          _tzProvider;
        private IHubService                             _hubService;

		private NPLog _log = NPLogManager.GetLogger(typeof(PublishReportTaskService));

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionManager"></param>
        /// <param name="authenticationService" ></param>
        /// <param name="authorizationService" ></param>
        /// <param name="queryUtils"></param>
        /// <param name="tzProvider"></param>
        /// <param name="emailService"></param>
        /// <param name="permissionFilter"></param>
        /// <param name="hubService"></param>
        public PublishReportTaskService(ISessionManager sessionManager, IAuthenticationService authenticationService, IAuthorizationService authorizationService, QueryUtils queryUtils, IDateTimeZoneProvider tzProvider, IEmailService emailService, ICrudPermissionFilter<PublishReportTask> permissionFilter, IHubService hubService)
			: base(sessionManager, queryUtils, permissionFilter)
		{
			_authorizationService = authorizationService;
			_taskPermissionFilter = permissionFilter;
            _hubService = hubService;

            _queryUtils           = queryUtils;
            _tzProvider           = tzProvider;
            _emailService         = emailService;

            // The trigger filter wraps an app-task filter for the publish-report section, so it
            // does not depend on the permissionFilter argument.
            var taskPermissionFilter = new AppTaskPermissionFilter<PublishReportTask>(authenticationService, authorizationService, ActionSection.PublishReportTask);
            _triggerPermissionFilter = new TimeBasedTriggerPermissionFilter<PublishReportTask>(sessionManager, taskPermissionFilter);
        }
        /// <summary>
        /// Get the total amount of existing tasks
        /// </summary>
        /// <returns></returns>
        public int GetTasksCount()
        {
            var session = GetSession();
            return session.Query<PublishReportTask>().Count();
        }

		/// <summary>
		/// Get all enabled tasks
		/// </summary>
		/// <returns></returns>
		public IList<PublishReportTask> GetAllEnabledPublishReportsTasks()
		{
			var session = GetSession();
			return session.Query<PublishReportTask>()
                .Where(t => t.Enabled)
                .ToList();
		}

		public string GetTaskType(Guid taskId)
		{
			var session = GetSession();
			var task = session.Load<PublishReportTask>(taskId);
			// Returns the full name of the loaded object's runtime type.
			return task.GetType().ToString();
		}

		public override PublishReportTask Create(PublishReportTask t)
		{
			var session = GetSession();
			// Loading the App by id and assigning it below makes the saved task refer to the
			// session's App instead of the incoming object, and gives the permission check an id
			// to work with.
			var app = session.Load<App>(t.App.Id);
			this._authorizationService.CheckAppPermission(app.Id, ActionSection.PublishReportTask, ActionName.Create);
			
			t.App = app;
			
			var wd = t.GetWebDestination();
			if (wd != null)
			{
				// Missing retention values default to 1. For example, null days and 7 reports
				// become 1 day and 7 reports.
				wd.KeepPreviousNDays    = wd.KeepPreviousNDays    ?? 1;
				wd.KeepPreviousNReports = wd.KeepPreviousNReports ?? 1;
				t.SetWebDestination(wd);
			}
			
			var smtp = t.GetSmtpDestination();
			// If the task has no SMTP destination, an empty one is added, so every task saved here
			// has one.
			if (smtp == null)
			{
				t.AddDestination(new SmtpDestination());
			}

			session.Save(t);
			return t;
		}

        /// <summary>
        /// Rebuilds the task's destinations from the incoming task. It first unlinks recipients
        /// from folder and hub destinations, then merges and swaps in the new destinations, and
        /// finally relinks recipients by folder or hub id. Every incoming recipient must already
        /// exist on the stored task, or First throws.
        /// </summary>
        public bool UpdateDestinations(PublishReportTask t)
        {
            var session = GetSession();
            var dbTask = session.Get<PublishReportTask>(t.Id);

            this._authorizationService.CheckAppPermission(dbTask.App.Id, ActionSection.PublishReportTask, ActionName.Edit);

            // Recipient links are cleared before the destinations are replaced, so no recipient
            // still points at a destination that is about to be removed. The ToList copies let the
            // collections change while they are being iterated.
            foreach (var recipient in dbTask.Recipients.ToList())
            {
                foreach (var folder in recipient.ActiveFolderDestinations.ToList())
                {
                    recipient.RemoveFolderDestination(folder);
                }
                foreach (var hub in recipient.ActiveHubDestinations.ToList())
                {
                    recipient.RemoveHubDestination(hub);
                }
            }

			var dst = new List<Destination>();
            foreach (var destination in t.Destinations.ToList()) {
                if (destination != null) {
                    destination.PublishReportTask = dbTask;
                    if (destination is SmtpDestination) {
                        var smtpDst = (SmtpDestination) destination;
                        if (smtpDst.From != null) {
                            // Uses FindByEmail rather than FindByEmailOrNew, so addresses are only
                            // looked up here and not created.
                            smtpDst.From = _emailService.FindByEmail(smtpDst.From.Email);
                        }

                        // The entries are copied before Clear because the lambda refills that same
                        // collection with the resolved addresses.
                        var toCcTmp = smtpDst.ToCc.ToList();
                        smtpDst.ToCc.Clear();
                        toCcTmp.ForEach(e => smtpDst.ToCc.Add(_emailService.FindByEmail(e.Email)));

                        var toBccTmp = smtpDst.ToBcc.ToList();
                        smtpDst.ToBcc.Clear();
                        toBccTmp.ForEach(e => smtpDst.ToBcc.Add(_emailService.FindByEmail(e.Email)));
                    }
                    // Merge returns the session's persistent instance, and that instance is what
                    // gets attached to the task.
                    var newDest = session.Merge(destination);
					dst.Add(newDest);
                }
            }

			// The snapshot lets RemoveDestination change the collection while it is being walked.
			dbTask.Destinations.ToList().ForEach(dbTask.RemoveDestination);
			
			dst.ForEach(dbTask.AddDestination);

            // When the incoming task has no recipients, the unlinking above stands, so every
            // stored recipient ends with no folder or hub destinations.
            if (t.Recipients.Count > 0)
            {
                t.Recipients.ForEach(recipient =>
                {
                    var dbRecipient = dbTask.Recipients.First(r => r.Id == recipient.Id);
                    dbRecipient.SmtpDestinationActive = recipient.SmtpDestinationActive;
                    dbRecipient.WebDestinationActive  = recipient.WebDestinationActive;

                    var folders = recipient.ActiveFolderDestinations.ToList();
                    dbRecipient.ActiveFolderDestinations.Clear();
                    foreach (var folder in folders)
                    {
                        // Links are matched by folder id against the task's new destinations. A
                        // recipient linked to folders A and B, where only A is still a
                        // destination, ends up linked to A alone.
                        var f = dbTask.GetFolderDestinations().FirstOrDefault(d => d.Folder.Id == folder.Folder.Id);
                        if (f != null)
                        {
                            dbRecipient.AddFolderDestination(f);
                        }
                    }

                    var hubs = recipient.ActiveHubDestinations.ToList();
                    dbRecipient.ActiveHubDestinations.Clear();
                    foreach (var hub in hubs)
                    {
                        var h = dbTask.GetHubDestinations().FirstOrDefault(d => d.Hub.Id == hub.Hub.Id);
                        if (h != null)
                        {
                            dbRecipient.AddHubDestination(h);
                        }
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// Copies the email settings from the incoming SMTP destination onto the stored one,
        /// creating a stored destination if none exists. Unlike UpdateDestinations, unknown
        /// addresses are created through FindByEmailOrNew.
        /// </summary>
        public bool UpdateEmailMessage(PublishReportTask t)
        {
            var session = GetSession();
            var dbTask = session.Get<PublishReportTask>(t.Id);
            _authorizationService.CheckAppPermission(dbTask.App.Id, ActionSection.PublishReportTask, ActionName.Edit);

            var smtpDest =  dbTask.GetSmtpDestination() ?? new SmtpDestination();

            var dstSmtp = t.GetSmtpDestination();
            smtpDest.Subject = dstSmtp.Subject;
            smtpDest.Body = dstSmtp.Body;
            smtpDest.IsBodyHtml = dstSmtp.IsBodyHtml;
            smtpDest.Attachments = dstSmtp.Attachments;

            // If the incoming destination has no sender, the stored sender is cleared instead of
            // being kept.
            EmailAddress from = null;
            if (dstSmtp.From != null)
            {
                from = _emailService.FindByEmailOrNew(dstSmtp.From.Email);
            }
            smtpDest.From = from;

            var emails = dstSmtp.ToCc.ToList();
            smtpDest.ToCc.Clear();

            if (emails.IsNotEmpty())
            {
                emails.ForEach(v => smtpDest.ToCc.Add(_emailService.FindByEmailOrNew(v.Email)));
            }


            emails = dstSmtp.ToBcc.ToList();
            smtpDest.ToBcc.Clear();

            if (emails.IsNotEmpty())
            {
                emails.ForEach(v => smtpDest.ToBcc.Add(_emailService.FindByEmailOrNew(v.Email)));
            }

            dbTask.AddDestination(smtpDest);

            // Only IsEmailAttachment is copied for each report. An incoming report id that is not
            // on the stored task makes First throw.
            t.Reports?.ForEach(v =>
            {
                var report = dbTask.Reports.First(r => r.Id == v.Id);
                report.IsEmailAttachment = v.IsEmailAttachment;
            });

            return true;
        }

        /// <summary>
        /// Sets NextRun on each trigger of this task that is enabled and whose app is enabled,
        /// using the first run after the current UTC time. The task's own Enabled flag is not part
        /// of the filter, and other triggers are left unchanged.
        /// </summary>
        public bool UpdateTriggers(PublishReportTask t)
        {
            var session = GetSession();
            var dbTask = session.Load<PublishReportTask>(t.Id);
            var triggers = session.Query<TimeBasedTrigger>()
                .Where(tr => tr.Task.Id == dbTask.Id && tr.Enabled && dbTask.App.Enabled)
                .ToList();
            triggers.ForEach(tr => tr.NextRun = tr.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow));
            return true;
        }

        /// <summary>
        /// Repository factory with filter for permissions
        /// </summary>
        /// <param name="taskId">the index</param>
        /// <param name="skipPermissionFilter"></param>
        /// <returns></returns>
        public IPublishReportTaskReportService GetReportService(Guid taskId, bool skipPermissionFilter = false)
		{
			// Passing true gives the child service a null filter.
			var permissionFilter = skipPermissionFilter ? null : _taskPermissionFilter;
			return new PublishReportTaskReportService(GetSessionManager(), QueryUtils, taskId, permissionFilter);
		}

        /// <summary>
        /// Repository factory with filter for permissions
        /// </summary>
        /// <param name="taskId">the index</param>
        /// <param name="skipPermissionFilter"></param>
        /// <returns></returns>
        public IPublishReportTaskConditionService GetConditionService(Guid taskId, bool skipPermissionFilter = false)
		{
			var permissionFilter = skipPermissionFilter ? null : _taskPermissionFilter;
			return new PublishReportTaskConditionService(GetSessionManager(), QueryUtils, taskId, permissionFilter);
		}

		/// <summary>
		/// Repository factory with filter for permissions
		/// </summary>
		/// <param name="taskId">the index</param>
		/// <returns></returns>
		public IPublishReportTaskRecipientService GetRecipientService(Guid taskId)
		{
			// Unlike the other task-scoped factories, this one offers no way to skip the filter.
			return new PublishReportTaskRecipientService(GetSessionManager(), QueryUtils, taskId, _taskPermissionFilter);
		}

        /// <summary>
        /// Repository factory with filter for permissions
        /// </summary>
        /// <param name="taskId">the index</param>
        /// <param name="skipPermissionFilter"></param>
        /// <returns></returns>
        public ITimeBasedTriggerService GetTriggerService(Guid taskId, bool skipPermissionFilter = false)
        {
            // Trigger services get the trigger filter built in the constructor, not the task
            // filter.
            var permissionFilter = skipPermissionFilter ? null : _triggerPermissionFilter;
            return new TimeBasedTriggerService<PublishReportTask>(GetSessionManager(), _queryUtils, _tzProvider, taskId, permissionFilter);
        }

        /// <summary>
        /// Repository factory
        /// </summary>
        /// <param name="taskId">the index</param>
        /// <returns></returns>
		public IPublishReportTaskAvailableReportService GetAvailableReportService(Guid taskId)
		{
			// Created without a permission filter.
			return new PublishReportTaskAvailableReportService(GetSessionManager(), QueryUtils, taskId);
		}

        /// <summary>
        /// Repository factory
        /// </summary>
        /// <param name="taskId">the index</param>
        /// <returns></returns>
        public IPublishReportTaskAvailableConditionService GetAvailableConditionService(Guid taskId)
        {
            return new PublishReportTaskAvailableConditionService(GetSessionManager(), QueryUtils, taskId);
        }

		/// <summary>
		/// Repository factory with filter for permissions
		/// </summary>
		/// <param name="taskId">the index</param>
		/// <returns></returns>
		public IPublishReportTaskAvailableFolderService GetAvailableFolderService(Guid taskId)
		{
			// Receives the task filter before the task id, an argument order different from the
			// other factories.
			return new PublishReportTaskAvailableFolderService(GetSessionManager(), QueryUtils, _taskPermissionFilter, taskId);
		}

		/// <summary>
		/// Repository factory
		/// </summary>
		/// <param name="taskId">the index</param>
		/// <param name="taskRecipientId"></param>
		/// <returns></returns>
		public IPublishReportTaskAvailableRecipientService GetAvailableRecipientService(Guid taskId, Guid? taskRecipientId)
		{
			return new PublishReportTaskAvailableRecipientService(GetSessionManager(), QueryUtils, taskId, taskRecipientId);
		}

		/// <summary>
		/// Lists the running publish executions as one page. A row is a top-level execution of a
		/// fixed task type that has at least one child execution that is Running, Enqueued or
		/// Assigned. A top-level execution whose children are all finished is left out, whatever
		/// its own status.
		/// </summary>
		public DataPage<PublishReportTaskExecution> GetDataPageRunningTasks(int page = 0, int pageSize = 50, IList<KeyValuePair<string, bool>> sorting = null, QueryFilter[] filters = null)
		{
		    var session = GetSession();

            // The aliases stay null. They are only read inside expression lambdas, where
            // NHibernate uses them to name the joined entities.
            Model.TaskExecution taskAlias = null;
            PublishReportTaskExecution prtAlias = null;

		    // The subquery yields the parent ids of all active executions. Matching the top-level
		    // execution's Id against it selects parents that have active children.
		    var distinctTaskExecutionsList = NHibernate.Criterion.QueryOver.Of<TaskExecution>().Where(c =>

		        ((c.Status == TaskExecution.TaskExecutionStatus.Running) || (c.Status == TaskExecution.TaskExecutionStatus.Enqueued) || (c.Status == TaskExecution.TaskExecutionStatus.Assigned))
            ).Select(c => c.Parent.Id);
		    
            var tasksQuery = session.QueryOver<PublishReportTask>()
                    .JoinAlias(pt => pt.TaskExecutions, () => taskAlias)
                    .Where(() => taskAlias.Parent == null)
                    
                    .And(() => taskAlias.TaskType == "Garvovex.JaldaRex.Task.PublishReportsEngineTask")            
                    .WithSubquery.WhereProperty(() => taskAlias.Id)
                    .In<TaskExecution>(distinctTaskExecutionsList)
                    
                    .SelectList(ats => ats
                                    .Select(() => taskAlias.Id)       .WithAlias(() => prtAlias.Id)
                                    .Select(e => e.Description)       .WithAlias(() => prtAlias.Description)
                                    .Select(e => e.LastExecution)     .WithAlias(() => prtAlias.LastExecution)
                                    .Select(e => e.LastExecutionStatus).WithAlias(() => prtAlias.LastExecutionStatus)
                                    .Select(() => taskAlias.Status)   .WithAlias(() => prtAlias.Status)
                                    .Select(e => e.Name)              .WithAlias(() => prtAlias.Name)
                                    .Select(e => e.Owner)             .WithAlias(() => prtAlias.Owner)
                                    .Select(() => taskAlias.Progress) .WithAlias(() => prtAlias.Progress)
                    )
                    .TransformUsing(Transformers.AliasToBean<PublishReportTaskExecution>());


            // Sorting, filtering and paging are applied by QueryUtils on top of the projected
            // query.
            var result = QueryUtils.GetDataPage<PublishReportTaskExecution, PublishReportTask, PublishReportTask>(tasksQuery, page, pageSize, sorting, filters);

		    return result;
         }

        protected override bool OnUpdate(PublishReportTask t)
        {
            var session = GetSession();
            var entity = session.Query<PublishReportTask>().First(a => a.Id == t.Id);
            var app = session.Load<App>(t.App.Id);
            this._authorizationService.CheckAppPermission(app.Id, ActionSection.PublishReportTask, ActionName.Edit);
            
            // Compared before Enabled is overwritten, so the trigger update below only runs when
            // the flag actually changes.
            var enabledChange = entity.Enabled != t.Enabled;
            entity.App = app;
            entity.Name = t.Name;
            entity.Description = t.Description;
            entity.Enabled = t.Enabled;
            entity.Filters.Clear();
            // Flushing writes the removal of the old filters to the database before the new
            // filters are added.
            session.Flush();
            t.Filters.ForEach(entity.Filters.Add);

            var dstWeb = entity.GetWebDestination();
            var dstNewWeb = t.GetWebDestination();
            // Re-sharing is needed when a web destination is newly added, or when either retention
            // value changes. For example, changing from 1 day/1 report to 1 day/3 reports gives
            // true. If the incoming task has no web destination, the stored one is kept and the
            // result is false.
            var reSharePublishedContent = dstWeb == null && dstNewWeb != null;
            if (dstWeb != null && dstNewWeb != null)
            {
                reSharePublishedContent = !(dstWeb.KeepPreviousNDays == dstNewWeb.KeepPreviousNDays && dstWeb.KeepPreviousNReports == dstNewWeb.KeepPreviousNReports);

                // Only the two retention values are copied onto the stored web destination.
                dstWeb.KeepPreviousNDays    = dstNewWeb.KeepPreviousNDays;
                dstWeb.KeepPreviousNReports = dstNewWeb.KeepPreviousNReports;
            }

            session.Update(entity);

            if (enabledChange)
            {
                UpdateTriggers(entity);
            }

            if (reSharePublishedContent)
            {
                // A failure to update hub metadata is logged and not rethrown, so the rest of the
                // update still stands and the method returns true.
                try
                {
                    _hubService.UpdateSharedContentMetadata(entity);
                }
                catch (Exception e)
                {
                    _log.Error($"Cannot update hub metadata for task {t.Id}. Cleanup of published reports may not respect current settings", e);
                }
            }
            
            return true;
        }

		protected override PublishReportTask OnDelete(Guid id)
		{            
			var session = GetSession();
            var task = session.Load<PublishReportTask>(id);
			// The app permission check runs only when the service was built with a task filter.
			if (this._taskPermissionFilter != null)
			{
				this._authorizationService.CheckAppPermission(
					task.App.Id,
					ActionSection.PublishReportTask,
					ActionName.Delete);
			}
			// The SMTP destination's sender and copy lists are dropped before the base delete, so
			// the deleted task no longer refers to those address entities.
			var dst = task.GetSmtpDestination();
			if (dst != null)
			{
				dst.From = null;
				dst.ToCc = new List<EmailAddress>();
				dst.ToBcc = new List<EmailAddress>();
			}

			return base.OnDelete(id);
		}

		public override PublishReportTask ChangeAction(
			Guid id,
			PublishReportTask t,
			Action<PublishReportTask,PublishReportTask> changeAction)
		{
			var session = GetSession();
            var oldTask = session.Load<PublishReportTask>(id);
            // Captured before the base class applies the change, so the comparison below sees the
            // old and new values.
            var wasEnabled = oldTask.Enabled;
            
            var newTask =  base.ChangeAction(id, t, changeAction);

			if (wasEnabled != newTask.Enabled)
			{
                // Receives the task loaded above, which UpdateTriggers uses only for its id.
                UpdateTriggers(oldTask);
			}

			return newTask;
		}

		/// <summary>
		/// Returns false for a null id array and true for an empty one. Each id is
		/// permission-checked right before its own change is applied, and triggers are recomputed
		/// only for tasks whose Enabled flag changed.
		/// </summary>
		public override bool ChangeActionMany(Guid[] ids, Action<PublishReportTask> changeAction)
		{
			if (ids == null)
			{
				return false;
			}
			foreach (var id in ids)
			{
				var session = GetSession();
				var p = session.Load<PublishReportTask>(id);
                var wasEnabled = p.Enabled;
				this._authorizationService.CheckAppPermission(p.App.Id, ActionSection.PublishReportTask, ActionName.Edit);
				changeAction(p);

                if (wasEnabled != p.Enabled)
                {
                    UpdateTriggers(p);
                }
			}
			return true;
		}
	}
}
