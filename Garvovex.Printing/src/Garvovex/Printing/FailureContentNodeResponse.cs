using System;
using Garvovex.Printing.Filters;
using Newtonsoft.Json;

namespace Garvovex.Printing
{
    /// <summary>
    /// Answer for a node request that failed. ShouldRetry starts true; senders clear it for
    /// failures that a retry cannot mend.
    /// </summary>
    public partial class FailureContentNodeResponse : BaseContentNodeResponse
    {
        [JsonConstructor]
        protected FailureContentNodeResponse()
        {
            ShouldRetry = true;
        }

        public FailureContentNodeResponse(IContentNodeRequest request, Exception exception)
            : base(request)
        {
            Exception = exception;
            AppliedFilter = request.Filter;
            ShouldRetry = true;
        }

        public Exception Exception { get; set; }

        public FilterSequence AppliedFilter { get; set; }

        public bool ShouldRetry { get; set; }
    }
}
