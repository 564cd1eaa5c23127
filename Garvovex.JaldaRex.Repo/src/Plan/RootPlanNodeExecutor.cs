/*
 * Starts a plan by turning each RootPlanNodeRequest into a RootPlanNodeResponse and passing it to
 * the base Process overload. The first request of another type throws ArgumentException. Responses
 * already emitted for earlier requests stand, and the remaining requests are skipped.
 */
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public class RootPlanNodeExecutor : BasePlanNodeExecutor<RootPlanNode, RootPlanNodeResponse>
    {
        public RootPlanNodeExecutor(IIndex<Type, IPlanNodeExecutor> executors) : base(executors)
        {
        }

        public override void Process(List<IContentNodeRequest> requests)
        {
            requests.ForEach(
                req =>
                    {
                        if (!(req is RootPlanNodeRequest))
                        {
                            throw new ArgumentException("Request cannot be processed by executor");
                        }

                        var response = new RootPlanNodeResponse(req);
                        Process(response);
                    });
        }
    }
}
