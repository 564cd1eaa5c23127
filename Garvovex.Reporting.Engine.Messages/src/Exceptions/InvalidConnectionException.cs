/*
 * Wraps a failure to open a connection. The one-argument form casts the inner exception to
 * FileNotFoundException, so it must be one; it appends that exception's fusion log lines to the
 * inner message and drops every line containing "password" in any letter case. The other form
 * names the connection string and the inner message.
 */
using System;
using System.IO;
using System.Linq;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class InvalidConnectionException : BaseException {
        public InvalidConnectionException(Exception innerException)
            : base(innerException, "{0}{1}", innerException.Message, string.Join("\r\n", (((FileNotFoundException)innerException).FusionLog ?? string.Empty).Split('\r').Where(s => !s.ToLowerInvariant().Contains("password")))) {
        }

        public InvalidConnectionException(string connectionString, Exception innerException)
            : base(innerException, "Unable to open connection {0}: {1}", connectionString, innerException.Message) {
        }
    }
}
