/*
 * Navigates template trees by walking Parent links to the top node or to the nearest branch root.
 * It collects the settings in scope for a node and re-links a node subtree under a new parent.
 * GetSettingses and LinkToParent both use GetBranchRootNode and GetRoot to choose where settings
 * come from or must go.
 */
using System.Linq;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.Printing.Trees.Template {
	public static class AsGenericEx {
		/// <summary>
		/// Tests the object against both T1 and T2 before the cast; if either test fails, null
		/// included, it returns default(T).
		/// </summary>
		public static T AsGeneric<T1, T2, T>(this object @this)
			where T : T1, T2 => @this is T1 && @this is T2 ? (T)@this : default;
	}
	public static class TemplateNodeExtensions {
		public static TemplateNode GetRoot(this TemplateNode @this) {
			if (@this == null) {
				return null;
			}
			// Climbs Parent links until none remains, so a node without a parent is its own root.
			for (; @this.Parent != null; @this = @this.Parent) { }
			return @this;
		}
		public static BranchRootNode GetBranchRootNode(this TemplateNode @this) {
			var recursiveNode = @this;
			// The start node is tested first, so a branch root returns itself; a null input or no
			// branch root above gives null.
			while (recursiveNode != null && !(recursiveNode is BranchRootNode)) {
				recursiveNode = recursiveNode.Parent;
			}
			return recursiveNode as BranchRootNode;
		}
		internal static TemplateNodeSettings[] GetSettingses(this TemplateNode @this) {
			var branchRootNode = @this.GetBranchRootNode();
			// A branch root's own settings array takes precedence over scanning the tree.
			if (branchRootNode != null) {
				return branchRootNode.TemplateNodeSettings;
			}

			var rootNode = @this.GetRoot();
			// Reached only for a null input, since GetRoot returns a node otherwise.
			if (rootNode == null)
				return new TemplateNodeSettings[0];
			// Gathers the non-null Settings of the nodes reached from the root through their
			// children, with duplicates removed by Distinct.
			return rootNode.Y(n => n.HasChildren ? n.Children : null)
				.OfType<ITemplateNode>().NotNull(n => n.Settings)
				.Distinct().ToArray();
		}
		internal static void LinkToParent(this ITemplateNode @this, TemplateNode newParent) {
			if (@this == null) {
				throw new System.ArgumentNullException(nameof(@this));
			}
			if (@this is ITemplateNodeInternals templateNodeInternals) {
				if (templateNodeInternals.IsSettingsCached()) {
					// The current settings are read before relinking so they can be carried to the
					// new place.
					var oldSettingses = @this.Settings;
					var branchRootNode = newParent.GetBranchRootNode();
					if (branchRootNode != null) {
						branchRootNode.SetSettings(@this, oldSettingses);
					} else {
						var root = newParent.GetRoot();
						// Without a branch root, each node with this TemplateId and a cached value
						// gets its cache reset to the old settings. This covers the new parent's
						// tree and the moved subtree.
						var nodes = root.E().Union(@this.E().OfType<TemplateNode>())
							.Y(n => n.HasChildren ? n.Children : null)
							.OfType<ITemplateNode>();
						var iTemplates = nodes
							.Where(n => n.TemplateId == @this.TemplateId)
							.OfType<ITemplateNodeInternals>()
							.Where(n => n.IsSettingsCached());
						foreach (var iTemplate in iTemplates) {
							iTemplate.ResetSettingsCache(oldSettingses);
						}
					}
				}
			}
			if (!(@this is TemplateNode templateNode) || !templateNode.HasChildren) {
				return;
			}
			// Recurses with this node as the parent, so every descendant's cached settings are
			// moved too.
			foreach (var templateNodeChild in templateNode.Children.OfType<ITemplateNode>()) {
				LinkToParent(templateNodeChild, templateNode);
			}
		}
		private static System.Collections.Generic.IEnumerable<TemplateNode> BranchRootNode_GetNextRecursiveNodes<TTemplateNode, TOfficeTemplateNodeSettings>(TemplateNode n)
			where TTemplateNode : TemplateNode, ITemplateNode<TOfficeTemplateNodeSettings>, ITemplateNodeInternals
			where TOfficeTemplateNodeSettings : TemplateNodeSettings, new() =>
			n.HasChildren ? n.Children : null;
		private static TOfficeTemplateNodeSettings BranchRootNode_SelectSettings<TTemplateNode, TOfficeTemplateNodeSettings>(TTemplateNode _this)
			where TTemplateNode : TemplateNode, ITemplateNode<TOfficeTemplateNodeSettings>, ITemplateNodeInternals
			where TOfficeTemplateNodeSettings : TemplateNodeSettings, new() =>
			_this.Settings;
		private static bool BranchRootNode_WhereClause<TTemplateNode, TOfficeTemplateNodeSettings>(TOfficeTemplateNodeSettings s)
			where TTemplateNode : TemplateNode, ITemplateNode<TOfficeTemplateNodeSettings>, ITemplateNodeInternals
			where TOfficeTemplateNodeSettings : TemplateNodeSettings, new() =>
			s != null;
		private static System.Collections.Generic.IEnumerable<TemplateNode> BranchRoot_GetNextNodes<TTemplateNode, TOfficeTemplateNodeSettings>(TemplateNode n)
			where TTemplateNode : TemplateNode, ITemplateNode, ITemplateNodeInternals
			where TOfficeTemplateNodeSettings : TemplateNodeSettings, new() =>
			n.HasChildren ? n.Children : null;
	}
}
