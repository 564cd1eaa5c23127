/*
 * Keeps Quartz's jobs and triggers in step with the enabled triggers stored in the repository.
 * There is one Quartz job per task, keyed by the task id, and one one-shot Quartz trigger per
 * repository trigger, keyed by the trigger id. Initialize loads every enabled task at start-up,
 * and the ping methods rebuild a single task or trigger after a change, under a shared lock. Each
 * trigger's start time is recomputed from the current UTC time, and a trigger with no next run
 * gets no Quartz trigger. BuildQuartzJob reads the task type and packs a serialized task
 * configuration into the job data.
 */
using System;
using System.Linq;
using Autofac.Core;
using NodaTime;
using log4net;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Util;
using Quartz;
using System.Collections.Generic;
using Quartz.Impl;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.JaldaRex.Repo.Utils;
using Garvovex.JaldaRex.Scheduler.Service;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Scheduler
{
	public class QuartzTriggerService : IQuartzTriggerService, IDisposable
	{
		/// <summary>
		/// Static, so every instance serializes its check-then-delete or check-then-add sequences
		/// on the job keys.
		/// </summary>
		private static readonly object JobKeyLock = new object();
		private readonly IScheduler _quartzScheduler;
		private readonly ISessionManager _sessionMgr;
		private readonly ISchedulerTriggerDao _triggerService;
		private readonly NPLog _log = NPLogManager.GetLogger(typeof(QuartzTriggerService));
		private readonly IDateTimeZoneProvider _tzProvider;
		private readonly Func<string, ConnectionString> _connectionStringFactory;
		private IStringCipher _stringCipher;

		/// <summary>
		/// All six dependencies are required; the first null found throws ArgumentNullException.
		/// </summary>
		public QuartzTriggerService(IScheduler quartzScheduler, ISchedulerTriggerDao triggerService, ISessionManager sessionManager, IDateTimeZoneProvider tzProvider, Func<string, ConnectionString> connectionStringFactory, IStringCipher stringCipher)
		{
			if (quartzScheduler == null) throw new ArgumentNullException(nameof(quartzScheduler));
			if (triggerService == null) throw new ArgumentNullException(nameof(triggerService));
			if (sessionManager == null) throw new ArgumentNullException(nameof(sessionManager));
			if (tzProvider == null) throw new ArgumentNullException(nameof(tzProvider));
			if (connectionStringFactory == null) throw new ArgumentNullException(nameof(connectionStringFactory));
			if (stringCipher == null) throw new ArgumentNullException(nameof(stringCipher));

			_sessionMgr = sessionManager;
			_triggerService = triggerService;
			_quartzScheduler = quartzScheduler;
			_tzProvider = tzProvider;
			_connectionStringFactory = connectionStringFactory;
			_stringCipher = stringCipher;

			_log.Debug("Quartz scheduler started");
		}

		/// <summary>
		/// Rebuilds the task's job from scratch. The existing job, and with it its triggers, is
		/// deleted first because AddTask schedules with replace set to false.
		/// </summary>
		public void PingTask(Guid taskId)
		{
			if (taskId == Guid.Empty) throw new Exception("Task Id not set");

			_log.DebugFormat("Received ping for task {0}", taskId, new NPLoggingContext { TaskId = taskId });

			lock (JobKeyLock)
			{
				var jobKey = new JobKey(taskId.ToString());

				if (_quartzScheduler.CheckExists(jobKey).GetAwaiter().GetResult())
				{
					_quartzScheduler.DeleteJob(jobKey).GetAwaiter().GetResult();
				}

				AddTask(taskId);
			}
		}

		/// <summary>
		/// If the task's job already exists, only this one trigger is added or replaced. Otherwise
		/// the whole task, with all its enabled triggers, is scheduled.
		/// </summary>
		public void PingTrigger(Guid taskId, Guid triggerId)
		{
			_log.DebugFormat("Received ping for trigger {0} of task {1}", triggerId, taskId);

			lock (JobKeyLock)
			{
				var jobKey = new JobKey(taskId.ToString());

				if (_quartzScheduler.CheckExists(jobKey).GetAwaiter().GetResult())
				{
					var job = _quartzScheduler.GetJobDetail(jobKey).GetAwaiter().GetResult();
					AddTrigger(job, triggerId);
				}
				else
				{
					AddTask(taskId);
				}
			}
		}

		/// <summary>
		/// Remove a trigger from Quartz
		/// </summary>
		public void RemoveTrigger(Guid triggerId)
		{
			// The key is the repository trigger id as a string, matching the identity set in
			// BuildQuartzTrigger.
			var triggerKey = new TriggerKey(triggerId.ToString());

			_quartzScheduler.UnscheduleJob(triggerKey).GetAwaiter().GetResult();
		}

		public void Shutdown()
		{
			// Passing true makes Quartz wait for running jobs to complete before returning.
			_quartzScheduler.Shutdown(true).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Add and configure Quartz jobs and triggers for a task
		/// </summary>
		/// <param name="taskId"></param>
		public void AddTask(Guid taskId)
		{
			var quartzJob = BuildQuartzJob(taskId);

			// Scheduling uses replace set to false, so Quartz rejects the call if this job key or
			// a trigger key already exists. PingTask deletes the job first for that reason.
			_sessionMgr.WithSession(() =>
			{
				var quartzTriggers = new HashSet<ITrigger>();

				var taskTriggers = _triggerService.GetEnabledTriggersByTask(taskId);

				foreach (var modelTrigger in taskTriggers)
				{
					// NextRun is recomputed from the current UTC time and written onto the model
					// trigger. A null result leaves that trigger out of the set.
					modelTrigger.NextRun = modelTrigger.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow);
					var quartzTrigger = BuildQuartzTrigger(modelTrigger, quartzJob);

					if (quartzTrigger != null) quartzTriggers.Add(quartzTrigger);
				}

				// Add to quartz
				_quartzScheduler.ScheduleJob(quartzJob, quartzTriggers, false).GetAwaiter().GetResult();
			});
		}

		/// <summary>
		/// Adds a new trigger to a job
		/// </summary>
		private void AddTrigger(IJobDetail quartzJob, Guid triggerId)
		{
			_sessionMgr.WithSession(s =>
			{
				// Load the trigger
				var dbTrigger = s.Get<TimeBasedTrigger>(triggerId);
				dbTrigger.NextRun = dbTrigger.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow);

				var quartzTrigger = BuildQuartzTrigger(dbTrigger, quartzJob);

				// RescheduleJob returns null when no trigger with this key exists yet; the trigger
				// is then scheduled fresh against the job set by ForJob. A trigger with no next
				// run is unscheduled instead.
				if (quartzTrigger != null)
				{
					// Schedule the new trigger into the job
					if (_quartzScheduler.RescheduleJob(quartzTrigger.Key, quartzTrigger).GetAwaiter().GetResult() == null)
					{
						_quartzScheduler.ScheduleJob(quartzTrigger).GetAwaiter().GetResult();
					}
				}
				else
				{
					this.RemoveTrigger(triggerId);
				}
			});
		}

		private ITrigger BuildQuartzTrigger(TimeBasedTrigger modelTrigger, IJobDetail job)
		{
			if (modelTrigger.NextRun == null) return null;

			// No schedule is set, so Quartz builds a simple trigger that fires once at NextRun,
			// converted to local time for StartAt.
			return TriggerBuilder.Create()
				.WithIdentity(modelTrigger.Id.ToString())
				.StartAt(modelTrigger.NextRun.Value.ToLocalTime())
				.ForJob(job)
				.Build();
		}

		private IJobDetail BuildQuartzJob(Guid taskId)
		{
			if (taskId == Guid.Empty) throw new Exception("No TaskId is defined");

			// Choose implementation for each type of task
			string taskDbName = _sessionMgr.WithStatelessSession(session =>
			{
				// A stateless session reads only the task type name. A missing task yields null,
				// which leads to the exception below.
				var task = session.Get<Repo.Model.Task>(taskId);
				if (task == null) return null;
				return task.TaskType;
			});

			if (taskDbName == null) throw new Exception($"Cannot identify task type for task id {taskId}");

			TaskIdConfig taskConfig = null;
			// The type name is matched as an exact string. Only the connection cache task gets
			// extra configuration; every other type carries just its id.
			switch (taskDbName)
			{
				case "Garvovex.JaldaRex.Task.GenerateConnectionCacheEngineTask":
					_sessionMgr.WithSession(session =>
					{
						var generateConnectionTask = session.Load<GenerateConnectionCacheTask>(taskId);
						var connection = generateConnectionTask.Connection;

						if (connection == null) throw new Exception($"Cannot load data connection for reload task with id {taskId} for triggered execution");

						var connectionCs = _connectionStringFactory.Invoke(connection.ConnectionString);
						// The cast yields null for other connection string kinds, so Username and
						// Password are then left null.
						var qvConnCs = connectionCs as Engine.Navigator.IxroRa.IxroRaConnectionString;

						// The connection is written as an NSQ file into memory, and its bytes are
						// embedded in the config.
						var ms = new System.IO.MemoryStream();
						var nsqFile = new NsqFileBuilder(_stringCipher, _connectionStringFactory);
						nsqFile.Add(connection);
						nsqFile.Write(ms);
						ms.Seek(0, System.IO.SeekOrigin.Begin);

						taskConfig = new GenerateConnectionCacheTaskConfig
						{
							TaskId = taskId,
							ConnectionId = connection.Id,
							Nsq = ms.ToArray(),
							Username = qvConnCs?.Username,
							Password = qvConnCs?.Password
						};

						return true;
					});
					break;

				default:
					taskConfig = new TaskIdConfig
					{
						TaskId = taskId
					};
					break;
			}

			if (taskConfig == null) throw new Exception($"Cannot configure task with id {taskId} for triggered execution");

			// The job key is the task id string, the same key PingTask and PingTrigger look up.
			// SerializeObject writes the runtime type's properties, so the connection cache
			// fields, including Nsq as base64, are kept.
			var job = JobBuilder.Create<EnqueueTaskQuartzJob>()
				.WithIdentity(taskConfig.TaskId.ToString())
				.UsingJobData("TaskId", taskConfig.TaskId.ToString())
				.UsingJobData("TaskConfig", JsonConvert.SerializeObject(taskConfig))
				.UsingJobData("TaskDbName", taskDbName)
				.Build();

			return job;
		}

		public void RemoveTask(Guid taskId)
		{
			// Only triggers still enabled in the repository are unscheduled. The job entry itself
			// is left in Quartz.
			_triggerService.GetEnabledTriggersByTask(taskId).ForEach(t => RemoveTrigger(t.Id));
		}

		/// <summary>
		/// <para>
		///     Initialize all jobs and triggers of the true Quartz module with the last configuration of the JaldaRex repository.
		///     This method is useful when the service is starting and the Quartz component is empty
		/// </para>
		/// <para>This method should not be called anywhere else</para>
		/// </summary>
		public void Initialize()
		{
			// Load all task associated with a trigger
			_log.Debug("Initializing Quartz scheduler");

			_sessionMgr.WithSession(() =>
			{
				var tasks = _triggerService.GetEnabledTriggersOfAllEnabledTasks();

				_log.DebugFormat("Found {0} triggers", tasks.Values.Count);
				// Keys are task ids and values are their enabled triggers. Each task is handled as
				// in AddTask, but with replace set to true, so jobs or triggers already in Quartz
				// are overwritten rather than rejected.
				foreach (var task in tasks)
				{
					var taskId = task.Key;
					var triggers = task.Value;

					_log.DebugFormat("Adding task {0} to Quartz", taskId, new NPLoggingContext() { TaskId = taskId });
					var quartzJob = BuildQuartzJob(taskId);

					// Create triggers
					var quartzTriggers = new HashSet<ITrigger>();

					foreach (var trigger in triggers)
					{
						trigger.NextRun = trigger.ComputeFirstRunAfter(_tzProvider, DateTime.UtcNow);
						var quartzTrigger = BuildQuartzTrigger(trigger, quartzJob);

						if(quartzTrigger != null) quartzTriggers.Add(quartzTrigger);
					}

					// Add to quartz
					_quartzScheduler.ScheduleJob(quartzJob, quartzTriggers, true).GetAwaiter().GetResult();
				}
			});

			_log.Debug("Quartz scheduler initialized");
		}

		#region Implementation of IDisposable

		public void Dispose()
		{
			// Disposing stops the shared scheduler and waits for running jobs to finish.
			this.Shutdown();
		}

		#endregion
	}
}
