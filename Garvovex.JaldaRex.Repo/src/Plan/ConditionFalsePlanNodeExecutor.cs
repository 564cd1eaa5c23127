/*
 * Turns report-failure requests into failure responses once a branch's conditions are false, and
 * records that outcome against the task execution. Process handles only ReportFailureRequest
 * items. For each one that has destinations, it first asks the publishing service to mark those
 * destinations as ignored, then hands a ReportFailureResponse to the base Process overload.
 * OnNodePreProcessing runs only when the node carries an execution id. It builds one message, adds
 * the node's progress share and logs that same message.
 */
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.Printing;
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Service;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public class ConditionFalsePlanNodeExecutor : BasePlanNodeExecutor<ConditionFalsePlanNode, ReportFailureResponse>
    {
        private readonly IReportPublishingService _publishingService;
        private readonly ITaskExecutionProgressService _progressService;
        private NPLog _log = NPLogManager.GetLogger(typeof(ConditionFalsePlanNodeExecutor));

        public ConditionFalsePlanNodeExecutor(IIndex<Type, IPlanNodeExecutor> executors, IReportPublishingService publishingService, ITaskExecutionProgressService progressService) : base(executors)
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
                    // Publishing is skipped when there are no destinations, but a response is
                    // still produced below, so every ReportFailureRequest yields exactly one
                    // response.
                    if (reportFailureRequest.ReportDestinations.IsNotEmpty())
                    {
                        try
                        {
                            _publishingService.PublishIgnoreDestination(reportFailureRequest);
                        }
                        catch (Exception)
                        {
                            // The exception is swallowed so a publishing error cannot stop the
                            // response for this request or the loop over the remaining requests.
                            _log.Error("Error while setting ignore destination");
                        }
                    }
                    var response = new ReportFailureResponse(reportFailureRequest);
                    Process(response);
                }
            }
        }
        public override void OnNodePreProcessing(ConditionFalsePlanNode node)
        {
            if (node.ExecutionId.HasValue)
            {
                string logMessage = "";
                // The report/user wording is chosen if either id is set. For example, ReportId
                // empty and UserId set still gives the report form, with an empty Guid printed for
                // the report.
                if (node.ReportId != Guid.Empty || node.UserId != Guid.Empty)
                {
                    logMessage = string.Format("Conditions evaluated to false for report {0} user {1}", node.ReportId, node.UserId);
                }
                else
                {
                    logMessage = string.Format("Conditions evaluated to false for task {0} execution {1}", node.TaskId, node.ExecutionId.Value);
                }

                // The same message is used both as the progress note and as the execution log
                // entry.
                _progressService.AddCompletionPercentage(node.ExecutionId.Value, node.NodeProgress, logMessage, node.ProgressTolerance);
                _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info, logMessage);
            }
        }
    }
}
