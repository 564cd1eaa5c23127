/*
 * Request for one cell of an object at a given row and column, with a format and a flag to keep
 * source formats; the correlation id comes from the base class.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public class CellNodeRequest : ReportingObjectNodeRequest {
        public CellNodeRequest(string objectId, Guid connectionId, string connectionString, Guid executionId) : base(objectId, connectionId, connectionString, executionId) {
        }

        public int Row { get; set; }
        public int Column { get; set; }
        public bool KeepSourceFormats { get; set; }
        public string Format { get; set; }
    }
}
