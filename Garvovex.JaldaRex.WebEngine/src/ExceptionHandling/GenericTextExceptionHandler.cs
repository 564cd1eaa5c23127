using System;
using System.Web.Http.ExceptionHandling;
using Garvovex.JaldaRex.Common.Utils;

namespace Garvovex.JaldaRex.WebEngine.ExceptionHandling
{
    /// <summary>
    ///     Provides a central location to handle unhandled exceptions that occur in the Web API pipeline.
    /// </summary>
    public class GenericTextExceptionHandler : ExceptionHandler
    {
        #region Overrides of ExceptionHandler
        /// <summary>
        /// Handles an unhandled exception.
        /// </summary>
        /// <param name="context">The exception handler context.</param>
        public override void Handle(ExceptionHandlerContext context)
        {
            // The reply body is fixed text, so exception details go only to the log, not to the
            // caller.
            context.Result = new InternalServerErrorTextPlainResult(
                    "An unhandled exception occurred; check the log for more information.",
                    System.Text.Encoding.UTF8,
                    context.Request);

            // Only the exception message is logged, not the stack trace.
            _log.ErrorFormat("Unhandled exception in request:{0}.\nException:{1}", 
                             context.ExceptionContext.Request.RequestUri,
                             context.ExceptionContext.Exception.Message);
        }
        #endregion
        /// <summary>
        /// One logger is shared by all instances of the handler.
        /// </summary>
        private static readonly NPLog _log = NPLogManager.GetLogger(typeof(GenericTextExceptionHandler));
    }
}
