/*
 * Publishes successfully generated reports to their destinations and records progress for each
 * one. Process sends each request to the publishing service and hands a
 * DestinationPublishingResponse to the base Process overload. On the first publishing exception it
 * emits a FailureContentNodeResponse instead and returns, so later requests in the same list are
 * not published. OnNodePreProcessing logs the start of publishing. OnNodePostProcessing adds the
 * node's progress share and a finish entry only when execution continues normally. Execution-log
 * failures in both hooks are caught and written to the local log as warnings.
 */
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public class DestinationPublishingPlanNodeExecutor : BasePlanNodeExecutor<DestinationPublishingPlanNode, DestinationPublishingResponse>
    {
        private readonly IReportPublishingService _publishingService;
        private readonly ISessionManager _sessionManager;
        private readonly ITaskExecutionProgressService _progressService;
        private NPLog _log = NPLogManager.GetLogger(typeof(DestinationPublishingPlanNode));

        public DestinationPublishingPlanNodeExecutor(IReportPublishingService publishingService, IIndex<Type, IPlanNodeExecutor> executors, ITaskExecutionProgressService progressService, ISessionManager sessionManager) : base(executors)
        {
            _publishingService = publishingService;
            _progressService = progressService;
            _sessionManager = sessionManager;
        }

        public override void Process(List<IContentNodeRequest> requests)
        {
            foreach (IContentNodeRequest request in requests)
            {
                // The cast yields null for other request types, and the null is still passed to
                // PublishSuccess.
                var publishingRequest = request as DestinationPublishingRequest;
               
                try
                {
                    _publishingService.PublishSuccess(publishingRequest);
                }
                catch (Exception ex)
                {
                    Process(new FailureContentNodeResponse(request, ex));
                    // Returning here ends the whole loop, so requests after the failing one get
                    // neither publishing nor a response.
                    return;
                }
                Process(new DestinationPublishingResponse(request));          
            }
        }

        public override void OnNodePostProcessing(DestinationPublishingPlanNode node, NextPlanStep result)
        {
            if (node.ExecutionId.HasValue)
            {
                ExecuteNextStep nextStep = result as ExecuteNextStep;
                // Progress is not counted when there is no ExecuteNextStep, or when any next node
                // is a ReportFailurePlanNode. In that case the failure path is expected to account
                // for this node's progress share.
                if (nextStep == null || nextStep.NodesToExecute.Any(n => n is ReportFailurePlanNode))
                {
                    return;
                }

                // A null message means only the percentage is added. The descriptive text goes to
                // the execution log below.
                _progressService.AddCompletionPercentage(node.ExecutionId.Value, node.NodeProgress, null, node.ProgressTolerance);

                string logMessage = string.Format("Finished publishing for task {0} report {1} user {2} file {3}",
                    node.TaskId, node.ReportId, node.UserId, node.FileName);
                try
                {
                    // A failing execution log is only warned about, so a logging problem does not
                    // turn a successful publish into an error.
                    _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info, logMessage);
                }
                catch(Exception ex)
                {
                    _log.Warn(ex.GetErrorMessage());
                }
            }
        }

        public override void OnNodePreProcessing(DestinationPublishingPlanNode node)
        {
            if (node.ExecutionId.HasValue)
            {
                string logMessage = string.Format("Starting publishing for task {0} report {1} user {2} file {3}",
                    node.TaskId, node.ReportId, node.UserId, node.FileName);
                try
                {
                    _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info, logMessage);
                }
                catch(Exception ex)
                {
                    _log.Warn(ex.GetErrorMessage());
                }

            }
        }
    }
}
