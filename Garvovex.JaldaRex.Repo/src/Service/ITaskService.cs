/*
 * Loads a task by id or through one of its executions, and saves, updates and fetches
 * TaskExecution records.
 */
using System;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ITaskService
    {
        Task GetTaskByExecution(Guid executionId);
        Task LoadTaskById(Guid taskId);
        void SaveTaskExecution(TaskExecution execution);
        void UpdateTaskExecution(TaskExecution execution);
        TaskExecution GetTaskExecution(Guid executionId);
    }
}
