using System.Collections.Generic;
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Engine;

namespace Garvovex.JaldaRex.Scheduler
{
	/// <summary>
	/// Builds engine tasks by type name; a type should come from SupportedTasks.
	/// </summary>
	public interface IEngineTaskFactory
	{
		// gets a new task of specified type
		IEngineTask CreateTask(string taskType);

		// the list of task types supported by the scheduler
		IList<string> SupportedTasks { get; }
	}
}
