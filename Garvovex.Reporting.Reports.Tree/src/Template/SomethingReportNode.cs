/*
 * Template node for an entity report that turns its object and connection ids and the configured
 * output settings into a request, then turns the engine's reply into content nodes. A report
 * response becomes one content report node carrying the format and raw bytes. An empty or failure
 * response becomes a single failed report node holding an exception, and any other response type
 * throws. Failures reach the same switch through ApplyFailure.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Engine.Messages;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    public class SomethingReportNode : OnlineTemplateNode
    {
        public SomethingReportNode() : base((IEnumerable<TemplateNode>)null)
        {
        }

        public string ObjectId { get; set; }

        public Guid ConnectionId { get; set; }

        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            // The configuration's output settings are read as entity report settings; a missing
            // Dpi is sent as 0, and the connection string is the one keyed by ConnectionId.
            var outputSettings = transformationCtx.Configuration.OutputSettings as SomethingReportOutputSettings;
            return new SomethingReportNodeRequest(
                ObjectId,
                ConnectionId,
                outputSettings.OutputFormat,
                outputSettings.Dpi ?? 0,
                outputSettings.Properties,
                transformationCtx.Configuration.ConnectionStrings[ConnectionId],
                transformationCtx.Configuration.ExecutionId);
        }

        public override IEnumerable<ContentNode> ApplyResponse(IContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            switch (response)
            {
                case SomethingReportNodeResponse something_report:
                    return new[] { ApplyResponse(something_report, transformationCtx) };

                case EmptyContentNodeResponse _:
                case FailureContentNodeResponse _:
                    // Only one of the two casts succeeds here; a failure keeps its own exception,
                    // while an empty reply gets a new exception listing the applied filters.
                    var empty = response as EmptyContentNodeResponse;
                    var failure = response as FailureContentNodeResponse;
                    var exn = (failure != null)
                        ? failure.Exception
                        : new Exception($"Cannot resolve entity report for object {ObjectId} due to invalid selections:\n {empty.AppliedFilters}");
                    // The failed node points back to this template node so the failure stays tied
                    // to it.
                    return new List<ContentNode>() { new FailedReportNode(exn) { TemplateNode = this } };

                default:
                    var errMsg = $"Wrong content node response type in entity report for object {ObjectId}: {response.GetType()}";
                    throw new ArgumentException(errMsg);
            }

        }

        public Content.SomethingReportNode ApplyResponse(SomethingReportNodeResponse response, TcTransformationContext transformationCtx)
        {
            return new Content.SomethingReportNode
            {
                TemplateNode = this,
                ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                ReportFormat = response.ReportFormat,
                RawBytes = response.RawBytes,
            };
        }

        /// <summary>
        /// The cast picks the general overload, whose switch sends the failure to the failed report
        /// node case.
        /// </summary>
        public override IEnumerable<ContentNode> ApplyFailure(FailureContentNodeResponse response, TcTransformationContext transformationCtx) =>
            ApplyResponse((IContentNodeResponse)response, transformationCtx);
    }
}
