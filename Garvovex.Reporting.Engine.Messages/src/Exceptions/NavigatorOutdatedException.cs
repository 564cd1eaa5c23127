/*
 * Carries a caller-supplied message format whose {0} receives the connection string, given either
 * as a ConnectionString or as plain text. No further arguments are passed, so the format must use
 * only {0}.
 */
using System;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class NavigatorOutdatedException : BaseNavigatorException {
        public NavigatorOutdatedException(Exception ex, string v, ConnectionString connectionString)
            : base(ex, v, connectionString) {
        }

        public NavigatorOutdatedException(Exception ex, string v, string connectionString)
            : base(ex, v, connectionString) {
        }
    }
}
