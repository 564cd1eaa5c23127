/*
 * Scheduler exception type whose three constructors pass the message and inner exception straight
 * to Exception.
 */
using System;

namespace Garvovex.JaldaRex.Scheduler
{
    public class MasterException : Exception
    {
        public MasterException(string message)
            : base(message)
        { }

        public MasterException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public MasterException()
        { }
    }
}
