/*
 * Exception for a missing bookmark, created with no message or inner exception.
 */
namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class MissingBookmarkException : BaseException {
        public MissingBookmarkException() {}
    }
}
