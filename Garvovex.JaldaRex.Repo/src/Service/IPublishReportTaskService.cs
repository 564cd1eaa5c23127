/*
 * Paged CRUD and id-subset queries over publish report tasks. Factory methods return child
 * services tied to one task id for its reports, conditions, recipients, triggers and folders, plus
 * Available variants. The service also counts tasks, lists enabled ones, updates destinations and
 * the email message separately, and pages running executions.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Model;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IPublishReportTaskService : ICrudPagedService<PublishReportTask>,
        ISubsetService<PublishReportTask>
    {
        int GetTasksCount();
        IList<PublishReportTask> GetAllEnabledPublishReportsTasks();
        string GetTaskType(Guid taskId);
        bool UpdateDestinations(PublishReportTask t);
        bool UpdateEmailMessage(PublishReportTask t);

        /// <summary>
        /// skipPermissionFilter defaults to false and is offered only by the report, condition and
        /// trigger factories.
        /// </summary>
        IPublishReportTaskReportService GetReportService(Guid taskId, bool skipPermissionFilter = false);

        IPublishReportTaskConditionService GetConditionService(Guid taskId, bool skipPermissionFilter = false);

        IPublishReportTaskRecipientService GetRecipientService(Guid taskId);
        ITimeBasedTriggerService GetTriggerService(Guid taskId, bool skipPermissionFilter = false);

        IPublishReportTaskAvailableReportService GetAvailableReportService(Guid taskId);

        IPublishReportTaskAvailableConditionService GetAvailableConditionService(Guid taskId);

        /// <summary>
        /// Unlike the other factories, this one also takes a nullable task group id.
        /// </summary>
        IPublishReportTaskAvailableRecipientService GetAvailableRecipientService(Guid taskId,
            Guid? taskGroupId);

        DataPage<PublishReportTaskExecution> GetDataPageRunningTasks(
            int page = 0,
            int pageSize = 50,
            IList<KeyValuePair<string, bool>> sorting = null,
            params QueryFilter[] filters
        );
        IPublishReportTaskAvailableFolderService GetAvailableFolderService(Guid taskId);
    }
}
