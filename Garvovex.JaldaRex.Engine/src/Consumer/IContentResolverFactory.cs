/*
 * Creates a content resolver wired to a request buffer, an initial batch size and a cancellation
 * token.
 */
using System;
using System.Threading;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IContentResolverFactory
    {
        IContentResolver Get(Guid engineId, string connectionString, IRequestBuffer buffer, int initialMaxBatchSize, CancellationToken cancToken);
    }
}
