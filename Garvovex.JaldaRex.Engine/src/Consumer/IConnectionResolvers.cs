/*
 * Contract for one connection's set of resolvers: SetDesideredResolvers applies the resolver count
 * and buffer limits from an allocation map, reading status also clears errors, and Close is
 * asynchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Garvovex.JaldaRex.Common.Messages;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IConnectionResolvers
    {
        void SetDesideredResolvers(int desideredResolvers, int maxBatchSize, int bufferMaxSize, int bufferExceedingRequestAllowed, DateTime allocationMapTimestamp, DateTime? expectedNavigatorTimestamp);
        List<EngineAllocationStatusMessage.ConnectionAllocation> GetConnectionAllocationsStatusAndClearErrors();
        Task Close();
    }
}
