using System;

namespace Garvovex.JaldaRex.Engine
{
    /// <summary>
    /// Exception thrown when an error in the engine happened.
    /// </summary>
    public class EngineException : Exception
    {
        public EngineException(string message) : base(message)
        {
        }

        public EngineException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
