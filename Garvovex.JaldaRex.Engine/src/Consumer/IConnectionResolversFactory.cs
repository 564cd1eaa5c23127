/*
 * Builds the resolver set for one engine and connection, handing it the token manager for working
 * and connecting tokens.
 */
using System;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IConnectionResolversFactory
    {
        IConnectionResolvers Get(Guid engineId, Guid connectionId, string connectionString, int initialBufferMaxSize, DateTime allocationMapTimestamp, IResolverWorkingTokenManager resolverWorkingTokenManager);
    }
}
