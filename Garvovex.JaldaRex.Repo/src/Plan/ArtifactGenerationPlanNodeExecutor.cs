/*
 * Plan node executor for artifact generation. For each generation request in a batch it sends a
 * production message to the engines. If sending fails, it sends the scheduler a failure response
 * for that request. Failure requests are turned into responses at once and go through the response
 * path. The response path writes to the execution log, then lets the base executor apply the
 * response to its node. The pre- and post-processing hooks add start and finish entries to that
 * log.
 */
using System;
using System.Linq;
using Autofac.Features.Indexed;
using Garvovex.JaldaRex.Common.Messages;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.JaldaRex.Repo.Service;
using Garvovex.Printing;

namespace Garvovex.JaldaRex.Repo.Plan
{
    public class ArtifactGenerationPlanNodeExecutor : BasePlanNodeExecutor<ArtifactGenerationPlanNode, ArtifactGenerationResponse>
    {
        private readonly IContentProductionRabbitTopology _topology;
        private readonly ITaskExecutionProgressService _progressService;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof (ArtifactGenerationPlanNodeExecutor));

        public ArtifactGenerationPlanNodeExecutor(IContentProductionRabbitTopology topology, IIndex<Type, IPlanNodeExecutor> executors, 
            ITaskExecutionProgressService progressService) : base(executors)
        {
            // Both collaborators are checked here because every path through this class uses them.
            if (topology == null)
                throw new ArgumentNullException("topology");

            if (progressService == null)
                throw new ArgumentNullException("progressService");

            _topology = topology;
            _progressService = progressService;
        }

        /// <summary>
        /// Requests of other types in the list are ignored. All generation requests are handled
        /// before any failure requests.
        /// </summary>
        public override void Process(System.Collections.Generic.List<IContentNodeRequest> requests)
        {
            foreach (ArtifactGenerationRequest req in requests.OfType<ArtifactGenerationRequest>())
            {
                try
                {
                    // Each request travels inside its own message, so an error while sending one
                    // affects only that request.
                    var genRequestMessage = new ReportProductionRequestMessage
                    {
                        ReportRequest = req
                    };
                    _log.DebugFormat("Starting content production for ReportRequest {0}", req.RequestId, req.LoggingContext());
                    _topology.SendRequestToEngines(new EasyNetQ.Message<ReportProductionRequestMessage>(genRequestMessage));
                }
                catch (Exception e)
                {
                    // The logged message combines the exception with the request id.
                    var errorMessage = e.GetErrorMessage(string.Format("Failed content production for ReportRequest {0}", req.RequestId));
                    _log.WarnFormat(errorMessage);

                    // When sending fails, a response with GenerationException set goes back to the
                    // scheduler. That request still gets a response even though the engines never
                    // saw it.
                    var responseMessage = new ReportProductionResponseMessage
                    {
                        Response = new ArtifactGenerationResponse(req)
                        {
                            GenerationException = e.Message
                        }
                    };
                    _topology.SendResponseToScheduler(new EasyNetQ.Message<ReportProductionResponseMessage>(responseMessage));
                }
            }

            // Each failure request becomes a response through the Process(IContentNodeResponse)
            // overload below, so it is logged and applied to its node like a real response.
            foreach (ArtifactFailureRequest req in requests.OfType<ArtifactFailureRequest>())
            {
                Process(new ArtifactGenerationResponse(req));
            }
        }

        public override void Process(IContentNodeResponse response)
        {
            var artifactResponse = response as ArtifactGenerationResponse;
            // Only generation responses that report a failed generation and carry a non-empty
            // ExecutionId are written to the execution log.
            if (artifactResponse != null && !artifactResponse.IsCorrectGeneration() && response.ExecutionId != Guid.Empty)
            {
                try
                {
                    _progressService.OnExecutionLog(response.ExecutionId, TaskExecutionLogLevel.Warn, string.Format("WARN: error during report generation: {0}",
                        artifactResponse.GenerationException));
                }
                catch (Exception ex)
                {
                    _log.Warn(ex.GetErrorMessage());
                }
            }
            
            // Finds the waiting node and applies the response even when no log entry was written.
            base.Process(response);
        }

        /// <summary>
        /// Writes the start entry only when the node carries an execution id.
        /// </summary>
        public override void OnNodePreProcessing(ArtifactGenerationPlanNode node)
        {
            if (node.ExecutionId != null)
            {
                _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info, "Starting content production");
            }
        }

        /// <summary>
        /// Writes the finish entry only when applying the response led to an ExecuteNextStep.
        /// </summary>
        public override void OnNodePostProcessing(ArtifactGenerationPlanNode node, NextPlanStep result)
        {
            if (node.ExecutionId != null && result is ExecuteNextStep)
            {
                _progressService.OnExecutionLog(node.ExecutionId.Value, TaskExecutionLogLevel.Info, "Finished content production");
            }
        }
    }
}
