/*
 * Represents a custom dataset cycle in the template tree, identified by a fixed template id. Its
 * settings, filter ids and connection id are all read through a caching settings property built on
 * GetOrCreateSettings. Setting Parent relinks the node. ResetSettingsCache either resets that
 * cache when a branch root is reachable or puts the given settings straight into it. For each page
 * it builds a request from the dataset-field settings naming this node as parent and from the
 * field nodes below it that use them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using CustomDatasetNodeSettings = Garvovex.Reporting.Reports.Tree.Template.Settings.CustomDatasetNodeSettings;
using DatasetFieldNodeSettings = Garvovex.Reporting.Reports.Tree.Template.Settings.DatasetFieldNodeSettings;

namespace Garvovex.Reporting.Reports.Tree.Template
{
	public class CustomDatasetNode : CycleNode<CustomDatasetNode, CustomDatasetNodeResponse, Content.CustomDatasetNode, CustomDatasetStepNode>, ITemplateNode<CustomDatasetNodeSettings>, ITemplateNode, ITemplateNodeInternals
	{
		private readonly string _templateId;
		private Guid _connectionId;
		private readonly IReadProperty<CustomDatasetNodeSettings> _settings;
		#region ctor-snytax-sugar
		[JsonConstructor]
		protected CustomDatasetNode(string templateId, IEnumerable<TemplateNode> children)
			: base(children)
		{
			if (templateId == null) throw new ArgumentNullException("templateId");
			// The null check comes first, so null gets ArgumentNullException and empty or
			// whitespace ids get ArgumentException.
			if(string.IsNullOrWhiteSpace(templateId)) throw new ArgumentException("templateId");
			_templateId = templateId;
			// Settings, NodeFilterIds and ConnectionId all go through this property.
			_settings = CachingProperty.New<CustomDatasetNodeSettings>(() => this.GetOrCreateSettings<CustomDatasetNode,CustomDatasetNodeSettings>(null));
		}
		public CustomDatasetNode(string templateId)
			: this(templateId, null)
		{
		}

		#endregion ctor-snytax-sugar

		public override IList<Guid> NodeFilterIds { get { return Settings.NodeFilterIds; } }


		public override Guid ConnectionId
		{
			get { return _settings.GetConnectionId(ref _connectionId); }
			set { _settings.SetConnectionId(out _connectionId,value); }
		}

		public string TemplateId { get { return _templateId; } }
		TemplateNodeSettings ITemplateNode.Settings { get { return Settings; } }


		public bool HasSameSettingsOf<TOtherTemplateNodeSettings>(TOtherTemplateNodeSettings settings)
			where TOtherTemplateNodeSettings : TemplateNodeSettings
		{
			return Settings.IsSameSettings(settings);
		}

		/// <summary>
		/// Returns false for a null node instead of comparing.
		/// </summary>
		public bool HasSameSettingsOf<TOtherTemplateNodeSettings>(ITemplateNode<TOtherTemplateNodeSettings> node)
			where TOtherTemplateNodeSettings : TemplateNodeSettings,new()
		{
			return node!=null && HasSameSettingsOf(node.Settings);
		}

		bool ITemplateNodeInternals.IsSettingsCached()
		{
			return _settings.IsCached;
		}

		void ITemplateNodeInternals.ResetSettingsCache(TemplateNodeSettings settingsForUnliknedNode)
		{
			// With a branch root the cache is reset. An unlinked node instead has the passed
			// settings, cast to CustomDatasetNodeSettings, set as its cache.
			if (this.GetBranchRootNode() != null)
				_settings.ResetCache();
			else
				((IPropertyCache<CustomDatasetNodeSettings>)_settings).Cache = (CustomDatasetNodeSettings)settingsForUnliknedNode;
		}

		Dictionary<string, object> ITemplateNode.PropertyValues { get { return Settings.PropertyValues; } }

		public CustomDatasetNodeSettings Settings 
		{
			get { return _settings.Value; }
			set { this.SetSettings(value);}
		}

		public override TemplateNode Parent
		{
			get { return base.Parent; }
			set
			{
				// Reassigning the same parent returns early, so LinkToParent runs only on a real
				// change, and only after base.Parent holds the new value.
				if (ReferenceEquals(base.Parent, value))
					return;
				base.Parent = value;
				this.LinkToParent(value);
			}
		}

		protected override void InitializeContentNode(Content.CustomDatasetNode contentNode, CycleNodeResponse response, TcTransformationContext transformationCtx)
		{
			base.InitializeContentNode(contentNode, response, transformationCtx);
			// The content node gets its connection string from GetConnectionString, while the
			// request below indexes ConnectionStrings directly.
			contentNode.ConnectionString = transformationCtx.Configuration.GetConnectionString(ConnectionId);
		}

		public override CycleNodeRequest CreateCycleNodeRequest(TcTransformationContext transformationCtx, int page)
		{
			// Only field settings whose TemplateParentId equals this node's TemplateId are used.
			var datasetFieldNodeSettings = this.GetSettingses().OfType<DatasetFieldNodeSettings>().Where(dfns => dfns.TemplateParentId == TemplateId).ToArray();
			// The distinct ObjectIds of those settings become the field names.
			var fieldNames = datasetFieldNodeSettings.Select(dfns => dfns.ObjectId).Distinct().ToArray();
			// Keeps each descendant DatasetFieldNode whose Settings is among those settings, with
			// one ObjectId per node and duplicates included.
			var objectIds = this.Y<TemplateNode>(n => n.HasChildren ? n.Children : null).OfType<DatasetFieldNode>().Where(dfn => datasetFieldNodeSettings.Contains(dfn.Settings)).Select(dfn => dfn.ObjectId).ToArray();
			return new CustomDatasetNodeRequest(ConnectionId, transformationCtx.Configuration.ConnectionStrings[ConnectionId], page, fieldNames, objectIds, null, transformationCtx.Configuration.ExecutionId);
		}

		ITemplateNode ITemplateNode.Parent
		{
			get
			{
				var parent = Parent;
				// Null when there is no parent or the parent does not implement ITemplateNode.
				return (parent as ITemplateNode);
			}
		}
	}
}
