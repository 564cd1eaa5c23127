/*
 * Turns each TaskExecutionPlanNodeRequest into a TaskExecutionPlanNodeResponse and passes it to
 * the base Process overload. A request of any other type throws ArgumentException and stops the
 * loop. Requests handled before it keep the responses they already produced.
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
    public class TaskExecutionPlanNodeExecutor : BasePlanNodeExecutor<TaskExecutionPlanNode, TaskExecutionPlanNodeResponse>
    {
        public TaskExecutionPlanNodeExecutor(IIndex<Type, IPlanNodeExecutor> executors) : base(executors)
        {
        }

        public override void Process(List<IContentNodeRequest> requests)
        {
            requests.ForEach(
                req =>
                    {
                        if (!(req is TaskExecutionPlanNodeRequest))
                        {
                            throw new ArgumentException("Request cannot be processed by executor");
                        }

                        var response = new TaskExecutionPlanNodeResponse(req);
                        Process(response);
                    }); 
        }
    }
}
