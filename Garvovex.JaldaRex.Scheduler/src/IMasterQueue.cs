/*
 * Declares a queue of execution configs whose dequeue is filtered by the task types the caller
 * supports.
 */
using System.Collections.Generic;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Scheduler
{
	public interface IMasterQueue
	{
		void Enqueue(ExecutionConfig execConfig);
		ExecutionConfig Dequeue(IList<string> supportedTaskTypes);
	}
}
