/*
 * Publishes report failures and records them on the task execution. Process passes every
 * ReportFailureRequest in the batch to the publishing service, ignores other request types and
 * creates no response itself. OnNodePreProcessing always writes the generation exception to the
 * error log, with task, execution, report and user ids as context. When an execution id exists, it
 * also adds a warning entry and the node's failure progress share.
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
    public class ReportFailurePlanNodeExecutor : BasePlanNodeExecutor<ReportFailurePlanNode, ReportFailureResponse>
    {
        private readonly IReportPublishingService _publishingService;
        private readonly ITaskExecutionProgressService _progressService;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(ReportFailurePlanNodeExecutor));

        public ReportFailurePlanNodeExecutor(IIndex<Type, IPlanNodeExecutor> executors, IReportPublishingService publishingService, ITaskExecutionProgressService progressService) : base(executors)
        {
            _publishingService = publishingService;
            _progressService = progressService;
        }

        public override void Process(List<IContentNodeRequest> requests)
        {
            foreach (IContentNodeRequest request in requests)
            {
                var reportFailureRequest = request as ReportFailureRequest;

                if (reportFailureRequest != null)
                {
                    // An exception from PublishFailure is not caught here. It ends the loop, and
                    // later requests in the list are not published.
                    _publishingService.PublishFailure(reportFailureRequest);
                }
            }
        }

        public override void OnNodePreProcessing(ReportFailurePlanNode node)
        {
            // One base message is used for all three outputs. The exception is combined with it
            // through GetErrorMessage.
            string logMessage = string.Format("Failed generation of report {0} for user {1}", node.ReportId, node.UserId);
            _log.Error(node.GenerationException.GetErrorMessage(logMessage), new NPLoggingContext()
            {
                TaskId = node.TaskId,
                ExecutionId = node.ExecutionId,
                ReportId = node.ReportId,
                UserId = node.UserId
            });
            // Without an execution id the failure reaches only the error log, and no progress or
            // execution entry is recorded.
            if (node.ExecutionId.HasValue)
            {
                _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Warn, node.GenerationException.GetErrorMessage(logMessage, false));
                // The failure share uses the node's progress and tolerance, mirroring how the
                // success paths add completion percentage.
                _progressService.AddFailurePercentage(node.ExecutionId.Value, node.NodeProgress, node.GenerationException, node.ProgressTolerance);
            }
        }
    }
}
