using Garvovex.Printing;

namespace Garvovex.JaldaRex.Scheduler.Service
{
	/// <summary>
	/// Receives responses from content generation nodes.
	/// </summary>
	public interface IContentNodeResponseConsumer
	{
		/// <summary>
		/// Called once for each response from a content node.
		/// </summary>
		void Consume(IContentNodeResponse response);
	}
}
