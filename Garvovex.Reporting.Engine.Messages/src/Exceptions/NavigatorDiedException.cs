/*
 * Signals that a navigator process ended and cannot serve requests. The connection string,
 * rendered by the base class, fills {0}, and the cause becomes the inner exception.
 */
using System;
using System.Runtime.Serialization;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class NavigatorDiedException : BaseNavigatorException {
        protected NavigatorDiedException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public NavigatorDiedException(ConnectionString connectionString, Exception ex)
            : base(ex, "Navigator {0} process died or has been terminated and can\'t be used anymore to resolve requests", connectionString) {
        }
    }
}
