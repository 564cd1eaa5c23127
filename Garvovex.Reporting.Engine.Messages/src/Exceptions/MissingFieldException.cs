/*
 * Reports a field id that is absent from the connection and names it in the message.
 */
namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class MissingFieldException : BaseException {
        public MissingFieldException(string missingFieldId)
            : base(null, "Field {0} is missing in the connection", missingFieldId) {
        }
    }
}
