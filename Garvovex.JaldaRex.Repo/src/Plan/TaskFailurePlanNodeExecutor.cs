/*
 * Records the failure of a whole task execution. Process checks that each request is a
 * TaskFailureNodeRequest, adds its failure share of progress from the request's own execution id,
 * exception and tolerance, and emits a TaskFailureNodeResponse. OnNodePreProcessing always writes
 * an error-log entry with task and execution context. It adds an execution-log entry only when the
 * node has an execution id.
 */
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public class TaskFailurePlanNodeExecutor : BasePlanNodeExecutor<TaskFailurePlanNode, TaskFailureNodeResponse>
    {
        private ITaskExecutionProgressService _progressService;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(TaskFailurePlanNodeExecutor));

        public TaskFailurePlanNodeExecutor(ITaskExecutionProgressService progressService, IIndex<Type, IPlanNodeExecutor> executors)
            : base(executors)
        {
            if (progressService == null)
            {
                throw new ArgumentNullException("progressService");
            }

            _progressService = progressService;
        }

        public override void Process(List<IContentNodeRequest> requests)
        {
            requests.ForEach(
                req =>
                {
                    var failureRequest = req as TaskFailureNodeRequest;

                    if (failureRequest == null)
                    {
                        throw new ArgumentException("Cannot process request");
                    }

                    // The failure share is recorded before the response is emitted. If
                    // AddFailurePercentage throws, no response follows for this request.
                    _progressService.AddFailurePercentage(failureRequest.ExecutionId, failureRequest.NodeProgress, failureRequest.Exception, failureRequest.ProgressTolerance);

                    var response = new TaskFailureNodeResponse(req);
                    Process(response);
                });
        }

        public override void OnNodePreProcessing(TaskFailurePlanNode node)
        {
            // The exception is formatted into the message through its string form, so the same
            // text goes to both the error log and the execution log.
            string logMessage = string.Format("Execution for task {0} failed for an exception {1}. No report will be generated.", node.TaskId, node.Exception);
            _log.Error(logMessage, new NPLoggingContext()
            {
                TaskId = node.TaskId,
                ExecutionId = node.ExecutionId
            });

            if (node.ExecutionId.HasValue)
            {
                _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Error, logMessage);
            }
        }
    }
}
