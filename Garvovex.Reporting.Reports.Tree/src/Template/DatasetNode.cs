/*
 * Dataset template node whose identity and binding live in a DatasetNodeSettings object behind a
 * caching property, so ObjectId, NodeFilterIds and ConnectionId are all read through Settings. For
 * a page it builds a DatasetNodeRequest that lists the ObjectIds of the field nodes bound to it.
 * Content nodes it creates get the connection string resolved for ConnectionId. The settings cache
 * is reset or seeded through ITemplateNodeInternals, and a parent change re-links the node.
 */
using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using Newtonsoft.Json;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.Reporting.Reports.Tree.Template
{
	public class DatasetNode : CycleObjectNode<DatasetNode, DatasetNodeResponse, Content.DatasetNode, DatasetStepNode>, ITemplateObjectNode<DatasetNodeSettings>, ITemplateNodeInternals
	{
		private readonly string _templateId;
		private Guid _connectionId;

		private readonly IReadProperty<DatasetNodeSettings> _settings;

		[JsonConstructor]
		protected DatasetNode(string templateId, System.Collections.Generic.IEnumerable<TemplateNode> children)
			: base(children)
		{
			// A null id throws ArgumentNullException, and an empty or whitespace id throws
			// ArgumentException.
			if (templateId == null) throw new ArgumentNullException("templateId");
			if (string.IsNullOrWhiteSpace(templateId)) throw new ArgumentException("templateId");
			_templateId = templateId;
			// No settings object is passed in; the property gets a factory lambda that calls
			// GetOrCreateSettings with null.
			_settings = CachingProperty.New<DatasetNodeSettings>(() => this.GetOrCreateSettings<DatasetNode, DatasetNodeSettings>(null));
		}

		public DatasetNode(string templateId)
			: this(templateId, null)
		{
		}

		public override System.Collections.Generic.IList<Guid> NodeFilterIds => Settings.NodeFilterIds;

		public override string ObjectId
        {
            get => Settings.ObjectId;
            set => Settings.ObjectId = value;
        }

		public override Guid ConnectionId
		{
			// The backing field goes by ref to the getter helper and by out to the setter helper,
			// so either helper can overwrite it.
			get { return _settings.GetConnectionId(ref _connectionId); }
			set { _settings.SetConnectionId(out _connectionId, value); }
		}

		public string TemplateId
		{
			get { return _templateId; }
		}

		TemplateNodeSettings ITemplateNode.Settings => Settings;

		#region Settings comparison

		public bool HasSameSettingsOf<TOtherTemplateNodeSettings>(TOtherTemplateNodeSettings settings)
			where TOtherTemplateNodeSettings : TemplateNodeSettings
		{
			return Settings.IsSameSettings(settings);
		}

		/// <summary>
		/// A null node gives false without any comparison.
		/// </summary>
		public bool HasSameSettingsOf<TOtherTemplateNodeSettings>(ITemplateNode<TOtherTemplateNodeSettings> node)
			where TOtherTemplateNodeSettings : TemplateNodeSettings, new()
		{
			return node != null && HasSameSettingsOf(node.Settings);
		}

		#endregion

		#region Internals utilities

		bool ITemplateNodeInternals.IsSettingsCached()
		{
			return _settings.IsCached;
		}

		void ITemplateNodeInternals.ResetSettingsCache(TemplateNodeSettings settingsForUnliknedNode)
		{
			// With a branch root the cache is reset. Without one, the given settings are stored as
			// the cache, and a non-null object of another type throws InvalidCastException.
			if (this.GetBranchRootNode() != null)
				_settings.ResetCache();
			else
				((IPropertyCache<DatasetNodeSettings>)_settings).Cache = (DatasetNodeSettings)settingsForUnliknedNode;
		}

		#endregion

        #region ITemplateObjectNode implementation

	    System.Collections.Generic.Dictionary<string, object> ITemplateNode.PropertyValues => Settings.PropertyValues;

	    DatasetNodeSettings ITemplateNode<DatasetNodeSettings>.Settings => Settings;

	    public DatasetNodeSettings Settings
		{
			get { return _settings.Value; }
			set { this.SetSettings<DatasetNode,DatasetNodeSettings>(value); }
		}

		public override TemplateNode Parent
		{
			get { return base.Parent; }
			set
			{
				// Assigning the same parent again returns early, so LinkToParent runs only on a
				// real change.
				if (base.Parent == value)
					return;
				base.Parent = value;
				this.LinkToParent(value);
			}
		}

	    protected override void InitializeContentNode(Content.DatasetNode contentNode, CycleNodeResponse response, TcTransformationContext transformationCtx)
		{
			base.InitializeContentNode(contentNode, response, transformationCtx);
			contentNode.ConnectionString = transformationCtx.Configuration.GetConnectionString(ConnectionId);
		}

		public override CycleNodeRequest CreateCycleNodeRequest(TcTransformationContext transformationCtx, int page)
        {
            // Keeps DatasetFieldNode entries whose TemplateParentId equals this TemplateId and
            // whose first DatasetNode from Y over their parents is this instance; their ObjectIds
            // become the request's field list.
            var fieldObjectNodes = this.Y<TemplateNode>(n => n.HasChildren ? n.Children : null)
                    .OfType<DatasetFieldNode>()
                    .Where(dfn => dfn.TemplateParentId == TemplateId && dfn.Y<TemplateNode>(p => p.Parent.E()).OfType<DatasetNode>().FirstOrDefault() == this)
                    .Select(dfn => dfn.ObjectId)
                    .ToArray();

            // The connection string here comes from the ConnectionStrings indexer, whereas content
            // nodes use GetConnectionString for the same id.
            return new DatasetNodeRequest(ConnectionId,
                transformationCtx.Configuration.ConnectionStrings[ConnectionId],
                ObjectId, page, fieldObjectNodes, transformationCtx.Configuration.ExecutionId);
        }
        #endregion

		ITemplateNode ITemplateNode.Parent => Parent as ITemplateNode;
    }
}
