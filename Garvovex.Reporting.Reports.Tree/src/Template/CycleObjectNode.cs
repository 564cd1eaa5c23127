/*
 * Abstract base for template cycle nodes that iterate over a named object; it adds only a settable
 * ObjectId to CycleNode and ties the four generic types together, so the template node type refers
 * to itself and the content and item content types are the matching content-side classes with
 * parameterless constructors.
 */
using System.Collections.Generic;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    public abstract class CycleObjectNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> : CycleNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> where TTemplateNode : CycleObjectNode<TTemplateNode, TResponse, TContentNode, TItemContentNode> where TResponse : CycleNodeResponse where TContentNode : Content.CycleObjectNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new() where TItemContentNode : CycleObjectItemNode<TTemplateNode, TResponse, TContentNode, TItemContentNode>, new()
    {
        protected CycleObjectNode(IEnumerable<TemplateNode> children)
          : base(children)
        {
        }

        public virtual string ObjectId { get; set; }
    }
}
