/*
 * Declares a single entry point that executes one execution config.
 */
using Garvovex.JaldaRex.Common.Scheduler;

namespace Garvovex.JaldaRex.Scheduler.Service
{
	public interface ITaskExecutionRunner
	{
		void Execute(ExecutionConfig execConfig);
	}
}
