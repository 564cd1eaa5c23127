/*
 * Template node for a single dataset field: it builds a request that names its object, connection
 * and execution, and it turns the engine's reply into a content node carrying the field's raw
 * value, display text and connection string, while an empty reply is treated as an error.
 */
using System;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Printing.Trees;
using Garvovex.Reporting.Common;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    public class DatasetFieldNode : TemplateContainedLeafNode<DatasetFieldNode, DatasetFieldNodeSettings, Content.DatasetFieldNode, DatasetFieldNodeRequest, DatasetFieldNodeResponse>
    {
        public DatasetFieldNode(string templateId)
            : base(templateId)
        {
        }

        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            // The connection string is taken from the configuration's ConnectionStrings, keyed by
            // this node's ConnectionId, and is sent with the request.
            return new DatasetFieldNodeRequest(ObjectId, ConnectionId, transformationCtx.Configuration.ConnectionStrings[ConnectionId], transformationCtx.Configuration.ExecutionId);
        }

        public override Content.DatasetFieldNode ApplyResponse(DatasetFieldNodeResponse response, TcTransformationContext transformationCtx)
        {
            // Delegates to the overload below, so a field value from a response and one supplied
            // directly build the same content node.
            return ApplyResponse(response.Value, transformationCtx);
        }

        /// <summary>
        /// A null field value gives a content node whose Value and DisplayValue are both null
        /// instead of failing; the raw value is read through the FilterFieldValue base type.
        /// </summary>
        public virtual Content.DatasetFieldNode ApplyResponse(DescriptiveFilterFieldValue descriptiveFilterFieldValue, TcTransformationContext transformationCtx)
        {
            return new Content.DatasetFieldNode(this)
            {
                ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                Value = descriptiveFilterFieldValue == null ? null : ((FilterFieldValue)descriptiveFilterFieldValue).Value,
                DisplayValue = descriptiveFilterFieldValue == null ? null : descriptiveFilterFieldValue.DisplayValue
            };
        }

        public override Content.DatasetFieldNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            // An empty response means the applied filters resolved no content, so this node cannot
            // produce a value; the message lists those filters.
            throw new NotSupportedException(string.Format("Cannot resolve content for node {0} (object: {1}) due to invalid selections:\n {2}", TemplateId, ObjectId, response.AppliedFilters));
        }
    }
}
