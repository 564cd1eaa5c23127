/*
 * Reports a variable id that is absent from the connection and names it in the message; instances
 * can also be rebuilt through the protected serialization constructor.
 */
using System.Runtime.Serialization;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class MissingVariableException : BaseException {
        protected MissingVariableException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public MissingVariableException(string missingVariableId)
            : base(null, "Variable {0} is missing in the connection", missingVariableId) {
        }
    }
}
