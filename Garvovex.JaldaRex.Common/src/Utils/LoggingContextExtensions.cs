using System.Collections.Generic;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Common.Utils
{
    /// <summary>
    /// The ids of a request or response, as the log context that NPLog writes beside the line.
    /// </summary>
    public static class LoggingContextExtensions
    {
        public static Dictionary<IdType, string> LoggingContext(this IContentRequest request)
        {
            return NPLog.MultiGuidsDict(connectionGuid: request.ConnectionId, executionGuid: request.ExecutionId, requestGuid: request.RequestId);
        }

        public static Dictionary<IdType, string> LoggingContext(this IContentResponse response)
        {
            return NPLog.MultiGuidsDict(connectionGuid: response.ConnectionId, executionGuid: response.ExecutionId, requestGuid: response.RequestId);
        }
    }
}
