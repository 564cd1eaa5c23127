/*
 * Creates a request buffer for one engine and connection, paired with a response dispatcher.
 */
using System;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IRequestBufferFactory
    {
        IRequestBuffer Get(IEngineResponseDispatcher responseDispatcher, Guid engineId, string connectionString, int initialBufferMaxSize);
    }
}
