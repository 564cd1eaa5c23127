/*
 * Request for one column of an object by column id, with a format, a flag to keep source formats,
 * and a separate bag of table property values that stays null unless a caller sets it.
 */
using System;
using System.Collections.Generic;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public class ColumnNodeRequest : ReportingObjectNodeRequest {
        public ColumnNodeRequest(string objectId, Guid connectionId, string connectionString, Guid executionId) : base(objectId, connectionId, connectionString, executionId) {
        }

        public string ColumnId { get; set; }
        public bool KeepSourceFormats { get; set; }
        public string Format { get; set; }
        public Dictionary<string, object> TablePropertyValues { get; set; }
    }
}
