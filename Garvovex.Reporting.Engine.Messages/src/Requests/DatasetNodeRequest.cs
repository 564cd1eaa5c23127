/*
 * Request for one page of a dataset node that also lists the object ids of optional dataset field
 * nodes to fetch with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Reporting.Engine.Messages.Requests;

namespace Garvovex.Reporting.Engine.Messages.Requests
{
    public class DatasetNodeRequest: CycleObjectNodeRequest
    {
        private readonly string[] _optionalDatasetFieldNodeObjectIds;

        public DatasetNodeRequest(Guid connectionId, string connectionString, string objectId, int page, IEnumerable<string> optionalDatasetFieldNodeObjectIds, Guid executionId)
            : base(connectionId, connectionString, objectId, page, executionId)
        {
            // GetType returns the runtime type, so a subclass puts its own full name in front of
            // the object id.
            this.StatsCorrelationId = this.GetType().FullName + "." + objectId;
            // A null id list becomes an empty array, so the property never returns null.
            this._optionalDatasetFieldNodeObjectIds = (optionalDatasetFieldNodeObjectIds ?? Enumerable.Empty<string>()).ToArray();
        }

        public string[] OptionalDatasetFieldNodeObjectIds
        {
            get { return this._optionalDatasetFieldNodeObjectIds; }
        }
    }
}
