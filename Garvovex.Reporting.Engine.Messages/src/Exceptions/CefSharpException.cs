using System;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    /// <summary>
    /// Message is always "CefSharp Exception. " plus errorMsg; a null errorMsg leaves just the
    /// prefix.
    /// </summary>
    public class CefSharpException : Exception {
        /// <summary>
        /// Constructor for a CefSharpException
        /// </summary>
        /// <param name="errorMsg">The error message to add to output.</param>
        public CefSharpException(string errorMsg) : base($"CefSharp Exception. {errorMsg}") { }
    }
}
