/*
 * Keeps, per connection string and engine id, the last connection status the engines reported and
 * the time each error began. ApplyStatusChange writes both from engine allocation status messages
 * and skips any message older than that engine's last one. GetConnectionStatus folds one
 * connection's statuses into a single result, and it clears any error older than
 * ErrorTimeoutSeconds so that pair again reads as having no status. RefreshStatus runs this
 * clearing for every connection. GetConnectionEngineErrorStatusTable copies the pairs now in Error
 * into a new table.
 */
namespace Garvovex.JaldaRex.Scheduler.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using NHibernate.Util;
    using Garvovex.JaldaRex.Common.Messages;
    using Garvovex.JaldaRex.Repo;
    using Garvovex.JaldaRex.Repo.Model;
    using static Garvovex.JaldaRex.Repo.Model.DataConnection;

    public class ConnectionStatusMonitor : IConnectionStatusMonitor
    {
        /// <summary>
        /// Rows are connection strings and columns are engine ids; the factory gives null for any
        /// pair, which means no status yet.
        /// </summary>
        private readonly Table<string, Guid, EngineAllocationStatusMessage.ConnectionStatus?> _connectionStatusTable =
            new Table<string, Guid, EngineAllocationStatusMessage.ConnectionStatus?>((cid, eid) => null);

        /// <summary>
        /// Same layout as the status table; it holds the message timestamp at which each pair
        /// entered Error, or null.
        /// </summary>
        private readonly Table<string, Guid, DateTime?> _errorTimestamps =
            new Table<string, Guid, DateTime?>((cid, eid) => null);

        private readonly Dictionary<Guid, DateTime> _engineUpdateTimestamps =
            new Dictionary<Guid, DateTime>();

        public int ErrorTimeoutSeconds
        {
            get { return 120; }
        }

        public void ApplyStatusChange(EngineAllocationStatusMessage status)
        {
            DateTime lastEngUpdate;
            if (_engineUpdateTimestamps.TryGetValue(status.EngineId, out lastEngUpdate))
            {
                // Only strictly older messages are dropped; a message with an equal timestamp is
                // applied again.
                if (status.LastAllocationMapTimestamp < lastEngUpdate)
                    return;
            }

            _engineUpdateTimestamps[status.EngineId] = status.LastAllocationMapTimestamp;

            // Statuses other than Error and Connected leave the pair's stored status and error
            // time unchanged.
            var connAllocations = status.ConnectionAllocations.Where(c => c.Status.Equals(EngineAllocationStatusMessage.ConnectionStatus.Error) || c.Status.Equals(EngineAllocationStatusMessage.ConnectionStatus.Connected)).ToList();
            foreach (var alloc in connAllocations)
            {
                if (alloc.Status == EngineAllocationStatusMessage.ConnectionStatus.Error)
                {
                    var currStatus = _connectionStatusTable[alloc.ConnectionString, status.EngineId];
                    // The time is set only when a pair enters Error, so repeated Error reports
                    // keep the first time and do not push the timeout back.
                    if (!currStatus.HasValue || currStatus.Value != EngineAllocationStatusMessage.ConnectionStatus.Error)
                    _errorTimestamps[alloc.ConnectionString, status.EngineId] = status.LastAllocationMapTimestamp;
                }
                else
                {
                _errorTimestamps[alloc.ConnectionString, status.EngineId] = null;
                }
                _connectionStatusTable[alloc.ConnectionString, status.EngineId] = alloc.Status;                
            }
        }

        public void ResetConnectionStatus(string connectionString)
        {
            // Removing the row makes GetConnectionStatus return Unknown; only in that case are
            // this connection's error times cleared for every engine column.
            if (_connectionStatusTable.RemoveRow(connectionString))
                _errorTimestamps.ColumnsKey.ForEach(eid => _errorTimestamps[connectionString, eid] = null);
        }

        public void RefreshStatus()
        {
            foreach (var connection in _connectionStatusTable.RowsKey)
            {
                GetConnectionStatus(connection); //invoke the status refresh clock inside
            }
        }

        public DataConnectionStatus GetConnectionStatus(string connectionString)
        {
            IReadOnlyDictionary<Guid, EngineAllocationStatusMessage.ConnectionStatus?> row;
            if (!_connectionStatusTable.TryGetRow(connectionString, out row))
                return DataConnectionStatus.Unknown;

            var erroredEngines = row.Keys.Where(v => row[v].Equals(EngineAllocationStatusMessage.ConnectionStatus.Error)).ToList();
            foreach (var eid in erroredEngines)
            {
                var errLog = _errorTimestamps[connectionString, eid];
                // Example: an error stamped T is expired by a check at T + 121 s, because that is
                // past the 120 s timeout; both cells are reset, so the pair stops counting as
                // Error. The stamp is compared with DateTime.UtcNow, so it is taken as UTC.
                if (errLog.HasValue && errLog.Value.AddSeconds(ErrorTimeoutSeconds) < DateTime.UtcNow)
                {
                    //time to retry this allocation
                    _connectionStatusTable[connectionString, eid] = null;
                    _errorTimestamps[connectionString, eid] = null;
                }
            }

            // The result is Unknown when no engine holds a status.
            if (row.Keys.All(v => !row[v].HasValue))
                return DataConnectionStatus.Unknown;

            if (row.Values.All(status => status.Equals(EngineAllocationStatusMessage.ConnectionStatus.Error)))
                return DataConnectionStatus.Error;

            // Any engine in Error makes the whole connection Error; Ok requires that none of the
            // stored statuses is Error.
            if (row.Values.Any(status => status.Equals(EngineAllocationStatusMessage.ConnectionStatus.Error)))
                return DataConnectionStatus.Error;

            return DataConnectionStatus.Ok;
        }

        public Table<string, Guid, bool> GetConnectionEngineErrorStatusTable()
        {
            var table = new Table<string, Guid, bool>();
            foreach (string connectionString in _connectionStatusTable.RowsKey)
            {
                foreach (var engineStatus in _connectionStatusTable.Row(connectionString))
                {
                    if (engineStatus.Value == EngineAllocationStatusMessage.ConnectionStatus.Error && engineStatus.Value != null)
                    {
                        // Pairs that are not in Error get no entry in the new table.
                        table[connectionString, engineStatus.Key] = true;
                    }
                }
            }

            return table;
        }
    }
}
