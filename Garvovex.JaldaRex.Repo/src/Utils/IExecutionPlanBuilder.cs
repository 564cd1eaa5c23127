/*
 * Builds failure entries in a task execution plan for a single report and recipient, one for
 * invalid filters and one for an invalid domain account.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public interface IExecutionPlanBuilder
    {
        /// <summary>
        /// In both methods executionId is nullable and planId is required.
        /// </summary>
        void BuildSingleReportFailureInvalidFilters(
            User recipient,
            Report report,
            PublishReportTask publishReportTask,
            Guid? executionId, Guid planId,
            ReportOutputFormatId outputFormat,
            string publishReportTaskReportTitle,
            string advancedSettings,
            TaskExecutionPlanNode taskNode,
            List<ReportDestination> reportDestinations);

        /// <summary>
        /// Takes the same argument types as BuildSingleReportFailureInvalidFilters but in a
        /// different order, so callers passing arguments by position must check the order.
        /// </summary>
        void BuildSingleReportFailureInvalidDomainAccount(User recipient, ReportOutputFormatId outputFormat,
            string publishReportTaskReportTitle, string advancedSettings, Report report,
            PublishReportTask publishReportTask,
            Guid? executionId, Guid planId, TaskExecutionPlanNode taskNode,
            List<ReportDestination> reportDestinations);
    }
}
