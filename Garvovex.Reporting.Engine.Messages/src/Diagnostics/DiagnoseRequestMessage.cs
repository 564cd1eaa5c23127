/*
 * Immutable request that carries a correlation id and the connection string to diagnose; both
 * values are set at construction and exposed read-only.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Diagnostics {
    public class DiagnoseRequestMessage {
        private readonly Guid _requestId;
        private readonly string _connectionString;

        public DiagnoseRequestMessage(Guid requestId, string connectionString) {
            _requestId = requestId;
            _connectionString = connectionString;
        }

        public Guid RequestId {
            get { return _requestId; }
        }

        public string ConnectionString {
            get { return _connectionString; }
        }
    }
}
