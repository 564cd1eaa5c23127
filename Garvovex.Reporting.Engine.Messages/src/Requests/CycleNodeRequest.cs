/*
 * Base for paged content requests. It stores the page number read-only and marks every such
 * request as able to trigger further requests.
 */
using System;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Requests {
    public abstract class CycleNodeRequest : BaseContentNodeRequest {
        protected CycleNodeRequest(Guid connectionId, string connectionString, int page, Guid executionId)
            : base(connectionId, connectionString, executionId) {
            _page = page;
            ConnectionId = connectionId;
            CanTriggerMoreRequests = true;
        }

        private readonly int _page;

        public int Page {
            get { return _page; }
        }
    }
}
