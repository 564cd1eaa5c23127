/*
 * Base for reporting node requests. It adds a bag of property values that stays null until a
 * caller assigns one.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public abstract class ReportingNodeRequest : BaseContentNodeRequest {
        protected ReportingNodeRequest(Guid connectionId, string connectionString, Guid executionId) : base(connectionId, connectionString, executionId) {
        }

        public Dictionary<string, object> PropertyValues { get; set; }
    }
}
