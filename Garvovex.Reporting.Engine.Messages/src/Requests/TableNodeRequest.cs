/*
 * Request for a table object that adds whether source formats are kept, an array of export formats
 * and a fallback mechanism; each stays at its default unless set.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests
{

    public class TableNodeRequest : ReportingObjectNodeRequest
    {
        public TableNodeRequest(string objectId, Guid connectionId, string connectionString, Guid executionId)
            : base(objectId, connectionId, connectionString, executionId)
        {
        }

        public bool KeepSourceFormats { get; set; }

        public TableExportedFormat[] ExportedFormatSequence { get; set; }

        public TableExportFallbackMechanism ExportFallbackMechanism { get; set; }
    }
}
