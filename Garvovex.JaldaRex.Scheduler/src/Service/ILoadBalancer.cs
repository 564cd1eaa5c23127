using Garvovex.JaldaRex.Common.Messages;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Scheduler.Service
{
	/// <summary>
	/// Defines methods used to notify the load balancer about events of interest.
	/// </summary>
	public interface ILoadBalancer
	{
		/// <summary>
		/// Request, response and connection allocation events feed the balancer's view of engine
		/// load.
		/// </summary>
		void Notify(IContentRequest request);
		void Notify(IContentResponse response);
		void Notify(EngineAllocationStatusMessage.ConnectionAllocation status);
	}
}
