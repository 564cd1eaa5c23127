/*
 * Resolves a task's filters by forwarding the node's whole batch of requests to the content
 * resolver. The constructor rejects a null resolver. An empty batch is not forwarded, so such a
 * node sends nothing to the resolver.
 */
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.Reporting.Engine.Messages.Responses;
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Service;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Repo.Model;
using System.Runtime.CompilerServices;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public class TaskFilterMaterializationPlanNodeExecutor : BasePlanNodeExecutor<TaskFilterMaterializationPlanNode, FilterMaterializationResponse>
    {
        private IContentResolver _dispatcher;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(TaskFilterMaterializationPlanNodeExecutor));

        public TaskFilterMaterializationPlanNodeExecutor(IContentResolver dispatcher, IIndex<Type, IPlanNodeExecutor> executors) 
            : base(executors)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            _dispatcher = dispatcher;
        }

        public override void Process(List<IContentNodeRequest> nodeRequests)
        {
            if (nodeRequests.Any())
            {
                _dispatcher.Process(nodeRequests);
            }
        }
    }
}
