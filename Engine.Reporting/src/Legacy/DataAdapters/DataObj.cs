/*
 * Turns template settings and content nodes into data nodes keyed by content node type. It then
 * answers interface queries by building the requested reporting object through the Autofac scope.
 * SupportExx tries standard support first, then a direct resolve per entry, then a registered
 * specialized service per entry, and keeps the first object found.
 */
using Autofac;
using Autofac.Core;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Engine.Reporting.Legacy.DataAdapters
{
    internal class DataObj : IDataObj, IUnknownEx, IDataChild
    {
        /// <summary>
        /// Holds the parents of one content type together with all the children of those parents,
        /// both copied to arrays.
        /// </summary>
        class Nodes
        {
            readonly DataNode[] _parents;
            readonly DataNode[] _children;
            public Nodes(IEnumerable<DataNode> parents, IEnumerable<DataNode> children)
            {
                _parents = parents.ToArray();
                _children = children.ToArray();
            }
            public DataNode[] Parents => _parents;
            public DataNode[] Children => _children;
        }

        /// <summary>
        /// Each key appears once: ToDictionary builds the map from grouped keys, and the loop below
        /// adds only step types that are not yet present.
        /// </summary>
        private readonly Dictionary<Type, Nodes> _dataNodes;
        private readonly IDataParent _dataParent;
        private readonly ILifetimeScope _lifetimeScope;
        private readonly DataDoc _doc;

        public DataObj(IDataParent dataParent, IEnumerable<IContentNode> contentNodes, IEnumerable<TemplateNodeSettings> templateNodeSettingses, ILifetimeScope lifetimeScope)
        {
            _dataParent = dataParent;
            _lifetimeScope = lifetimeScope;
            _doc = dataParent.Doc;

            // Content nodes without a template node are dropped because the join below reads
            // TemplateNode.TemplateId.
            contentNodes = contentNodes.Where(n => n.TemplateNode != null).Cached(false);
            templateNodeSettingses = templateNodeSettingses.Cached(false);

            // Each setting's matching content nodes are split by runtime type into one data node
            // per type. For example, two nodes of one type and one of another give two data nodes.
            // A setting with no matches still yields one data node with an empty node array.
            var dn = templateNodeSettingses
                .GroupJoin(contentNodes, s => s.TemplateId, n => n.TemplateNode.TemplateId,
                (settings, nodes) =>
                    new
                    {
                        settings,
                        dataNodes =
                            from ng in nodes.GroupBy(n => n.GetType())
                            select new DataNode(settings, ng)
                    })
                .SelectMany(dng => dng.dataNodes.DefaultIfEmpty(() => new DataNode(dng.settings, new IContentNode[0])))
                .Cached(false);

            var parents = dn.Where(j => !j.IsChild).Cached(false);
            // If every data node is marked as a child, all of them become parents, which leaves
            // the children set empty.
            parents = parents.Any() ? parents : dn;
            var children = dn.Except(parents);

            // Each parent receives the children whose ParentTemplateId equals its TemplateId; a
            // child with no matching parent is attached nowhere.
            _dataNodes = parents.GroupJoin(children, p => p.TemplateId, c => c.ParentTemplateId,
                (parent, childreng) =>
                {
                    parent.AddChildRange(childreng);
                    return parent;
                })
                .GroupBy(parent => parent.ContentNodeType)
                .ToDictionary(parentg => parentg.Key, parentg => new Nodes(parentg, parentg.SelectMany(parent => parent.Children)));

            // Parents whose content step type has no entry yet get a fresh node for that type, so
            // a query for the step type can still be answered; parents sharing such a type are
            // grouped into one entry.
            foreach (var contentStepDataNodes in parents
                         .Where(p => p.ContentStepNodeType != null && !_dataNodes.ContainsKey(p.ContentStepNodeType))
                         .Select(p => new DataNode(p.Settings, p.ContentStepNodeType))
                         .GroupBy(node => node.ContentNodeType)
                         .ToDictionary(nodeg => nodeg.Key, nodeg => new Nodes(nodeg, nodeg.SelectMany(node => node.Children))))
            {
                _dataNodes.Add(contentStepDataNodes.Key, contentStepDataNodes.Value);
            }
        }

        public DataDoc Doc => _doc;
        protected virtual IEnumerable<DataNode> DataNodes => _dataNodes.Values.SelectMany(dn => dn.Parents);

        IDataDoc IDataObj.DataDoc => Doc;

        bool IUnknownEx.SupportEx(Guid IID)
        {
            // Only reports whether the query succeeds; the created object is discarded.
            return ((IUnknownEx)this).SupportExx(IID, out _);
        }

        bool IUnknownEx.SupportExx(Guid IID, out object ppvObject)
        {
            if (this.StandardSupportExx(IID, out ppvObject)) return true;

            var reportingType = IID.GetReportingType();
            // An ID that maps to no reporting type cannot be built from the data nodes, so the
            // query fails here.
            if (reportingType == null)
            {
                ppvObject = null;
                return false;
            }

            // First pass: for each entry, resolve the reporting type directly, passing this
            // object, the entry's content nodes and its children as typed parameters.
            ppvObject = _dataNodes.Select(
                cp =>
                {
                    var contentNodesArray = cp.Value.Parents
                        .SelectMany(pdn => pdn.Nodes).ToArray();

                    // The nodes are copied into an array of the exact key type so the parameter
                    // matches a constructor that expects that node type. For example, three nodes
                    // under key ImageNode give an ImageNode[3].
                    var contentNodesTypedArray = Array.CreateInstance(cp.Key, contentNodesArray.Length);
                    Array.Copy(contentNodesArray, contentNodesTypedArray, contentNodesTypedArray.Length);

                    try
                    {
                        // Call default implementation with explicit arrays of node types
                        // because the AutoFac resolver has problems to find the IEnumerable<IContentNode> interface based on the array types.
                        return _lifetimeScope.ResolveOptional(reportingType,
                            new TypedParameter(GetType(), this),
                            new TypedParameter(contentNodesTypedArray.GetType(), contentNodesTypedArray),
                            new TypedParameter(cp.Value.Children.GetType(), cp.Value.Children)
                        );
                    }
                    catch (DependencyResolutionException)
                    {
                        // A failed resolution skips only this entry, and the next entry is tried.
                        return null;
                    }
                })
                .FirstOrDefault(o => o != null);
            if (ppvObject != null) return true;

            // Second pass: look for an ISpecializedDataService closed over this object's runtime
            // type, the reporting type and the entry's key, skipping entries that have no such
            // registration.
            ppvObject = _dataNodes
                .Select(cp => new
                {
                    PossibleServiceType = typeof(ISpecializedDataService<,,>).MakeGenericType(GetType(), reportingType, cp.Key),
                    ContentNodes = cp
                })
                .Where(sp => _lifetimeScope.IsRegistered(sp.PossibleServiceType))
                .Select(
                    sp =>
                    {
                        var contentNodesType = typeof(IEnumerable<>).MakeGenericType(sp.ContentNodes.Key);
                        var contentNodesArray = sp.ContentNodes
                            .Value.Parents
                            .SelectMany(pdn => pdn.Nodes).ToArray();

                        var contentNodesTypedArray = Array.CreateInstance(sp.ContentNodes.Key, contentNodesArray.Length);
                        Array.Copy(contentNodesArray, contentNodesTypedArray, contentNodesTypedArray.Length);

                        try
                        {
                            // Call default implementation with explicit array of node types
                            // because the AutoFac resolver has problems to find the IEnumerable<IContentNode> interface based on the array types.
                            var result = _lifetimeScope.ResolveOptional(
                                sp.PossibleServiceType,
                                new TypedParameter(typeof(IDataChild), this),
                                new TypedParameter(contentNodesType, contentNodesTypedArray),
                                new TypedParameter(typeof(IEnumerable<DataNode>), sp.ContentNodes.Value.Children));

                            // A resolved service counts only if it also implements the requested
                            // reporting type.
                            return reportingType.IsInstanceOfType(result) ? result : null;
                        }
                        catch (DependencyResolutionException)
                        {
                            return null;
                        }
                    })
                .FirstOrDefault(o => o != null);
            // False when neither pass produced an object, with ppvObject left null.
            return ppvObject != null;
        }

        IDataParent IDataChild.Parent => _dataParent;
    }
}
