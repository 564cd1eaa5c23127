/*
 * Generates report content by handing ReportGenerationRequests to the tree transformation service.
 * It also routes any response that service accepts back to the service instead of the base
 * handling. Both services are injected through settable properties, not the constructor, so they
 * must be assigned before any method here runs. The pre- and post-processing hooks log content
 * resolution for nodes that carry an execution id.
 */
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;
using System;
using System.Collections.Generic;

namespace Garvovex.JaldaRex.Repo.Plan
{
    internal class ReportGenerationPlanNodeExecutor : BasePlanNodeExecutor<ReportGenerationPlanNode, ReportGenerationResponse>
    {
        public ITreeTransformationService TreeTransformationService { get; set; }
        public ITaskExecutionProgressService ProgressService { get; set; }

        public ReportGenerationPlanNodeExecutor(IIndex<Type, IPlanNodeExecutor> executors) : base(executors) { }

        public override bool Accepts(IContentNodeResponse response)
        {
            // The executor claims responses of its own type and also any response the
            // transformation service accepts. The service's responses therefore reach the Process
            // override below.
            return base.Accepts(response) || TreeTransformationService.Accepts(response);
        }

        public override void Process(IContentNodeResponse response)
        {
            // The service is checked first, so a response accepted by both goes to the service and
            // never to base.Process.
            if (TreeTransformationService.Accepts(response))
            {
                TreeTransformationService.Process(response);
                return;
            }

            base.Process(response);
        }

        public override void Process(List<IContentNodeRequest> requests)
        {
            foreach (IContentNodeRequest request in requests)
            {
                var reportRequest = request as ReportGenerationRequest;
                // Any other request type throws. Requests earlier in the list were already sent to
                // the service.
                if (reportRequest == null)
                {
                    throw new ArgumentException("Request cannot be handled by ReportGeneration plan executor");
                }

                TreeTransformationService.Process(reportRequest);
            }
        }

        public override void OnNodePreProcessing(ReportGenerationPlanNode node)
        {
            if(node.ExecutionId.HasValue)
            {
                string logMessage = string.Format("Starting content resolution for report {0}", node.ReportId);
                ProgressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info, logMessage);   
            }
        }

        public override void OnNodePostProcessing(ReportGenerationPlanNode node, NextPlanStep result)
        {
            if(node.ExecutionId.HasValue)
            {
                string logMessage = string.Format("Finished content resolution for report {0}", node.ReportId);
                ProgressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info, logMessage);
            }
        }
    }
}
