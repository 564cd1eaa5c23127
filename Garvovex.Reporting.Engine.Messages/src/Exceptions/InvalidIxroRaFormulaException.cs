/*
 * Reports a formula that failed, quoting the formula text in single quotes in the message; there
 * is no inner exception.
 */
using System.Runtime.Serialization;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class InvalidIxroRaFormulaException : BaseException {
        protected InvalidIxroRaFormulaException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }

        public InvalidIxroRaFormulaException(string formula) : base(null, "Invalid IxroRa formula \'{0}\'", formula) {
        }
    }
}
