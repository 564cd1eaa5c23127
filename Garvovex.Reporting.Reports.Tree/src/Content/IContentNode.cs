/*
 * Gives a content node's connection string and its source template node.
 */
using System;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Reporting.Reports.Tree.Content
{
    public interface IContentNode
    {
        String ConnectionString { get; }

        ITemplateNode TemplateNode { get; }
    }
}
