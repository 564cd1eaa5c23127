/*
 * Template node for a table that builds a table request from its object and connection ids and the
 * table settings. It turns the engine's reply into a content table node carrying the raw bytes and
 * exported format. An empty reply is handled by the configured empty strategy, which either fails
 * the parent's report branch or yields an empty table node.
 */
using System;
using Garvovex.Printing;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    public class TableNode
        : TemplateObjectLeafNode<TableNode, TableNodeSettings, Content.TableNode, TableNodeRequest, TableNodeResponse>
    {
        public TableNode(string templateId) : base(templateId)
        {
        }


        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            // Settings supply the export options and property values that go alongside the ids,
            // connection string and execution id.
            var req = new TableNodeRequest(
                ObjectId,
                ConnectionId,
                transformationCtx.Configuration.ConnectionStrings[ConnectionId],
                transformationCtx.Configuration.ExecutionId)
            {
                KeepSourceFormats = Settings.KeepSourceFormats,
                ExportedFormatSequence = Settings.ExportedFormatSequence,
                ExportFallbackMechanism = Settings.ExportFallbackMechanism,
                PropertyValues = Settings.PropertyValues,
            };
            return req;
        }


        public override Content.TableNode ApplyResponse(TableNodeResponse response, TcTransformationContext transformationCtx)
        {
            var tableNode = new Content.TableNode(this)
            {
                ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                RawBytes = response.RawBytes,
                ExportedFormat = response.ExportedFormat,
            };
            return tableNode;
        }


        public override Content.TableNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            // FailChildBranch fails the parent content node's branch and returns null; NullNode
            // and EmptyNode both return a table node with zero bytes and Unknown format; any other
            // strategy returns null.
            switch (transformationCtx.Configuration.EmptyStrategy)
            {
                case ContentNodeEmptyStrategy.FailChildBranch:
                    // The message names the applied filters, so the failure shows which selections
                    // left the table empty.
                    var exn = new Exception($"Invalid selections are applied to chart {ObjectId}: {response.AppliedFilters}");
                    transformationCtx.ParentContentNode.FailReportBranch(exn);
                    return null;

                case ContentNodeEmptyStrategy.NullNode:
                case ContentNodeEmptyStrategy.EmptyNode:
                    var chart = new Content.TableNode(this)
                    {
                        ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                        RawBytes = new byte[0],
                        ExportedFormat = Engine.Messages.Requests.TableExportedFormat.Unknown,
                    };
                    return chart;

                default:
                    return null;
            }
        }

    }
}
