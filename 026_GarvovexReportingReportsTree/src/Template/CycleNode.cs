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
    /// Repeating node whose data arrives in pages. The first request asks for page 0, and later
    /// pages are fetched through NextPage placeholders.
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

        public virtual Guid ConnectionId { get; set; }
        
        public override IContentNodeRequest CreateContentNodeRequest(TcTransformationContext transformationCtx)
        {
            var connectionString = TcTransformationConfigHelper.GetConnectionString(transformationCtx.Configuration, ConnectionId);
            // The connection string is checked here only for the first page. NextPage requests
            // skip this check.
            if (connectionString == null)
                throw new Exception(string.Format("No connection string specified for connection id {0}", ConnectionId));

            return CreateCycleNodeRequest(transformationCtx, 0);
        }

        public abstract Engine.Messages.Requests.CycleNodeRequest CreateCycleNodeRequest(TcTransformationContext transformationCtx, int page);

        protected virtual void InitializeContentNode(TContentNode contentNode, CycleNodeResponse response, TcTransformationContext transformationCtx)
        {
        }

        public override IEnumerable<ContentNode> ApplyFailure(FailureContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            return ApplyResponse(response, transformationCtx);
        }

        /// <summary>
        /// Placeholder for the next page of a cycle. Its request asks the owning cycle for page
        /// _page, and its response becomes more item nodes of that cycle.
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
                // The response is applied as if by the owning cycle, and only its children are
                // kept, so the items join the existing cycle instead of nesting a new cycle node.
                var cycleNode = _cycleNode.ApplyResponse(response, transformationCtx).First();
                return cycleNode.HasChildren
                    ? cycleNode.Children.Where(cn => !((cn is TemplateNodeRef) && (((TemplateNodeRef)cn).Target is NextPage))).ToArray()
                    : Enumerable.Empty<ContentNode>();
            }

            public override IEnumerable<ContentNode> ApplyFailure(FailureContentNodeResponse response, TcTransformationContext transformationCtx)
            {
                // Failures are delegated to the owning cycle, so a failed page is handled like a
                // failed cycle.
                return _cycleNode.ApplyFailure(response, transformationCtx);
            }

            public override TemplateNode AddChild(TemplateNode child)
            {
                return base.AddChild(child);
            }
        }
    }

    }
