/*
 * Paged CRUD over TaskToConditionEvaluation, plus a SaveOrUpdate that returns an entity.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IPublishReportTaskConditionService : ICrudPagedService<TaskToConditionEvaluation>
    {
        TaskToConditionEvaluation SaveOrUpdate(TaskToConditionEvaluation c);
    }
}
