/*
 * Request for an object's field values narrowed by filter text. Its correlation id is the fixed
 * prefix plus the object id, for example "FieldFiltredValuesExecution.LB01" for object LB01.
 */
using System;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public class FieldFiltredValuesRequest : ObjectContentRequest {
        public const string StatsCorrelationIdVal = "FieldFiltredValuesExecution";

        public FieldFiltredValuesRequest(Guid connectionId, string objectId, string connectionString, Guid executionId) : base(connectionId, objectId, connectionString, executionId) {
            StatsCorrelationId = StatsCorrelationIdVal + "." + objectId;
        }

        public string FilterText { get; set; }
    }
}
