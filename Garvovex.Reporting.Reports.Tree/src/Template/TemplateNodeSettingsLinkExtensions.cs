using Garvovex.Printing.Trees.Template;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    /// <summary>
    /// Where a template node's settings live: under a branch root they are kept by the branch root,
    /// keyed by TemplateId; a node with no branch root keeps its own.
    /// </summary>
    internal static class TemplateNodeSettingsLinkExtensions
    {
        /// <summary>
        /// The settings the branch root keeps for the node, made there when missing; without a
        /// branch root, defaultSettings or new settings for the node's TemplateId and ConnectionId.
        /// </summary>
        public static TSettings GetOrCreateSettings<TNode, TSettings>(this TNode @this, TSettings defaultSettings)
            where TNode : TemplateNode, ITemplateNode<TSettings>
            where TSettings : TemplateNodeSettings, new()
        {
            var branchRootNode = @this.GetBranchRootNode();
            if (branchRootNode != null)
                return branchRootNode.GetSettings<TSettings>(@this.TemplateId, @this.ConnectionId);

            var settings = defaultSettings ?? new TSettings { TemplateId = @this.TemplateId, ConnectionId = @this.ConnectionId };
            ((ITemplateNodeSettingsInternals)settings).SetRootNode(@this);
            return settings;
        }

        /// <summary>
        /// Gives the node settings: they take the node's TemplateId (and its ConnectionId when they
        /// name none), are handed to the branch root when there is one, and replace the node's
        /// cached settings.
        /// </summary>
        public static void SetSettings<TNode, TSettings>(this TNode @this, TSettings settings)
            where TNode : TemplateNode, ITemplateNode<TSettings>
            where TSettings : TemplateNodeSettings, new()
        {
            if (settings == null) throw new System.ArgumentNullException(nameof(settings));

            settings.TemplateId = @this.TemplateId;
            if (settings.ConnectionId == System.Guid.Empty)
                settings.ConnectionId = @this.ConnectionId;

            var branchRootNode = @this.GetBranchRootNode();
            if (branchRootNode != null)
                branchRootNode.SetSettings(@this, settings);

            ((ITemplateNodeInternals)@this).ResetSettingsCache(settings);
        }
    }
}
