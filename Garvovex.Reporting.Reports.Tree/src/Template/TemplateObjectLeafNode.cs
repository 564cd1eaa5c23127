/*
 * Leaf template nodes tied to a source object. TemplateObjectLeafNode exposes the settings'
 * ObjectId, and TemplateContainedLeafNode adds the id of the template it belongs to. CellNode
 * sends its object, row, column and format settings in a CellNodeRequest and wraps the returned
 * bytes in a content CellNode. ColumnNode looks up its table's settings through the branch root,
 * requests this column within that table and merges the table's filter ids with its own. Unlike
 * CellNode, ColumnNode answers an empty response with an empty column instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    public abstract class TemplateObjectLeafNode<TTemplateNode, TOfficeTemplateNodeSettings, TContentNode,
        TContentRequest, TContentRespose> : TemplateLeafNode<TTemplateNode, TOfficeTemplateNodeSettings, TContentNode,
            TContentRequest, TContentRespose>, ITemplateObjectNode<TOfficeTemplateNodeSettings>
        where TTemplateNode : TemplateObjectLeafNode<TTemplateNode, TOfficeTemplateNodeSettings, TContentNode, TContentRequest, TContentRespose>
        where TOfficeTemplateNodeSettings : TemplateObjectNodeSettings, new()
        where TContentNode : ContentNode, IContentObjectNode<TTemplateNode>
        where TContentRequest : BaseContentNodeRequest
        where TContentRespose : BaseContentNodeResponse
    {
        protected TemplateObjectLeafNode(string templateId)
            : base(templateId)
        {
        }

        /// <summary>
        /// Read through the cached settings, so it follows whatever settings object is currently
        /// cached.
        /// </summary>
        public string ObjectId
        {
            get { return Settings.ObjectId; }
        }
    }

    public class CellNode : TemplateObjectLeafNode<CellNode, CellNodeSettings, Content.CellNode, Engine.Messages.Requests.CellNodeRequest,
        Engine.Messages.Responses.CellNodeResponse>
    {
        public CellNode(string templateId)
            : base(templateId)
        {
        }

        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            // The connection string is read directly from Configuration.ConnectionStrings by
            // ConnectionId, while ApplyResponse uses TcTransformationConfigHelper for the same
            // lookup.
            return new Engine.Messages.Requests.CellNodeRequest(ObjectId, ConnectionId, transformationCtx.Configuration.ConnectionStrings[ConnectionId],
                transformationCtx.Configuration.ExecutionId)
            {
                KeepSourceFormats = Settings.KeepSourceFormats,
                Row = Settings.Row,
                Column = Settings.Column,
                PropertyValues = Settings.PropertyValues,
                Format = Settings.Format
            };
        }

        public override Content.CellNode ApplyResponse(Engine.Messages.Responses.CellNodeResponse response, TcTransformationContext transformationCtx)
        {
            // The content node gets the response's raw bytes and the connection string resolved
            // for ConnectionId.
            return new Content.CellNode(this)
            {
                ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                RawBytes = response.RawBytes
            };
        }

        public override Content.CellNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            // An empty response cannot produce a cell. This throws NotSupportedException with the
            // template id, object id, row, column and response.AppliedFilters in the message.
            throw new NotSupportedException(string.Format("Cannot resolve content for node {0} (object: {1}, row {2}, column {3}) due to invalid selections:\n {4}", 
                TemplateId, ObjectId, Settings.Row, Settings.Column, response.AppliedFilters));
      }
    }

    public abstract class TemplateContainedLeafNode<TTemplateNode, TOfficeTemplateNodeSettings, TContentNode,
        TContentRequest, TContentRespose> : TemplateObjectLeafNode<TTemplateNode, TOfficeTemplateNodeSettings, TContentNode,
            TContentRequest, TContentRespose>, ITemplateContainedNode<TOfficeTemplateNodeSettings>
        where TTemplateNode : TemplateContainedLeafNode<TTemplateNode, TOfficeTemplateNodeSettings, TContentNode, TContentRequest, TContentRespose>
        where TOfficeTemplateNodeSettings : TemplateContainedNodeSettings, new()
        where TContentNode : ContentNode, IContentObjectNode<TTemplateNode>
        where TContentRequest : BaseContentNodeRequest
        where TContentRespose : BaseContentNodeResponse
    {
        protected TemplateContainedLeafNode(string templateId)
            : base(templateId)
        {
        }

        /// <summary>
        /// Id of the template this leaf belongs to. ColumnNode uses it to find its table's settings
        /// under the branch root.
        /// </summary>
        public string TemplateParentId
        {
            get { return Settings.TemplateParentId; }
        }
    }

    public class ColumnNode : TemplateContainedLeafNode<ColumnNode, ColumnNodeSettings, Content.ColumnNode,
        Engine.Messages.Requests.ColumnNodeRequest, Engine.Messages.Responses.ColumnNodeResponse>
    {
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public ColumnNode(string templateId)
            : base(templateId)
        {
        }
        
        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            // The table settings are found by TemplateParentId and ConnectionId. The request
            // targets the table's object id and carries the table's property values, while this
            // node's ObjectId is sent as ColumnId.
            var tableNodeSettings = this.GetBranchRootNode().GetSettings<TableNodeSettings>(TemplateParentId, ConnectionId);
            var tableObjectId = tableNodeSettings.ObjectId;
            var tablePropertyValues = tableNodeSettings.PropertyValues;

            return new Engine.Messages.Requests.ColumnNodeRequest(tableObjectId, ConnectionId,
                transformationCtx.Configuration.ConnectionStrings[ConnectionId],
                transformationCtx.Configuration.ExecutionId)
            {
                ColumnId = ObjectId,
                KeepSourceFormats = Settings.KeepSourceFormats,
                PropertyValues = Settings.PropertyValues,
                TablePropertyValues = tablePropertyValues,
                Format = Settings.Format
            };
        }

        public override IList<Guid> NodeFilterIds
        {
            get
            {
                // If there is no branch root, or the table settings or their filter ids are
                // missing, only this column's own filter ids are used.
                var branchRootNode = this.GetBranchRootNode();
                if (branchRootNode != null)
                {
                    var settings = branchRootNode.GetSettings<TableNodeSettings>(TemplateParentId, ConnectionId);
                    if (settings != null && settings.NodeFilterIds != null)
                        return settings.NodeFilterIds.Union(base.NodeFilterIds).ToList();
                }
                
                return base.NodeFilterIds;
            }
        }

        public override Content.ColumnNode ApplyResponse(Engine.Messages.Responses.ColumnNodeResponse response, TcTransformationContext transformationCtx)
        {
            // DataType is taken from the response along with the raw bytes.
            return new Content.ColumnNode(this)
            {
                ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                RawBytes = response.RawBytes,
                DataType = response.DataType
            };
        }

        /// <summary>
        /// An empty response still yields a column content node with zero bytes and
        /// ColumnType.Unknown, so the output gets an empty column rather than an exception.
        /// </summary>
        public override Content.ColumnNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            return new Content.ColumnNode(this)
            {
                ConnectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId),
                RawBytes = new byte[0],
                DataType = Engine.Messages.ColumnType.Unknown
            };
        }

    }
}
