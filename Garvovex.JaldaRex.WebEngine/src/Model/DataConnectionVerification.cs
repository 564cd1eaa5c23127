/*
 * Holds the state of one data connection verification: an id, a status string, timestamps, two
 * flags and engine logs keyed by string. The timestamps are DateTime rather than the Instant used
 * by the API models. With no access modifier the class is internal, so it stays within this
 * assembly.
 */
using Garvovex.Reporting.Engine.Messages.Diagnostics;
using System;
using System.Collections.Generic;
using static Garvovex.Reporting.Engine.Messages.Diagnostics.DiagnoseResponseMessage;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    class DataConnectionVerification
    {
        Guid id;
        string status;
        DateTime created;
        DateTime lastUpdate;
        bool completed;
        bool success;
        /// <summary>
        /// EngineLog is the nested type brought in by the using static directive; the dictionary
        /// stays null until assigned.
        /// </summary>
        Dictionary<string, EngineLog> engineLogs;

        public Guid Id { get => id; set => id = value; }
        public string Status { get => status; set => status = value; }
        public DateTime Created { get => created; set => created = value; }
        public DateTime LastUpdate { get => lastUpdate; set => lastUpdate = value; }
        public bool Completed { get => completed; set => completed = value; }
        public bool Success { get => success; set => success = value; }
        public Dictionary<string, EngineLog> EngineLogs { get => engineLogs; set => engineLogs = value; }
    }
}
