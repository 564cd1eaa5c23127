/*
 * Base for navigator failures that always puts the connection string first among the message
 * arguments. The format's {0} is therefore the connection, and the caller's own arguments start at
 * {1}.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public abstract class BaseNavigatorException : BaseException {
        protected BaseNavigatorException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        /// <summary>
        /// The ConnectionString is rendered with its Connection format before it is prepended; the
        /// null check covers a caller passing an explicit null args array.
        /// </summary>
        protected BaseNavigatorException(Exception ex, string v, ConnectionString connectionString, params object[] args)
            : base(ex, v, args != null
                ? new object[] { connectionString.ToString(ConnectionStringFormat.Connection) }.Concat(args).ToArray()
                : new object[] { connectionString.ToString(ConnectionStringFormat.Connection) }) {
        }

        protected BaseNavigatorException(Exception ex, string v, string connectionString, params object[] args)
            : base(ex, v, args != null
                ? new object[] { connectionString }.Concat(args).ToArray()
                : new object[] { connectionString }) {
        }
    }
}
