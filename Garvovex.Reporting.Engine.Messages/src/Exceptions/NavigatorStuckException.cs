/*
 * Signals that a navigator is stuck and cannot serve requests, with the connection string as {0}
 * of the message and the cause as the inner exception.
 */
using System;
using System.Runtime.Serialization;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class NavigatorStuckException : BaseNavigatorException {
        protected NavigatorStuckException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public NavigatorStuckException(ConnectionString connectionString, Exception ex)
            : base(ex, "Navigator {0} is stuck and can\'t be used anymore to resolve requests", connectionString) {
        }
    }
}
