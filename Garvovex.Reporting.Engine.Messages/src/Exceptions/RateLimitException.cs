/*
 * Plain exception whose message is exactly the given error text.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class RateLimitException : Exception {
        public RateLimitException(string errorMsg) : base(errorMsg) {
        }
    }
}
