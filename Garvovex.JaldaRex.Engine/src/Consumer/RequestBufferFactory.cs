/*
 * Factory that builds each request buffer as a new RequestBuffer and passes its four arguments
 * straight through.
 */
using System;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public class RequestBufferFactory : IRequestBufferFactory
    {
        #region IRequestBufferFactory

        public IRequestBuffer Get(IEngineResponseDispatcher responseDispatcher,
                                  Guid engineId,
                                  string connectionString,
                                  int initialBufferMaxSize)
        {
            // Each call gets a fresh instance, so nothing is cached or shared between callers.
            return new RequestBuffer(responseDispatcher, engineId, connectionString, initialBufferMaxSize);
        }

        #endregion
    }
}
