/*
 * Treats a subscription as a publish report task that holds one report and one time-based trigger,
 * and maps between the two. Create builds and saves a task owned by the current user, with web and
 * SMTP destinations and the user as an enabled recipient, then adds the trigger through the task
 * service's trigger service. Get returns a task only when the current user is among its
 * recipients, in person or through a group. Update and delete first check Subscribe permission on
 * the task's app, then require that the current user owns the task.
 */
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Utils;
using System;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Service
{
	public class SubscriptionService : BaseCrudService<Subscription>, ISubscriptionService
	{
		private readonly IAuthenticationService _authenticationService;
		private readonly IAuthorizationService _authorizationService;
		private readonly IPublishReportTaskService _publishReportTaskService;

		public SubscriptionService(
			ISessionManager sessionManager,
			QueryUtils queryUtils,
			IAuthenticationService authenticationService,
			IAuthorizationService authorizationService,
			PublishReportTaskService.Factory taskServiceFactory) :
				base(sessionManager, queryUtils)
		{
			_authenticationService = authenticationService;
			_authorizationService = authorizationService;
			// Task service obtained from the factory with a null argument; its report and trigger
			// services, scoped by task id, do the per-task work.
			_publishReportTaskService = taskServiceFactory(null);
		}

		public override Subscription Create(Subscription s)
		{
			var session = GetSession();

			var report = session.Get<Report>(s.TaskReport.Report.Id);
			// Permission is checked against the report's app before the task is changed or saved.
			_authorizationService.CheckAppPermission(report.App.Id, ActionSection.Report, ActionName.Subscribe);

			var app = session.Get<App>(report.App.Id);
			var user = session.Load<User>(_authenticationService.GetCurrentUser().Id);

			var task = s.Task;
			task.Owner = user;
			task.App = app;
			task.AddDestination(new WebDestination());
			task.AddDestination(new SmtpDestination());
			task.AddRecipient(new PublishReportTaskRecipient() { Recipient = user, Enabled = true, WebDestinationActive = true });

			var relation = s.TaskReport;
			relation.Report = report;
			relation.Title = report.Title;
			// The attached report starts with the default advanced settings and the report's own
			// title, whatever the request carried.
			relation.AdvancedSettings = RepoAdvancedSettingsUtils.GetJsonForDefaultAdvancedSettings();
            
			task.AddReport(relation);

			session.Save(task);

			//we have to save the task before creating the trigger, because the trigger
			//has a next execution date that depends on the task id
			s.TaskTrigger.Name = s.TaskTrigger.Name ?? "Trigger for " + s.Task.Name;
			var triggerService = _publishReportTaskService.GetTriggerService(task.Id, true);
			triggerService.Create(s.TaskTrigger);

			s.Task = task;
			// Owner was just set to the user loaded by the current user's id, so IsOwner comes out
			// true here.
			s.IsOwner = ((task.Owner != null) && (_authenticationService.GetCurrentUser().Id == task.Owner.Id));
			return s;
		}

		public override Subscription Get(Guid id)
		{
			var session = GetSession();
			var userId = _authenticationService.GetCurrentUserId();

			Recipient recipientAlias = null;

			var userGroupsSubquery = QueryOver.Of<UserGroup>()
				.Where(g => g.Id == recipientAlias.Id)
				.JoinQueryOver<User>(u => u.Users)
				.Where(u => u.Id == userId)
				.Select(g => g.Id);

			var usersPerTaskSubquery = QueryOver.Of(() => recipientAlias)
				.Where(Restrictions.Disjunction()
					.Add(Restrictions.Where(() => recipientAlias.Id == userId))
					.Add(Subqueries.WhereExists(userGroupsSubquery)))
				.Select(pu => pu.Id);

			PublishReportTaskRecipient prtAlias = null;
			Recipient recAlias = null;

			var task = session.QueryOver<PublishReportTask>()
						 .Where(t => t.Id == id)
						 .JoinAlias(t => t.Recipients, () => prtAlias)
						 .JoinAlias(() => prtAlias.Recipient, () => recAlias)
						 .WithSubquery.WhereProperty(() => recAlias.Id).In(usersPerTaskSubquery)
						 .SingleOrDefault();
			// Null covers both a missing task and a task the current user does not receive.
			if (task == null)
			{
				return null;
			}
			// Only the first report and the first time-based trigger are mapped; any further ones
			// on the task are not returned.
			var subscription = new Subscription()
			{
				Task = task,
				TaskReport = task.Reports.FirstOrDefault(),
				TaskTrigger = task.TimeBasedTriggers.FirstOrDefault(),
				IsOwner = ((task.Owner != null) && (_authenticationService.GetCurrentUser().Id == task.Owner.Id))
			};

			return subscription;
		}

		protected override bool OnUpdate(Subscription s)
		{
			var session = GetSession();

			//http://stackoverflow.com/questions/34333894/nhibernate-set-is-not-initialized/34392948#34392948
			//Because nested collections, NHibernate cannot produce only the select statements you would expect.
			//We need TO initialize all recipients and Groups inside a session
			var task = session.Query<PublishReportTask>().First(a => a.Id == s.Task.Id);
		    
			_authorizationService.CheckAppPermission(task.App.Id, ActionSection.Report, ActionName.Subscribe);

			// Only the owner may change a subscription; tasks with no owner are rejected too.
			CheckUser(task.Owner);

			// Only name, description and enabled state are copied onto the loaded task; report and
			// trigger changes go through their own services scoped to this task id.
			task.Name = s.Task.Name;
			task.Description = s.Task.Description;
			task.Enabled = s.Task.Enabled;

			var reportService = _publishReportTaskService.GetReportService(s.Task.Id, true);
			reportService.Update(s.TaskReport);

			var triggerService = _publishReportTaskService.GetTriggerService(s.Task.Id, true);
			triggerService.Update(s.TaskTrigger);

			return true;
		}

		protected override Subscription OnDelete(Guid id)
		{
			var task = _publishReportTaskService.Get(id);
			_authorizationService.CheckAppPermission(task.App.Id, ActionSection.Report, ActionName.Subscribe);

			CheckUser(task.Owner);

			var deleted = _publishReportTaskService.Delete(id);

			// The returned subscription carries only the deleted task, with no report or trigger.
			return new Subscription() { Task = deleted };
		}

		/// <summary>
		/// Throws InvalidOperationException, naming the current user's id, when the owner is
		/// missing or is a different user.
		/// </summary>
		private void CheckUser(User taskOwner)
		{
			var user = _authenticationService.GetCurrentUser();
			if ((taskOwner == null) || (taskOwner.Id != user.Id))
			{
				throw new InvalidOperationException(
					$"The logged user with id {user.Id} does not match the task owner.");
			}
		}
	}

}
