/*
 * Records progress on a task execution: completion or failure percentages with a result or
 * exception, plus abort, reset, timeout and log entries.
 */
using System;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface ITaskExecutionProgressService
    {
        /// <summary>
        /// tolerance defaults to 0.0002 here and in AddFailurePercentage.
        /// </summary>
        void AddCompletionPercentage(Guid executionId, float progressPct, object result, float tolerance = 0.0002f);

        void AddFailurePercentage(Guid executionId, float progressPct, Exception failure,
            float tolerance = 0.0002f);

        void SetAborted(Guid executionId);
        void ResetExecution(Guid executionId);

        void TimeoutExecution(Guid executionId);

        void OnExecutionLog(Guid executionId, TaskExecutionLogLevel level, string description);
    }
}
