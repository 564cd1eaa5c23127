/*
 * Reads data out of report template trees: connection ids, node filter ids and printable object
 * ids taken from nodes and their settings. It also deserializes a tree from JSON and attaches
 * filters loaded through an NHibernate session. Each query starts from the sequence that Y returns
 * for the root, given a selector that yields a node's Children only when HasChildren is set. When
 * the root is a SomethingReportNode, both connection id queries return just that node's
 * ConnectionId. LoadNodeFiltersFromSession changes the given tree's nodes in place and returns the
 * same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentNHibernate.Conventions;
using Newtonsoft.Json;
using NHibernate;
using NHibernate.Criterion;
using Garvovex.JaldaRex.Repo.Model;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Garvovex.JaldaRex.Repo.Utils
{

    public class TemplateTreeUtils : ITemplateTreeUtils
    {
        public IEnumerable<Guid> GetUsedConnectionIds(TemplateTree templateTree)
        {
            // A SomethingReportNode root skips the node search, and its ConnectionId is returned
            // even when it is Guid.Empty.
            var sqlNode = templateTree.Root as SomethingReportNode;
            if (sqlNode != null)
            {
                return new List<Guid>() {sqlNode.ConnectionId};
            }

            // The selector casts each node to ITemplateNode, so nodes of other types give null at
            // this step.
            var allNodes = templateTree.Root.Y<TemplateNode>(node => node.HasChildren ? node.Children : null).NotNull(node => node as ITemplateNode);

            var allConnectionIds = allNodes.Select(tn => tn.ConnectionId);

            // Guid.Empty is left out here, whereas GetAllConnectionIds keeps it.
            return allConnectionIds.Where(g => g != Guid.Empty).Distinct();
        }

        public IEnumerable<Guid> GetAllConnectionIds(TemplateTree templateTree)
        {
            var sqlNode = templateTree.Root as SomethingReportNode;
            if (sqlNode != null)
            {
                return new List<Guid>() { sqlNode.ConnectionId };
            }

            var allNodes = templateTree.Root.Y<TemplateNode>(node => node.HasChildren ? node.Children : null).NotNull(node => node as OfficeReportNode);

            // Connections come from every settings entry of each OfficeReportNode, not from the
            // nodes themselves.
            var allConnectionIds = allNodes.SelectMany(n => n.TemplateNodeSettings).Select(s => s.ConnectionId);

            return allConnectionIds.Distinct();
        }

        public IEnumerable<Guid> GetAllNodeFilterIds(TemplateTree templateTree)
        {
            var allNodes = templateTree.Root.Y<TemplateNode>(node => node.HasChildren ? node.Children : null).NotNull(node => node as OfficeReportNode);
            var allNodeSettings = allNodes.SelectMany(n => n.TemplateNodeSettings);
            var allNodeFilterIds = allNodeSettings.NotNull(node => node.NodeFilterIds).SelectMany();

            return allNodeFilterIds.Distinct();
        }

        public IEnumerable<string> GetObjectIds(TemplateTree templateTree, Guid? connectionId = null)
        {
            var reportNodes = templateTree.Root.Y<TemplateNode>(node => node.HasChildren ? node.Children : null)
                                          .NotNull(node => node as OfficeReportNode)
                                          .Distinct();

            var objectIds = new List<string>();

            foreach (var reportNode in reportNodes)
            {
                // With a connectionId, only settings bound to that connection are used, and the
                // parent lookup below searches this same filtered set.
                var templateSettings =
                    connectionId.HasValue
                        ? reportNode.TemplateNodeSettings.Where(ns => ns.ConnectionId == connectionId.Value)
                        : reportNode.TemplateNodeSettings;

                foreach (var templateNodeSetting in templateSettings)
                {
                    var objectSetting = templateNodeSetting as TemplateObjectNodeSettings;
                    var containedSetting = templateNodeSetting as TemplateContainedNodeSettings;

                    if (objectSetting == null)
                    {
                        continue; // not an object that can be printed, skip it
                    }

                    // Only settings that are both object and contained settings reach the else
                    // branch, because the check above skips anything that is not an object
                    // setting.
                    if (containedSetting == null)
                    {
                        objectIds.Add(objectSetting.ObjectId);
                    }
                    else
                    {
                        // Finds settings in the same node whose TemplateId equals this setting's
                        // TemplateParentId. For example, a contained setting with parent P adds
                        // the ObjectId of every object setting with TemplateId P, or its own
                        // ObjectId when none match.
                        var objects =
                            from ns in templateSettings
                            where
                                ns.TemplateId ==
                                containedSetting.
                                    TemplateParentId // i.e: fetch either parent's object or this object's if top node 
                            select ns;

                        objectIds.AddRange(
                            objects.OfType<TemplateObjectNodeSettings>()
                                   .DefaultIfEmpty(containedSetting)
                                   .Select(settings => settings.ObjectId));
                    }
                }
            }

            // Several contained settings can share one parent, so repeated ids are collapsed here.
            return objectIds.Distinct();
        }

        public TemplateTree ToTemplateTree(string serializedTemplate)
        {
            // TypeNameHandling.Auto reads $type hints so that derived node and settings types are
            // restored, and PreserveReferencesHandling.Objects resolves $id/$ref so that shared
            // objects become single instances.
            var jsonSerializationSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            };

            // Null input returns null instead of reaching the serializer.
            return serializedTemplate != null
                ? JsonConvert.DeserializeObject<TemplateTree>(serializedTemplate, jsonSerializationSettings)
                : null;
        }

        public TemplateTree LoadNodeFiltersFromSession(TemplateTree templateTree, ISession session)
        {
            // A missing tree or root gives null, not an empty tree.
            if (templateTree == null || templateTree.Root == null)
            {
                return null;
            }

            // Get distinct report filter ids
            Guid[] nodeFilterIds = templateTree.Root.Y<TemplateNode>(node => node.HasChildren ? node.Children : null)
                                                      .NotNull(node => node.NodeFilterIds)
                                                      .SelectMany()
                                                      .Distinct()
                                                      .ToArray();

            // With no filter ids there is nothing to query, so the tree is returned unchanged.
            if (nodeFilterIds.IsEmpty())
            {
                return templateTree;
            }

            List<Model.Filter> filters =
                session.QueryOver<Model.Filter>().Where(filter => filter.Id.IsIn(nodeFilterIds))
                       .List().Distinct().ToList();

            // The ids were made distinct above, so any id with no row in the database makes the
            // counts differ and the whole load fails.
            if (filters.Count != nodeFilterIds.Length)
            {
                throw new InvalidOperationException("One of the object of one of the report has a unexisting filter applied");
            }

            // Remove disabled filters
            filters.RemoveAll(filter => !filter.Enabled);

            // Disabled filters were removed just above, so their ids are absent from this
            // dictionary and are skipped by the ContainsKey check below.
            Dictionary<Guid, Garvovex.Printing.Filters.Filter> reportFiltersDictionary =
                filters.ToDictionary(filter => filter.Id, filter => PrintingFilterUtils.ToPrintingFilter(filter));

            foreach (TemplateNode templateNode in
                templateTree.Root.Y<TemplateNode>(node => node.HasChildren ? node.Children : null))
            {
                // Found filters are added to the node's existing NodeFilter, or to a new
                // FilterSequence. For example, ids [A, B] with B disabled add only A.
                if (templateNode.NodeFilterIds.Count != 0)
                {
                    // Get the report filters
                    Garvovex.Printing.Filters.Filter[] nodeFilters = templateNode.NodeFilterIds.Where(id => reportFiltersDictionary.ContainsKey(id))
                                                                                                .Select(id => reportFiltersDictionary[id])
                                                                                                .ToArray();
                    // Add Report's node filter
                    templateNode.NodeFilter = (templateNode.NodeFilter ?? new FilterSequence()).AddFilters(nodeFilters);
                }
            }

            return templateTree;
        }
    }
}
