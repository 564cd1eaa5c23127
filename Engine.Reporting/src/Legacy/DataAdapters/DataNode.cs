/*
 * Holds one template node's settings together with its content nodes as an element of a tree. It
 * works out the template and content node types and, for object nodes, their object ID and, when
 * contained, their parent template ID. Each value is taken first from the settings' concrete type
 * or the content nodes' template nodes, and otherwise from the settings' type methods. Everything
 * except the child list is fixed at construction; children are attached afterwards through
 * AddChildRange.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Garvovex.Reporting.Reports.Tree;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy.DataAdapters
{
    //this is a hack because the template does not convey the structure of nodes
    //it can be removed once we change the template structure
    internal class DataNode
    {
        /// <summary>
        /// The only mutable state, changed only by AddChildRange.
        /// </summary>
        private readonly List<DataNode> _children = new List<DataNode>();
        private readonly TemplateNodeSettings _settings;
        private readonly IContentNode[] _nodes;
        private readonly Type _contentNodeType;
        private readonly Type _contentStepNodeType;
        private readonly Type _templateNodeType;
        private readonly bool _isChild;
        private readonly TemplateContainedNodeSettings _containedSettings;
        private readonly string _parentTemplateId;
        private readonly string _templateId;
        
        private readonly bool _isObjectNode;
        private readonly TemplateObjectNodeSettings _objectNodeSettings;
        private readonly string _objectId;

        public DataNode(TemplateNodeSettings settings, params IContentNode[] nodes)
            : this(settings, (IEnumerable<IContentNode>) nodes)
        {
        }

        public DataNode(TemplateNodeSettings settings, IEnumerable<IContentNode> nodes)
            : this(settings, null, nodes)
        {
        }

        /// <summary>
        /// Used when there are no content nodes but the content type is known; the empty array
        /// makes the explicit type the first fallback below.
        /// </summary>
        public DataNode(TemplateNodeSettings settings, Type contentNodeType)
            : this(settings, contentNodeType, new IContentNode[0])
        {
        }

        private DataNode(TemplateNodeSettings settings, Type contentNodeType, IEnumerable<IContentNode> nodes)
        {
            if(settings == null)
                throw new ArgumentNullException("settings");
            if(nodes == null)
                throw new ArgumentNullException("nodes");

            _settings = settings;
            _templateId = _settings.TemplateId;
            // Copied into an array here, so later changes to the caller's sequence do not affect
            // this node.
            _nodes = nodes.N().NotNull().ToArray();

            // Taken from the first content node that has a template node; when none does, the
            // settings supply the type.
            _templateNodeType = _nodes.NotNull(n => n.TemplateNode)
                .Select(tn => tn.GetType())
                .FirstOrDefault() ?? settings.GetTemplateNodeType();

            // Precedence: the first content node's runtime type, then the constructor's explicit
            // type, then the settings' default content type.
            _contentNodeType = _nodes.Select(n => n.GetType())
                .FirstOrDefault() ?? contentNodeType ?? settings.GetContentNodeType();

            _contentStepNodeType = settings.GetContentStepNodeType();
            // The resolved type must be either the settings' content type or their step type. For
            // example, a step node given to settings whose step type is null is rejected.
            if (_contentNodeType != settings.GetContentNodeType() &&
                (_contentStepNodeType == null || _contentNodeType != _contentStepNodeType))
                throw new ArgumentException("contentNodeType");
            // When the content type is the step type itself, no separate step type is kept.
            // ContentStepNodeType is therefore non-null only for plain content nodes whose
            // settings define a distinct step type.
            if (_contentStepNodeType == _contentNodeType)
                _contentStepNodeType = null;

            // True when the settings are object settings or the template node type implements
            // ITemplateObjectNode.
            _isObjectNode =
                (settings is TemplateObjectNodeSettings) ||
                typeof(ITemplateObjectNode).IsAssignableFrom(_templateNodeType);
            // Non-object nodes stop here, leaving ObjectId, IsChild and ParentTemplateId at their
            // defaults, so containment is checked only for object nodes.
            if(!IsObjectNode)
                return;

            _objectNodeSettings = settings as TemplateObjectNodeSettings;
            // Object settings take precedence. Otherwise the ID comes from the content nodes'
            // template nodes that implement ITemplateObjectNode.
            _objectId = _objectNodeSettings != null
                        ? _objectNodeSettings.ObjectId
                        : _nodes.Select(n => n.TemplateNode).OfType<ITemplateObjectNode>()
                            .Select(tn => tn.ObjectId)
                            .FirstNotNullOrDefault();

            _isChild =
                (settings is TemplateContainedNodeSettings) ||
                typeof(ITemplateContainedNode).IsAssignableFrom(_templateNodeType);
            // Object nodes that are not contained return here with no parent template ID.
            if(!_isChild)
                return;

            _containedSettings = settings as TemplateContainedNodeSettings;
            // Same precedence as the object ID: the contained settings first, then the content
            // nodes' ITemplateContainedNode template nodes.
            _parentTemplateId = _containedSettings != null
                                    ? _containedSettings.TemplateParentId
                                    : _nodes.Select(n => n.TemplateNode).OfType<ITemplateContainedNode>()
                                        .Select(tn => tn.TemplateParentId)
                                        .FirstNotNullOrDefault();
        }

        public TemplateNodeSettings Settings
        {
            get { return _settings; }
        }

        public IContentNode[] Nodes
        {
            get { return _nodes; }
        }

        public Type ContentNodeType
        {
            get { return _contentNodeType; }
        }

        public Type ContentStepNodeType
        {
            get { return _contentStepNodeType; }
        }

        public Type TemplateNodeType
        {
            get { return _templateNodeType; }
        }

        public bool IsChild
        {
            get { return _isChild; }
        }

        public TemplateContainedNodeSettings ContainedSettings
        {
            get { return _containedSettings; }
        }

        public string ParentTemplateId
        {
            get { return _parentTemplateId; }
        }

        public string TemplateId
        {
            get { return _templateId; }
        }

        public ReadOnlyCollection<DataNode> Children
        {
            // The read-only wrapper is a view of the live list, so children added later also
            // appear in a collection that was obtained earlier.
            get { return _children.AsReadOnly(); }
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        public bool IsObjectNode
        {
            get { return _isObjectNode; }
        }

        public TemplateObjectNodeSettings ObjectNodeSettings
        {
            get { return _objectNodeSettings; }
        }

        public string ObjectId
        {
            get { return _objectId; }
        }

        public void AddChildRange(IEnumerable<DataNode> children)
        {
            // Appends in call order without any check for duplicates.
            _children.AddRange(children);
        }
    }
}
