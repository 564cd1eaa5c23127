/*
 * Base for template nodes that never have children and whose settings are loaded lazily and then
 * cached. The constructor requires a non-blank template id and sets up a caching property that
 * gets or creates the settings on first read. Settings, NodeFilterIds, PropertyValues and
 * ConnectionId all read through that cache. ResetSettingsCache either clears the cache for a
 * linked node or installs given settings for an unlinked one. Setting Parent links the node into
 * its new parent, and subclasses supply ApplyResponse and ApplyEmptyResponse.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Garvovex.Printing;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    public abstract class TemplateLeafNode<TTemplateNode, TOfficeTemplateNodeSettings, TContentNode, TContentRequest,
        TContentRespose> : OnlineTemplateNode, ITemplateNode<TOfficeTemplateNodeSettings>, ITemplateNodeInternals
        where TTemplateNode : TemplateLeafNode<TTemplateNode, TOfficeTemplateNodeSettings, TContentNode, TContentRequest, TContentRespose>
        where TOfficeTemplateNodeSettings : TemplateNodeSettings, new()
        where TContentNode : ContentNode, Content.IContentNode<TTemplateNode>
        where TContentRequest : BaseContentNodeRequest
        where TContentRespose : BaseContentNodeResponse
    {
        private readonly string _templateId;
        /// <summary>
        /// Backing field that the settings helpers in ConnectionId receive by ref and out.
        /// </summary>
        private Guid _connectionId;
        private readonly IReadProperty<TOfficeTemplateNodeSettings> _settings;

        protected TemplateLeafNode(string templateId)
            : base(null)
        {
            // A null id raises ArgumentNullException, and an empty or whitespace-only id raises
            // ArgumentException.
            if ((object) templateId == null) throw new ArgumentNullException("templateId");
            if (string.IsNullOrWhiteSpace(templateId)) throw new ArgumentException("templateId");

            _templateId = templateId;
            // The settings are produced on the first read of the property, not during
            // construction.
            _settings = CachingProperty.New<TOfficeTemplateNodeSettings>(() => 
                this.GetOrCreateSettings(default(TOfficeTemplateNodeSettings)));
        }

        public override IList<Guid> NodeFilterIds
        {
            get { return  GetSettings().NodeFilterIds; }
        }

        public Guid ConnectionId
        {
            get
            {
                return _settings.GetConnectionId(ref _connectionId);
            }
            set
            {
                _settings.SetConnectionId(out _connectionId, value);
            }
        }

        public string TemplateId
        {
            get { return _templateId; }
        }
        TemplateNodeSettings ITemplateNode.Settings
        {
            get { return GetSettings(); }
        }

        /// <summary>
        /// Compares this node's settings with settings of any TemplateNodeSettings type through
        /// IsSameSettings.
        /// </summary>
        public bool HasSameSettingsOf<TOtherTemplateNodeSettings>(TOtherTemplateNodeSettings settings)
            where TOtherTemplateNodeSettings: TemplateNodeSettings
        {
            return Settings.IsSameSettings(settings);
        }

        public bool HasSameSettingsOf<TOtherTemplateNodeSettings>(ITemplateNode<TOtherTemplateNodeSettings> node)
            where TOtherTemplateNodeSettings: TemplateNodeSettings, new()
        {
            // A null node is never reported as having the same settings.
            return node != null && HasSameSettingsOf(node.Settings);
        }

        bool ITemplateNodeInternals.IsSettingsCached()
        {
            return ((IProperty) _settings).IsCached;
        }

        void ITemplateNodeInternals.ResetSettingsCache(TemplateNodeSettings settingsForUnliknedNode)
        {
            // A node linked under a branch root just drops its cache, so the next read gets
            // settings again. An unlinked node instead keeps the supplied settings as its cache
            // and becomes their root node.
            if (this.GetBranchRootNode() != null)
            {
                ((IProperty) _settings).ResetCache();
            }
            else
            {
                ((IPropertyCache<TOfficeTemplateNodeSettings>) _settings).Cache = (TOfficeTemplateNodeSettings) settingsForUnliknedNode;
                ((ITemplateNodeSettingsInternals) settingsForUnliknedNode).SetRootNode(this);
            }
        }

        Dictionary<string, object> ITemplateNode.PropertyValues
        {
            get { return GetSettings().PropertyValues; }
        }

        public TOfficeTemplateNodeSettings GetSettings()
        {
            return _settings.Value;

        }

        public TOfficeTemplateNodeSettings Settings
        {
            get { return GetSettings(); }
            set { this.SetSettings(value); }
        }

        TOfficeTemplateNodeSettings ITemplateNode<TOfficeTemplateNodeSettings>.Settings
        {
            get { return GetSettings(); }
        }

        public override IEnumerable<ContentNode> ApplyFailure(FailureContentNodeResponse response, TcTransformationContext transformationCtx)
        {
            return ApplyResponse(response, transformationCtx);
        }

        public abstract TContentNode ApplyResponse(TContentRespose response, TcTransformationContext transformationCtx);

        public abstract TContentNode ApplyEmptyResponse(EmptyContentNodeResponse response, TcTransformationContext transformationCtx);

        public override Printing.Trees.Template.TemplateNode Parent
        {
            get { return base.Parent; }
            set
            {
                // Assigning the same parent again does nothing, so LinkToParent runs only when the
                // parent actually changes.
                if (Parent == value) return;

                base.Parent = value;
                this.LinkToParent(value);
            }
        }

        /// <summary>
        /// Leaf nodes report no children, and AddChild and RemoveChild throw NotSupportedException.
        /// </summary>
        public override bool HasChildren
        {
            get { return false; }
        }

        public override TemplateNode AddChild(TemplateNode child)
        {
            throw new NotSupportedException();
        }

        public override bool RemoveChild(TemplateNode child)
        {
            throw new NotSupportedException();
        }

        ITemplateNode ITemplateNode.Parent
        {
            // Null when the parent is not an ITemplateNode.
            get { return Parent as ITemplateNode; }
        }
    }
}
