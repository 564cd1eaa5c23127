/*
 * Starts scheduled executions in the background. Execute queues work that builds an engine task
 * from the factory by type name and gives it the progress service, scheduling options and
 * execution id. That work then deserializes the JSON task configuration and calls Run. Execute
 * returns before the task runs, and any exception escaping that work is logged, not rethrown.
 */
using System;
using System.Threading.Tasks;
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;


namespace Garvovex.JaldaRex.Scheduler.Service
{
    public class TaskExecutionRunner : ITaskExecutionRunner
    {
        private readonly IEngineTaskFactory _engineTaskFactory;
        private readonly IEngineBus _engineBus;
        private readonly ITaskExecutionProgressService _progressService;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(TaskExecutionRunner));
        public TaskExecutionRunner(IEngineTaskFactory engineTaskFactory, IEngineBus engineBus, ITaskExecutionProgressService progressService)
        {
            _engineTaskFactory = engineTaskFactory;
            _engineBus = engineBus;
            _progressService = progressService;
        }

        protected IEngineTask CreateEngineTask(string taskType, Guid executionId)
        {
            IEngineTask engineTask = _engineTaskFactory.CreateTask(taskType);

            // Set before the task is returned, so heartbeats, results and logs from the run are
            // tagged with it.
            engineTask.ExecutionId = executionId;

            return engineTask;
        }

        public void Execute(ExecutionConfig execConfig)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    var simpleEngineTask = CreateEngineTask(execConfig.TaskType, execConfig.ExecutionId);

                    simpleEngineTask.SetProgressMonitor(_progressService);

                    simpleEngineTask.SchedulingOptions = execConfig.SchedulingOptions;


                   // With no target type, Json.NET yields a JObject for a JSON object, which Run
                   // converts to its config type. Other shapes reach Run's incompatible-config
                   // failure.
                   var result = Newtonsoft.Json.JsonConvert.DeserializeObject(execConfig.TaskConfig);
                   simpleEngineTask.Run(result);
                }

                catch (Exception e)
                {
                    // Covers factory, deserialization and any error escaping Run. The whole
                    // ExecutionConfig is serialized into the message.
                    _log.Error(e.GetErrorMessage($"Error while running execution {Newtonsoft.Json.JsonConvert.SerializeObject(execConfig)}.", true));
                }
            });
        }
    }
}
