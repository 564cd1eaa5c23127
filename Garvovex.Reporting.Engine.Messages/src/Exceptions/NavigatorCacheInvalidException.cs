/*
 * Signals that a navigator saw its data or metadata change and can no longer serve requests. The
 * connection string fills {0} of the message and the new last update instant fills {1}. That
 * instant is also kept and exposed to callers through LastUpdateInstant.
 */
using System;
using System.Runtime.Serialization;
using NodaTime;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class NavigatorCacheInvalidException : BaseNavigatorException {
        private readonly Instant _lastUpdateInstant;

        protected NavigatorCacheInvalidException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public NavigatorCacheInvalidException(ConnectionString connectionString, Instant lastUpdateInstant, Exception ex)
            : base(ex, "Navigator for \"{0}\" identified a data or metadata modification. Its internal status is no more consistent and it can\'t be used anymore to resolve requests. The new last update instant is: {1}",
                connectionString, lastUpdateInstant) {
            _lastUpdateInstant = lastUpdateInstant;
        }

        /// <summary>
        /// Same as the three-argument form, but with no inner exception.
        /// </summary>
        public NavigatorCacheInvalidException(ConnectionString connectionString, Instant instant)
            : this(connectionString, instant, null) {
        }

        public Instant LastUpdateInstant {
            get { return _lastUpdateInstant; }
        }
    }
}
