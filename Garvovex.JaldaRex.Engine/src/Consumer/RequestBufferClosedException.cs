/*
 * Exception for a closed request buffer; each constructor only passes an optional message and
 * inner exception on to the base Exception.
 */
using System;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public class RequestBufferClosedException : Exception
    {
        public RequestBufferClosedException()
        {
        }

        public RequestBufferClosedException(string message) : base(message)
        {
        }

        public RequestBufferClosedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
