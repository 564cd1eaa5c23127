/*
 * Common base for the engine's exceptions. It has a serialization constructor and a constructor
 * that builds the message from a format string and arguments with invariant culture.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public abstract class BaseException : Exception {
        protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        protected BaseException() {
        }

        protected BaseException(Exception exception, string messageFormat, params object[] args) :
            base(string.Format(CultureInfo.InvariantCulture, messageFormat, args), exception) {
        }
    }
}
