/*
 * Declares a single notification hook with no arguments or return value.
 */
using Garvovex.JaldaRex.Common.Engine;
using Garvovex.JaldaRex.Repo.Model;

namespace Garvovex.JaldaRex.Scheduler
{
	public interface IEngineNotifier
	{
		void Notify();
	}
}
