/*
 * Immutable reply to a diagnose request: it echoes the request id and connection string, names the
 * answering engine, and holds a log of outcomes keyed by diagnose step. Each Outcome pairs a
 * success flag with an error message.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.Reporting.Engine.Messages.Diagnostics {
    public class DiagnoseResponseMessage {
        public class Outcome {
            private readonly bool _success;
            private readonly string _errorMessage;

            public Outcome(bool success, string errormessage) {
                _success = success;
                _errorMessage = errormessage;
            }

            public bool Success {
                get { return _success; }
            }

            public string ErrorMessage {
                get { return _errorMessage; }
            }
        }

        public class EngineLog : Dictionary<DiagnoseStep, Outcome> {
            /// <summary>
            /// Hides Dictionary.Add so that a repeated step overwrites its earlier outcome instead
            /// of throwing. The hiding applies only to calls made through an EngineLog reference;
            /// calls through a Dictionary or interface reference still reach the base Add, which
            /// throws on a duplicate key.
            /// </summary>
            public new void Add(DiagnoseStep step, Outcome val) {
                this[step] = val;
            }
        }

        private readonly Guid _requestId;
        private readonly Guid _engineId;
        private readonly string _connectionString;
        private readonly EngineLog _log;

        public DiagnoseResponseMessage(Guid requestId, Guid engineId, string connectionString, EngineLog log) {
            _requestId = requestId;
            _engineId = engineId;
            _connectionString = connectionString;
            _log = log;
        }

        public Guid RequestId {
            get { return _requestId; }
        }

        public Guid EngineId {
            get { return _engineId; }
        }

        public string ConnectionString {
            get { return _connectionString; }
        }

        public EngineLog Log {
            get { return _log; }
        }
    }
}
