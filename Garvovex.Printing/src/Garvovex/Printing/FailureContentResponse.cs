using System;
using Newtonsoft.Json;

namespace Garvovex.Printing
{
    /// <summary>
    /// Answer for a content request that failed. ShouldRetry starts true; senders clear it for
    /// failures that a retry cannot mend.
    /// </summary>
    public partial class FailureContentResponse : BaseContentResponse
    {
        [JsonConstructor]
        protected FailureContentResponse()
        {
            ShouldRetry = true;
        }

        public FailureContentResponse(IContentRequest request, Exception exception)
            : base(request)
        {
            Exception = exception;
            ShouldRetry = true;
        }

        public Exception Exception { get; set; }

        public bool ShouldRetry { get; set; }
    }
}
