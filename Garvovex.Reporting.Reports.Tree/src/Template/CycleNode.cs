/*
 * Builds the content for a repeating template section by fetching rows from a data connection one
 * page at a time. CreateContentNodeRequest checks the connection and asks the subclass for page 0.
 * ApplyResponse turns a page's response into one content node that holds an item node per row;
 * each item gets a row filter and references to the child templates that are not dataset fields.
 * For each later page a private NextPage node is referenced. When a NextPage is resolved, it asks
 * the same cycle node for its page and returns only that page's item nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Content;
using ContentNode = Garvovex.Printing.Trees.Content.ContentNode;
using TemplateNode = Garvovex.Printing.Trees.Template.TemplateNode;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    /// <summary>
    /// The first type argument is the concrete subclass itself, so ApplyResponse can pass this as
    /// TTemplateNode to the content-node factories.
    /// </summary>
    public abstract class CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> : OnlineTemplateNode
        where TTemplateNode : CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>
        where TResponse : CycleNodeResponse
        where TContentNode : Content.CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
        where TItemContentNode : Content.CycleItemNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
    {
        protected CycleNode(IEnumerable<TemplateNode> children)
            : base(children)
        {
        }

        /// <summary>
        /// Identifies the connection for two things: the connection-string check before a request,
        /// and every row filter field built in ApplyResponse.
        /// </summary>
        public virtual Guid ConnectionId { get; set; }
        
        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            // The looked-up string is only checked here, so a missing entry fails before any page
            // is requested.
            var connectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId);
            if (connectionString == null)
                throw new Exception(string.Format("No connection string specified for connection id {0}", ConnectionId));

            // The first request is always page 0; later pages come from the NextPage nodes that
            // ApplyResponse creates.
            return CreateCycleNodeRequest(transformationCtx, 0);
        }

        /// <summary>
        /// Builds the engine request for one page, where page is 0-based: 0 comes from
        /// CreateContentNodeRequest and 1 and up come from NextPage.
        /// </summary>
        public abstract Engine.Messages.Requests.CycleNodeRequest CreateCycleNodeRequest(TcTransformationContext transformationCtx, int page);

        /// <summary>
        /// Hook for subclasses. It runs after the content node has its template and filter but
        /// before any item nodes are added.
        /// </summary>
        protected virtual void InitializeContentNode(TContentNode contentNode, CycleNodeResponse response, TcTransformationContext transformationCtx)
        {
        }

        public override IEnumerable<ContentNode> ApplyFailure(FailureContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            // A failure goes through the same ApplyResponse handling as a normal answer.
            return ApplyResponse(response, transformationCtx);
        }

        /// <summary>
        /// One content node for the answered page, with an item node per row. Each item selects its
        /// row's dataset field values on top of the parent's filters and refers to the template
        /// children that are not this node's own dataset fields (the item makes those from its
        /// row). A NextPage reference is added for every page after the first; re-applied pages
        /// drop them again (see NextPage).
        /// </summary>
        public TContentNode ApplyResponse(TResponse response, TcTransformationContext transformationCtx)
        {
            var fieldIds = response.DatasetFieldIds;
            var fieldValues = response.DatasetFieldValues;
            var contentNode = Content.CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>.New((TTemplateNode)this, response.FieldIds);
            contentNode.TemplateNode = this;
            // Without a parent content node, the rows start from an empty filter sequence. The
            // same parent filter is the base for every item's filter.
            var parentFilter = transformationCtx.ParentContentNode?.Filter ?? new FilterSequence();
            contentNode.Filter = parentFilter;
            InitializeContentNode(contentNode, response, transformationCtx);

            // Stays null when the concrete node is not an ITemplateNode. In that case the filter
            // below drops only dataset field nodes whose TemplateParentId is null.
            var templateId = (this as ITemplateNode)?.TemplateId;
            var childTemplates = HasChildren
                ? Children.Where(c => !(c is DatasetFieldNode datasetFieldNode && datasetFieldNode.TemplateParentId == templateId)).ToArray()
                : new TemplateNode[0];

            // The row count comes from FieldValues, but the values are read from
            // DatasetFieldValues. Rows beyond the end of DatasetFieldValues get an empty value
            // array, so they add no filter fields.
            for (var rowIndex = 0; rowIndex < response.FieldValues.Length; rowIndex++)
            {
                var rowValues = rowIndex < fieldValues.Length ? fieldValues[rowIndex] : new FilterFieldValue[0];
                // Pairs dataset field ids with the row's values by index and skips null or missing
                // values. For example, ids [A, B, C] with values [x, null] give a single filter
                // field, A = x.
                var rowFilter = new Filter(fieldIds
                    .Select((fieldId, index) => new { fieldId, value = index < rowValues.Length ? rowValues[index] : null })
                    .Where(fv => fv.value != null)
                    .Select(fv => new FilterField(fv.fieldId, ConnectionId, true, new[] { fv.value })));
                var itemNode = Content.CycleItemNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>.New(
                    (TTemplateNode)this, parentFilter.AddFilters(rowFilter), fieldIds, rowValues, rowIndex, response, transformationCtx);
                // The same childTemplates array is attached as references under every row's item
                // node.
                itemNode.AddChildRangeAsRef(childTemplates);
                contentNode.AddChild(itemNode);
            }

            // A null TotalPages counts as one page. With TotalPages 3 this adds NextPage nodes for
            // pages 1 and 2; with one page it adds none.
            for (var page = 1; page < (response.TotalPages ?? 1); page++)
                contentNode.AddChildAsRef(new NextPage(this, page));

            return contentNode;
        }

        /// <summary>
        /// Placeholder for a later page of its cycle node. It is created without children and hands
        /// request, response and failure handling to that node.
        /// </summary>
        private class NextPage : OnlineTemplateNode
        {
            private readonly CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> _cycleNode;
            private readonly int _page;

            public NextPage(CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> cycleNode, int page)
                : base(null)
            {
                _cycleNode = cycleNode;
                _page = page;
            }

            public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
            {
                return _cycleNode.CreateCycleNodeRequest(transformationCtx, _page);
            }

            public override IEnumerable<ContentNode> ApplyResponse(IContentNodeResponse response, TcTransformationContext transformationCtx)
            {
                // Rebuilding a later page also re-adds NextPage references for every page, so they
                // are filtered out here. Only the first content node's item children are returned,
                // and a page without children yields nothing.
                var cycleNode = _cycleNode.ApplyResponse(response, transformationCtx).First();
                return cycleNode.HasChildren
                    ? cycleNode.Children.Where(cn => !((cn is TemplateNodeRef) && (((TemplateNodeRef)cn).Target is NextPage))).ToArray()
                    : Enumerable.Empty<ContentNode>();
            }

            public override IEnumerable<ContentNode> ApplyFailure(FailureContentNodeResponse response, TcTransformationContext transformationCtx)
            {
                // Unlike ApplyResponse, this returns the owning node's failure result without
                // filtering.
                return _cycleNode.ApplyFailure(response, transformationCtx);
            }

            public override TemplateNode AddChild(TemplateNode child)
            {
                return base.AddChild(child);
            }
        }
    }

    }
