/*
 * Single-value template leaf node. Its request carries the object id, the connection id, that id's
 * connection string and the execution id. The response's Value and DisplayValue are copied into a
 * content SingleValueNode along with the resolved connection string.
 */
using Garvovex.Printing;
using Garvovex.Printing.Trees.Content;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Content = Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Garvovex.Printing.Trees;

namespace Garvovex.Reporting.Reports.Tree.Template
{
	public class SingleValueNode : TemplateObjectLeafNode<SingleValueNode, SingleValueNodeSettings, Content.SingleValueNode, SingleValueNodeRequest, SingleValueNodeResponse>
    {
		public SingleValueNode(string templateId)
			: base(templateId)
		{
		}
        
        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
		{
			return new SingleValueNodeRequest(ObjectId, ConnectionId, transformationCtx.Configuration.ConnectionStrings[ConnectionId], transformationCtx.Configuration.ExecutionId);
		}

		public override Content.SingleValueNode ApplyResponse(SingleValueNodeResponse singleValueContentResponse, TcTransformationContext transformationCtx)
		{
			return new Content.SingleValueNode(this)
			{
                Value = singleValueContentResponse.Value,
                DisplayValue = singleValueContentResponse.DisplayValue,
                ConnectionString = transformationCtx.Configuration.GetConnectionString(ConnectionId)
            };
		}

		public override Content.SingleValueNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx)
		{
			// Every empty response throws NotSupportedException naming the template id, the object
			// id and the applied filters; EmptyStrategy is not consulted here.
			throw new System.NotSupportedException(string.Format("Cannot resolve content for node {0} (object: {1}) due to invalid selections:\n {2}", TemplateId, ObjectId, response.AppliedFilters));
		}
	}
}
