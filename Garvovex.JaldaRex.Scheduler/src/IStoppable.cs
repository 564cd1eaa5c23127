/*
 * Declares an internal contract with a single Shutdown method.
 */
namespace Garvovex.JaldaRex.Scheduler
{
	internal interface IStoppable
	{
		void Shutdown();
	}
}
