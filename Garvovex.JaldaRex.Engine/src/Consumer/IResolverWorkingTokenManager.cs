/*
 * Acquire and release calls for working and connecting tokens; the acquiring calls accept a
 * cancellation token and the releases do not.
 */
using System.Threading;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IResolverWorkingTokenManager
    {
        void GetWorkingToken(CancellationToken cancToken);
        void GetConnectingToken(CancellationToken cancToken);
        void ReleaseConnectingToken();
        void ReleaseWorkingToken();
    }
}
