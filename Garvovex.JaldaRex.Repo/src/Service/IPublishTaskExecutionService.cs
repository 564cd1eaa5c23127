/*
 * Paged CRUD over TaskExecution, plus Run with an optional priority and Kill by a string execution
 * id.
 */
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IPublishTaskExecutionService : ICrudPagedService<TaskExecution>
    {
        TaskExecution Run(int? priority);
        TaskExecution Kill(string execId);
    }
}
