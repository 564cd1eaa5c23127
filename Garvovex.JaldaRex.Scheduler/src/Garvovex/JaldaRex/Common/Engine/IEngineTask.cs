/*
 * Declares a unit of engine work that carries an execution id and scheduling options, runs with an
 * untyped config, can be aborted, and yields a result.
 */
using System;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Service;

namespace Garvovex.JaldaRex.Common.Engine
{
	public interface IEngineTask
	{
		SchedulingOptions SchedulingOptions { get; set; }
		ExecutionComputationStatus Status { get; }
		Guid ExecutionId { get; set; }
		void SetProgressMonitor(ITaskExecutionProgressService monitor);
		void Run(object config);
		void Abort();
		IEngineTaskResult GetResult();		
	}
}
