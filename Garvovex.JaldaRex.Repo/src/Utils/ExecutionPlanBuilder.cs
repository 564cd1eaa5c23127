/*
 * Adds failure nodes to a task execution plan for one recipient's report when it cannot be
 * produced: either the recipient's filters define an empty set, or no domain account is available
 * for section access. Each method logs the cause and builds a ReportFailurePlanNode for the given
 * plan and execution. The node carries the report, task, user, format, title, settings and
 * destinations, along with an exception describing the cause. The node is then attached as a
 * successor of the supplied task node. Nothing is generated here; the failure is only recorded in
 * the plan.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public class ExecutionPlanBuilder : IExecutionPlanBuilder
    {
        /// <summary>
        /// Per-instance logger; both methods write to it before adding their node.
        /// </summary>
        private NPLog _log = NPLogManager.GetLogger(typeof(ExecutionPlanBuilder));

        /// <summary>
        /// recipient, report and taskNode must be non-null, while a null publishReportTask is
        /// allowed and gives a task id of Guid.Empty.
        /// </summary>
        public void BuildSingleReportFailureInvalidFilters(User recipient, Report report, PublishReportTask publishReportTask, Guid? executionId, 
            Guid planId, ReportOutputFormatId outputFormat, string publishReportTaskReportTitle, 
            string advancedSettings, TaskExecutionPlanNode taskNode, List<Garvovex.Printing.ReportDestination> reportDestinations)
        {
            // The format string has placeholders only for the user and report ids; the logging
            // context is passed as a third argument with no placeholder.
            _log.ErrorFormat("Filters applied to user {0} and report {1} define an empty set.", recipient.Id, report.Id,
                new NPLoggingContext {TaskId = publishReportTask == null ? Guid.Empty : publishReportTask.Id, ExecutionId = executionId, UserId = recipient.Id, ReportId = report.Id});

            // NodeProgress starts at 0. The exception is only constructed and stored on the node,
            // never thrown here.
            var failureNode = new ReportFailurePlanNode(planId, executionId)
            {
                TaskId = publishReportTask == null ? Guid.Empty : publishReportTask.Id,
                ReportId = report.Id,
                UserId = recipient.Id,
                OutputFormat = outputFormat,
                ReportTitle = publishReportTaskReportTitle,
                ReportDescription = report.Description,
                ReportAdvancedSettings = advancedSettings,
                NodeProgress = 0f,
				GenerationException = new Exception(string.Format("Filters applied to user {0} and report {1} define an empty set.", recipient.Id, report.Id)),
                ReportDestinations = reportDestinations
            };

            // Until this call the failure node is not reachable from the plan; after it, the node
            // hangs off taskNode.
            taskNode.AddSuccessor(failureNode);
        }

        public void BuildSingleReportFailureInvalidDomainAccount(User recipient, ReportOutputFormatId outputFormat, 
            string publishReportTaskReportTitle, string advancedSettings, Report report, PublishReportTask publishReportTask, 
            Guid? executionId, Guid planId, TaskExecutionPlanNode taskNode, List<Garvovex.Printing.ReportDestination> reportDestinations)
        {
            // Unlike the filter case, this logs the recipient's email and the report title rather
            // than ids, and does so at warning level.
            _log.WarnFormat("User {0} has no user id but section access is required while generating report {1}", recipient.Email, publishReportTaskReportTitle);

            var userIdNotProvidedFailurePlanNode = new ReportFailurePlanNode(planId, executionId);
            // When Name is null, the message falls back to the user id in "D" format, i.e. 32 hex
            // digits separated by hyphens.
            userIdNotProvidedFailurePlanNode.GenerationException = new ArgumentException(string.Format("No domain account provided for user {0}. Section access cannot be applied", recipient.Name ?? recipient.Id.ToString("D")));
            // IsSubscription is set explicitly to false, and NodeProgress is left as the
            // constructor sets it.
            userIdNotProvidedFailurePlanNode.IsSubscription = false;
            
            userIdNotProvidedFailurePlanNode.ReportDestinations = reportDestinations;
            userIdNotProvidedFailurePlanNode.ReportId = report.Id;
            // publishReportTask must be non-null here, since its Id is read directly.
            userIdNotProvidedFailurePlanNode.TaskId = publishReportTask.Id;
            userIdNotProvidedFailurePlanNode.UserId = recipient.Id;
            userIdNotProvidedFailurePlanNode.OutputFormat = outputFormat;
            userIdNotProvidedFailurePlanNode.ReportTitle = publishReportTaskReportTitle;
            userIdNotProvidedFailurePlanNode.ReportDescription = report.Description;
            userIdNotProvidedFailurePlanNode.ReportAdvancedSettings = advancedSettings;
            taskNode.AddSuccessor(userIdNotProvidedFailurePlanNode);
        }
    }
}
