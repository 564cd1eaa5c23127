/*
 * Raised when a filter sequence cannot be applied to the current document data. The message shows
 * the sequence through its string form and the requested fields text, and there is no inner
 * exception.
 */
using System.Runtime.Serialization;
using Garvovex.Printing.Filters;

namespace Garvovex.Reporting.Engine.Messages.Exceptions {
    public class FailureFilterMaterializationException : BaseException {
        protected FailureFilterMaterializationException(SerializationInfo info, StreamingContext context) : base(info, context) {}

        public FailureFilterMaterializationException(FilterSequence sequence, string fields) : base(null, "Cannot apply filter {0} to current document data. Requested fields with evaluates are: {1}", sequence, fields) {}
    }
}
