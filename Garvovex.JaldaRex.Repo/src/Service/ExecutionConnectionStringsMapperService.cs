/*
 * Records which connection strings each execution used, keyed by execution id, in a concurrent
 * dictionary so that calls from different threads can interleave.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Service {

    public class ExecutionConnectionStringsMapperService : IExecutionConnectionStringsMapperService {

        private readonly ConcurrentDictionary<Guid, List<string>> _executionIdsToConnections
            = new ConcurrentDictionary<Guid, List<string>>();

        /// <summary>
        /// Returns false and keeps the existing list if the id is already present. The list is
        /// stored as passed in, and Get hands back that same list.
        /// </summary>
        public bool Put(Guid executionId, List<string> usedConnectionStrings) {
            return _executionIdsToConnections.TryAdd(executionId, usedConnectionStrings);
        }

        public List<string> Get(Guid executionId) {
            var conStrings = new List<string>();
            // An unknown id yields a new empty list, never null.
            if (!_executionIdsToConnections.TryGetValue(executionId, out conStrings)) {
                return new List<string>();
            }
            return conStrings;
        }

        public bool Delete(Guid executionId) {
            List<string> conStrings;
            // Returns false when nothing was stored for the id.
            return _executionIdsToConnections.TryRemove(executionId, out conStrings);
        }
    }
}
