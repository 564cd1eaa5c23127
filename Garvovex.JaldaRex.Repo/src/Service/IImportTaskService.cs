/*
 * Paged CRUD over import tasks, plus access to a time-based trigger service for one task id.
 */
using System;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IImportTaskService : ICrudPagedService<ImportFiltersAndRecipientsTask>
    {
        ITimeBasedTriggerService GetTriggerService(Guid taskId);
    }
}
