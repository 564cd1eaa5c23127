/*
 * Collects the outcome of an app import: the target app id, an ordered list of info, warning and
 * error log entries, and a set of counters. The Add methods only append entries to the list. The
 * counters in Stats are separate from the list and are set directly by callers.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Garvovex.JaldaRex.Repo.Service
{
    public class AppImportResult
    {
        private readonly List<LogEntry> _logs;

        public AppImportResult()
        {
            _logs = new List<LogEntry>();
            Stats = new Statistics();
        }

        public Guid AppId { get; set; }

        /// <summary>
        /// Returns the same list instance that the Add methods write to, so callers can also append
        /// or remove entries directly.
        /// </summary>
        public List<LogEntry> Logs
        {
            get { return _logs; }
        }

        public Statistics Stats { get; private set; }

        public void AddInfo(string desc)
        {
            Logs.Add(new LogEntry(LogEntryType.Info, desc));
        }

        public void AddWarn(string desc)
        {
            Logs.Add(new LogEntry(LogEntryType.Warn, desc));
        }

        public void AddError(string desc)
        {
            Logs.Add(new LogEntry(LogEntryType.Error, desc));
        }

        public class LogEntry
        {
            public LogEntry(LogEntryType type, string description)
            {
                Type = type;
                Description = description;
            }

            /// <summary>
            /// Json.NET writes the entry type as its enum name, such as "Warn", rather than as its
            /// number.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public LogEntryType Type { get; private set; }
            public string Description { get; private set; }
        }

        public class Statistics
        {
            public int ImportedReports { get; set; }
            public int ImportedConnections { get; set; }
            public int ImportedFilters { get; set; }
            public int Warnings { get; set; }
            public int Errors { get; set; }
        }

        public enum LogEntryType
        {
            Info = 0,
            Warn = 1,
            Error = 2,
        }
    }
}
