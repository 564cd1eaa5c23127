/*
 * Exception whose message is "CEF rendering exception. " followed by the given error text.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class CefRenderingException : Exception {
        public CefRenderingException(string errorMsg) : base("CEF rendering exception. " + errorMsg) {}
    }
}
