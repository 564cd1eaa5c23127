/*
 * Declares lookup of an IEngine, either by host and port or from a stored engine record.
 */
using Garvovex.JaldaRex.Common;
using Garvovex.JaldaRex.Common.Engine;

namespace Garvovex.JaldaRex.Scheduler
{
	public interface IEngineProxyFactory
	{
		IEngine GetProxy(string host, int port);
		IEngine GetProxy(Repo.Model.Engine engine);
	}
}
