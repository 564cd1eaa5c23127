/*
 * Holds a buffer's maximum size and the allowed number of excess requests, validating both at
 * construction.
 */
using System;

namespace Garvovex.JaldaRex.Common.Engine
{
    public class RequestBufferLimits
    {
        public static readonly int DoNotRebalanceExceedingRequests = -1;

        public RequestBufferLimits(int maxSize, int exceedingRequestsAllowedDelta)
        {
            if (maxSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxSize), $"Buffer's size should be strictly greater than zero.");
            }

            this.MaxSize = maxSize;
            // Any delta below -1 is clamped to DoNotRebalanceExceedingRequests, so -5 becomes -1,
            // while 0 and positive values are kept as given.
            this.ExceedingRequestsAllowedDelta = exceedingRequestsAllowedDelta > DoNotRebalanceExceedingRequests ? exceedingRequestsAllowedDelta : DoNotRebalanceExceedingRequests;
        }

        public int MaxSize { get; private set; }

        public int ExceedingRequestsAllowedDelta { get; private set; }
    }
}
