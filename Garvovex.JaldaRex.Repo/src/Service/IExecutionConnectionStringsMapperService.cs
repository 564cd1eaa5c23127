/*
 * Keeps the connection strings an execution used, keyed by execution id; Put and Delete both
 * return a bool.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service
{
    public interface IExecutionConnectionStringsMapperService
    {
        bool Put(Guid executionId, List<String> usedConnectionStrings);
        List<String> Get(Guid executionId);
        bool Delete(Guid executionId);
    }
}
