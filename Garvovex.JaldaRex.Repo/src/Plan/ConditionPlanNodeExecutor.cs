/*
 * Runs condition evaluation by passing a node's whole batch of requests to the content resolver,
 * and logs the start and end of that work on the task execution. The constructor requires a
 * resolver, while the progress service is stored without a check. The pre- and post-processing
 * hooks write log entries only for nodes that carry an execution id.
 */
using Autofac.Features.Indexed;
using FluentNHibernate.Conventions;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;
using Garvovex.Reporting.Engine.Messages.Responses;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public class ConditionPlanNodeExecutor : BasePlanNodeExecutor<ConditionPlanNode, ConditionPlanNodeResponse>
    {
        private readonly IContentResolver _dispatcher;
        private readonly ITaskExecutionProgressService _progressService;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(ConditionPlanNodeExecutor));

        public ConditionPlanNodeExecutor(IContentResolver dispatcher, IIndex<Type, IPlanNodeExecutor> executors,
                                         ITaskExecutionProgressService progressService) : base(executors)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            _dispatcher = dispatcher;
            _progressService = progressService;
        }

        public override void Process(List<IContentNodeRequest> nodeRequests)
        {
            // An empty batch is never sent to the resolver, so a node with no requests does no
            // resolver work.
            if (nodeRequests.Any())
            {
                _dispatcher.Process(nodeRequests);
            }
        }

        public override void OnNodePreProcessing(ConditionPlanNode node)
        {
            if (node.ExecutionId.HasValue)
            {
                _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info,
                                                "Starting condition processing");
            }
        }

        public override void OnNodePostProcessing(ConditionPlanNode node, NextPlanStep result)
        {
            if (node.ExecutionId.HasValue)
            {
                // The finish line is logged only when the next step is ExecuteNextStep. Any other
                // result leaves the start entry without a matching finish entry.
                if (result is ExecuteNextStep)
                {
                    _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info,
                                                    "Finished condition processing");
                }
            }
        }
    }
}
