/*
 * Queue of content requests with adjustable limits and an allowance for exceeding requests;
 * batches are taken with a preferred filter sequence and size cap, and requests can be put back.
 */
using System.Collections.Generic;
using System.Threading;
using Garvovex.Printing;
using Garvovex.Printing.Filters;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IRequestBuffer
    {
        int MaxSize { get; }
        int Count { get; }

        void SetBufferLimits(int bufferMaxSize, int exceedingRequestsAllowed);

        void Add(IContentRequest request, CancellationToken cancToken);

        void ReenqueueIntoRequestBuffer(List<IContentRequest> requests);

        List<IContentRequest> GetRequestBatch(FilterSequence preferredFilterSeq, int maxBatchSize, CancellationToken cancToken);

        void Close();
    }
}
