/*
 * Before the base tree transformation runs, reshapes a report request's template tree so the
 * original template sits inside a chain of nested cycle dataset nodes, one per root cycle
 * property, beside a node that collects field and variable values for dynamic naming. Process
 * performs this restructuring and then hands the request to the base class. When the base class
 * reports completion or failure, the result is wrapped in a response and passed to the first
 * injected executor that accepts it, or a warning is logged if none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.JaldaRex.Common.Scheduler;
using Printing = Garvovex.Printing;
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.JaldaRex.Scheduler.Service
{
    using Garvovex.Printing;
    using TemplateNode = Garvovex.Printing.Trees.Template.TemplateNode;
    using SinglevalueTemplateNode = Garvovex.Reporting.Reports.Tree.Template.SingleValueNode;


    public class SchedulerTreeTransformationService : Printing.TreeTransformationService
    {
        /// <summary>
        /// Copied to a list once at construction, so the executors are enumerated a single time and
        /// their order is fixed; in both callbacks the first match wins.
        /// </summary>
        private readonly List<IResponseExecutor> _executors;
        private readonly NPLog _log = NPLogManager.GetLogger(typeof(SchedulerTreeTransformationService));

        public SchedulerTreeTransformationService(IContentResolver contentNodeResolverDispatcher, IEnumerable<IResponseExecutor> executors, IContentTimeoutService timeoutService)
            : base(contentNodeResolverDispatcher, timeoutService)
        {
            // Both checks run after the base constructor has already received timeoutService.
            if (executors == null)
            {
                throw new ArgumentNullException("executors");
            }

            if (timeoutService == null)
            {
                throw new ArgumentNullException("timeoutService");
            }
            _executors = executors.ToList();
        }

        public override void Process(IReportRequest reportRequest)
        {
            // Order matters: RestructureTree replaces reportRequest.Template.Tree.Root, so
            // base.Process sees the new tree only when called afterwards.
            RestructureTree(reportRequest);
            base.Process(reportRequest);
        }
        /// <summary>
        /// Builds ReportTreeRootNode, then RootCycleNode, then CYCLE_0, CYCLE_1 and so on nested in
        /// turn, then ReportContainerNode holding the original template root followed by
        /// DynamicNamingNode.
        /// </summary>
        protected void RestructureTree(IReportRequest reportRequest)
        {
            var templateRoot = reportRequest.Template.Tree.Root;

            var cycleRootNode = new RootCycleNode();

            // Tracks the deepest cycle node so far; each new cycle is added beneath it, so cycles
            // nest rather than becoming siblings.
            TemplateNode rootNode = cycleRootNode;

            var reportTreeRootNode = new ReportTreeRootNode(new List<TemplateNode> { cycleRootNode });
            var dynamicNamingNode = new DynamicNamingNode();
            var reportContainerNode = new ReportContainerNode();

            for (var index = 0; index < reportRequest.RootCycleproperties.Count; index++)
            {
                var property = reportRequest.RootCycleproperties[index];

                // With index 1 and FieldId "Amount", id is CYCLE_1 and fieldId is CYCLE_Amount_1;
                // the index keeps ids unique even when two properties share a FieldId.
                var id = "CYCLE_" + index;
                var fieldId = "CYCLE_" + property.FieldId + "_" + index;

                var cycleNode = new CustomDatasetNode(id) { ConnectionId = property.ConnectionId };

                // The settings array is copied and rebuilt each iteration with two entries
                // appended, dataset settings and field settings parented to that dataset, so n
                // properties add 2n entries to what RootCycleNode starts with.
                var templateNodes = cycleRootNode.TemplateNodeSettings.ToList();
                templateNodes.Add(new CustomDatasetNodeSettings
                {
                    ConnectionId = cycleNode.ConnectionId,
                    TemplateId = id
                });

                templateNodes.Add(new DatasetFieldNodeSettings
                {
                    ConnectionId = cycleNode.ConnectionId,
                    TemplateParentId = id,
                    TemplateId = fieldId,
                    ObjectId = property.FieldId
                });

                cycleRootNode.TemplateNodeSettings = templateNodes.ToArray();

                // The field node goes under dynamicNamingNode, not under its cycle, and refers to
                // the cycle only through TemplateParentId.
                var datasetFieldNode = new DatasetFieldNode(fieldId)
                {
                    ConnectionId = property.ConnectionId,
                    Settings = new DatasetFieldNodeSettings
                    {
                        ObjectId = property.FieldId,
                        TemplateParentId = id
                    }
                };

                dynamicNamingNode.AddChild(datasetFieldNode);
                rootNode.AddChild(cycleNode);
                rootNode = cycleNode;
            }

            // Only IxroRa variables with a connection become value nodes; all others are
            // skipped. A null VariableType would throw here.
            foreach (var variableBag in reportRequest.VariableValues)
            {
                if (variableBag.VariableType.Equals("IxroRa"))
                {
                    if (variableBag.ConnectionId.HasValue)
                    {
                        // Named after the variable, with ObjectId of the form V\ followed by that
                        // name.
                        var singleValueNodeResponse = new SinglevalueTemplateNode(variableBag.Name)
                        {
                            ConnectionId = variableBag.ConnectionId.Value,
                            Settings = new SingleValueNodeSettings
                            {
                                ObjectId = @"V\" + variableBag.Name,
                            }
                        };

                        dynamicNamingNode.AddChild(singleValueNodeResponse);
                    }
                }
            }

            // With no root cycle properties rootNode is still cycleRootNode, so the container
            // hangs directly under it; the original template root is added before the naming node.
            rootNode.AddChild(reportContainerNode);
            reportContainerNode.AddChild(templateRoot);
            reportContainerNode.AddChild(dynamicNamingNode);
            reportRequest.Template.Tree.Root = reportTreeRootNode;
        }
        public override void OnTransformationCompleted(IReportRequest reportRequest)
        {
            // Copies the request's fields into the response; EngineId is Guid.Empty and
            // Performance starts as a fresh RequestPerformance.
            var report = new ReportGenerationResponse(reportRequest)
            {
                ResponseMetadata = reportRequest.ResponseMetadata,
                Template = reportRequest.Template,
                OutputSettings = reportRequest.OutputSettings,
                ContentTree = reportRequest.ContentTree,
                Priority = reportRequest.Priority,
                Performance = new RequestPerformance(),

                TransformationId = reportRequest.TransformationId,
                EngineId = Guid.Empty,
                ConnectionId = reportRequest.ConnectionId,
                ConnectionString = reportRequest.ConnectionString
            };

            // Only the first accepting executor processes the response; if none accepts, the
            // response goes no further than the warning.
            var executor = _executors.FirstOrDefault(e => e.Accepts(report));
            if (executor != null)
            {
                executor.Process(report);
            }
            else
            {
                _log.WarnFormat("Cannot find an executor for ReportGenerationResponse with request id {0}", report.RequestId);
            }
        }

        public override void OnTransformationFailure(IReportRequest reportRequest, Exception exception)
        {
            // The failure is wrapped with its exception and goes through the same first-match
            // executor lookup as a completed report.
            var failure = new Printing.FailureContentNodeResponse(reportRequest, exception);

            var executor = _executors.FirstOrDefault(e => e.Accepts(failure));
            if (executor != null)
            {
                executor.Process(failure);
            }
            else
            {
                _log.Warn("No executor found for failure in tree transformation service", failure.LoggingContext());
            }
        }
    }
}
