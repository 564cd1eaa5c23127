/*
 * Holds the input and outcome of importing an app from an uploaded file. AppImport names the app
 * and refers to the file by Guid. AppImportResult returns log entries, counts per kind of imported
 * item, warning and error totals, and the resulting app ID.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class AppImport
    {
        public string Name { get; set; }
        public Guid FileId { get; set; }
    }

    public class AppImportResult
    {
        public class LogEntry
        {
            public string Type { get; set; }
            public string Description { get; set; }
        }

        public class Statistics
        {
            public int ImportedReports { get; set; }
            public int ImportedConnections { get; set; }
            public int ImportedFilters { get; set; }
            public int Warnings { get; set; }
            public int Errors { get; set; }
        }

        public System.Collections.Generic.List<LogEntry> Logs { get; set; }
        public Statistics Stats { get; set; }
        public Guid AppId { get; set; }
    }
}
