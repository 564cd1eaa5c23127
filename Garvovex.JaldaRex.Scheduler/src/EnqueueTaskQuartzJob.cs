/*
 * Runs as the Quartz job for a scheduled trigger. It rebuilds the task configuration from the job
 * data map, hands the task to the execution service with a priority, and then pings the trigger.
 * Errors are logged rather than thrown, so Quartz always sees the job complete.
 */
using System;
using Newtonsoft.Json;
using NPLogging;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Task;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using Quartz;

namespace Garvovex.JaldaRex.Scheduler
{
    public class EnqueueTaskQuartzJob : IJob
    {
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(EnqueueTaskQuartzJob));

        private readonly IQuartzTriggerService _quartzTriggerService;
        private readonly ITaskExecutionService _taskExecutionService;

        public EnqueueTaskQuartzJob(ITaskExecutionService taskExecutionService, IQuartzTriggerService quartzTriggerService)
        {
            _taskExecutionService = taskExecutionService;
            _quartzTriggerService = quartzTriggerService;
        }

        public System.Threading.Tasks.Task Execute(IJobExecutionContext context)
        {
            // Declared outside the try so the outer catch can log the task id; the id stays null
            // if the failure came before deserialization finished.
            Guid? taskId = null;

            try
            {
                var taskConfigJson = context.MergedJobDataMap.GetString("TaskConfig");
                var taskDbType = context.MergedJobDataMap.GetString("TaskDbName");

                TaskIdConfig taskConfig = null;

                // The connection cache task needs its derived config type so that ConnectionId
                // survives deserialization. Any other type name falls back to the base
                // TaskIdConfig.
                switch (taskDbType)
                {
                    case "Garvovex.JaldaRex.Task.GenerateConnectionCacheEngineTask":
                        taskConfig = JsonConvert.DeserializeObject<GenerateConnectionCacheTaskConfig>(taskConfigJson);
                        break;
                    default:
                        taskConfig = JsonConvert.DeserializeObject<TaskIdConfig>(taskConfigJson);
                        break;
                }
                
                if (taskConfig == null)
                    throw new Exception(string.Format("Cannot configure task based on configuration {0}", taskConfigJson));
                taskId = taskConfig.TaskId;
                int priority;

                // The connection cache task is enqueued with priority 1000, and every other task
                // with 500.
                priority = taskDbType == "Garvovex.JaldaRex.Task.GenerateConnectionCacheEngineTask" ? 1000 : 500;

                var schedulingOptions = new SchedulingOptions {Priority = priority};

                // The trigger key name must parse as a Guid. A name that doesn't throws here and
                // goes to the outer catch, so neither the enqueue nor the ping happens.
                var triggerId = Guid.Parse(context.Trigger.Key.Name);

                var loggingCtx = new NPLoggingContext {TaskId = taskConfig.TaskId};
                if (taskConfig is GenerateConnectionCacheTaskConfig)
                    loggingCtx.ConnectionId = ((GenerateConnectionCacheTaskConfig) taskConfig).ConnectionId;

                _log.InfoFormat("Triggering task {0} by trigger {1}", taskConfig.TaskId, triggerId, loggingCtx);

                // Enqueue failures are logged here, a LicenseServiceException at fatal level and
                // anything else as an error, so the finally block still pings the trigger whatever
                // the enqueue outcome.
                try
                {
                    _taskExecutionService.EnqueueTask(taskConfig, schedulingOptions, triggerId);
                }
                catch (LicenseServiceException e)
                {
                    _log.Fatal(e.GetErrorMessage(string.Format("Error while trigger {0} tries to enqueue task {1}", triggerId, taskConfig.TaskId), false), loggingCtx);
                }
                catch (Exception e)
                {
                    _log.Error(e.GetErrorMessage(customMessage: string.Format("Error while trigger {0} tries to enqueue task {1}", triggerId, taskConfig.TaskId)), loggingCtx);
                }
                finally
                {
                    _quartzTriggerService.PingTrigger(taskConfig.TaskId, triggerId);
                }
            }
            catch (Exception e)
            {
                _log.Error(e.GetErrorMessage(customMessage: string.Format("Exception while running quartz job for task {0}", taskId)), new NPLoggingContext { TaskId = taskId });
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
