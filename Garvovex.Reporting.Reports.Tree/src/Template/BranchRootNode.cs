/*
 * Keeps one branch's node settings in a table keyed by template id, and lets nodes in that branch
 * look up, create or replace their settings there. Each settings object stored is first pointed
 * back at this root. Validate walks the subtree and drops sibling template nodes whose settings
 * match an earlier sibling's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.Reporting.Reports.Tree.Template
{
	public abstract class BranchRootNode : OfflineTemplateNode
	{
		/// <summary>
		/// One settings object per template id, with keys compared ordinally and case-sensitively.
		/// </summary>
		protected readonly Dictionary<string,TemplateNodeSettings> _templateNodeSettings = new Dictionary<string, TemplateNodeSettings>();
		[JsonConstructor]
		protected BranchRootNode(IEnumerable<TemplateNode> children)
			:base(children)
		{
		}

		public BranchRootNode()
			:this(null)
		{
		}

		protected void Validate()
		{
			Action<TemplateNode> validate = null;
			validate = node =>
			{
				// Returning here for fewer than two children also means nodes below a single-child
				// node are never checked.
				if (node == null || !node.HasChildren || node.Children.Count < 2) return;

				var childWithSettings = node.Children.OfType<ITemplateNode>()
					.Select(c =>
					{
						TemplateNodeSettings nodeSettings;
						if (_templateNodeSettings.TryGetValue(c.TemplateId, out nodeSettings))
							return new { child = c, setting = nodeSettings };
						return null;
					})
					.Where(n => n != null && n.setting != null)
					.ToArray();

				// Collects the settings of each matching child after the first in list order. With
				// children A, B and C where A and C match, C's settings are collected, so C is
				// removed and A is kept.
				var groups = childWithSettings.SelectMany(cs => childWithSettings.Where(ics => ics.setting.IsSameSettings(cs.setting)).Skip(1).Select(ics => ics.setting))
					.Distinct()
					.ToArray();

				foreach (var cs in childWithSettings.Where(n => groups.Any(gcs => ReferenceEquals(gcs, n.setting))))
				{
					node.Children.Remove((TemplateNode)cs.child);
				}

				foreach (var child in node.Children)
					if (child.HasChildren && child.Children.Count >= 2)
						validate(child);
			};
			validate(this);
		}

		public TemplateNodeSettings GetSettings(string templateId, Guid connectionId)
		{
			TemplateNodeSettings value;
			return _templateNodeSettings.TryGetValue(templateId, out value) ? value : null;
		}

		/// <summary>
		/// Creates, links and stores settings on first request, so later calls return the stored
		/// object. A stored object of another type makes the cast throw.
		/// </summary>
		public TBranchRootNodeSettings GetSettings<TBranchRootNodeSettings>(string templateId, Guid connectionId)
			where TBranchRootNodeSettings : TemplateNodeSettings,new()
		{
			var settings = (TBranchRootNodeSettings) GetSettings(templateId, connectionId);
			if (settings != null) return settings;
			settings = new TBranchRootNodeSettings {TemplateId = templateId, ConnectionId = connectionId};
			((ITemplateNodeSettingsInternals)settings).SetRootNode(this);
			_templateNodeSettings[templateId] = settings;
			return settings;

		}

		/// <summary>
		/// Keeps settings for the node under its TemplateId, replacing what was kept for it.
		/// </summary>
		internal void SetSettings(ITemplateNode node, TemplateNodeSettings settings)
		{
			((ITemplateNodeSettingsInternals)settings).SetRootNode(this);
			_templateNodeSettings[node.TemplateId] = settings;
		}

		public TemplateNodeSettings[] TemplateNodeSettings
		{
			get { return _templateNodeSettings.Values.ToArray(); }
			set
			{
				// Null or empty clears the table. Otherwise entries merge in, ids absent from the
				// array stay, and a repeated TemplateId keeps the last entry.
				if (value == null || value.Length == 0)
				{
					_templateNodeSettings.Clear();
				}
				else
					foreach (var settings in value)
					{
						((ITemplateNodeSettingsInternals)settings).SetRootNode(this);
						_templateNodeSettings[settings.TemplateId] = settings;
					}
			}
		}
	}
}
