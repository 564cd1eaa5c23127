/*
 * Response to a condition plan request: a map from Guid to bool. The request-bound constructor
 * starts it empty, while the protected JSON constructor leaves it null unless the JSON sets it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing;

namespace Garvovex.Reporting.Engine.Messages.Responses
{
    public class ConditionPlanNodeResponse : BaseContentNodeResponse
    {

        [JsonConstructor]
        protected ConditionPlanNodeResponse()
        {
        }

        public ConditionPlanNodeResponse(IContentNodeRequest request) : base(request)
        {
            ValueMap = new Dictionary<Guid, bool>();
        }

        public Dictionary<Guid, bool> ValueMap { get; set; }
    }
}
