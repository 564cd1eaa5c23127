/*
 * Closes a plan branch: each request becomes an EndPlanNodeResponse, and the node's final progress
 * share is recorded. OnNodePreProcessing logs the branch completion and then adds the progress
 * share together with a status text. It does both only when the node carries an execution id.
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
    public class EndPlanNodeExecutor : BasePlanNodeExecutor<EndPlanNode, EndPlanNodeResponse>
    {
        private ITaskExecutionProgressService _progressService;

        public EndPlanNodeExecutor(ITaskExecutionProgressService progressService, IIndex<Type, IPlanNodeExecutor> executors)
             : base(executors)
        {
            if (progressService == null)
            {
                throw new ArgumentNullException("progressService");
            }

            _progressService = progressService;
        }

        public override void Process(List<IContentNodeRequest> requests)
        {
            // A request of any other type throws ArgumentException. Requests earlier in the list
            // have already produced their responses, and later ones are not processed.
            requests.ForEach(req =>
                                 {
                                     if (!(req is EndPlanNodeRequest))
                                     {
                                         throw new ArgumentException("Request cannot be processed by executor");
                                     }

                                     var response = new EndPlanNodeResponse(req);
                                     Process(response);
                                 });
        }

        public override void OnNodePreProcessing(EndPlanNode node)
        {
            if (node.ExecutionId.HasValue)
            {
                string logMessage = "Plan branch execution completed";
                _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info, logMessage);

                // The warning status uses the enum member's name as its text, and a clean finish
                // uses a fixed sentence. This string is what AddCompletionPercentage receives.
                var status = node.CompletedWithWarnings ? TaskExecution.TaskExecutionStatus.CompletedWithWarning.ToString() : "Task execution ended succesfully";        

                _progressService.AddCompletionPercentage(node.ExecutionId.Value, node.NodeProgress, status, node.ProgressTolerance);
            }
        }
    }
}
