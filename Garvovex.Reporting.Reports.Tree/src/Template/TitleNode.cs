/*
 * Template node for a title that requests the title for its object and connection ids and turns
 * the reply into a content title node holding the value and its display text.
 */
using Garvovex.Printing;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    public class TitleNode
        : TemplateObjectLeafNode<TitleNode, TitleNodeSettings, Content.TitleNode, TitleNodeRequest, TitleNodeResponse>
    {
        public TitleNode(string templateId) : base(templateId)
        {
        }

        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            var req = new TitleNodeRequest(
                ObjectId,
                ConnectionId,
                transformationCtx.Configuration.ConnectionStrings[ConnectionId],
                transformationCtx.Configuration.ExecutionId);
            return req;
        }

        /// <summary>
        /// Value and DisplayValue come straight from the response; the connection string is
        /// resolved through the configuration helper by ConnectionId.
        /// </summary>
        public override Content.TitleNode ApplyResponse(TitleNodeResponse response, TcTransformationContext transformationCtx)
        {
            var titleNode = new Content.TitleNode(this)
            {
                ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                Value = response.Value,
                DisplayValue = response.DisplayValue,
            };
            return titleNode;
        }

        /// <summary>
        /// An empty reply still yields a title node with blank value and display text, whatever the
        /// configured empty strategy.
        /// </summary>
        public override Content.TitleNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            var titleNode = new Content.TitleNode(this)
            {
                ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                Value = "",
                DisplayValue = ""
            };
            return titleNode;
        }
    }
}
