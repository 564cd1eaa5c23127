using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;
using OfficeReportNode = Garvovex.Reporting.Reports.Tree.Content.OfficeReportNode;

namespace Engine.Reporting.Legacy.DataAdapters
{
    internal static partial class DataNodeExtensions
    {
        /// <summary>
        /// Input duplicates are removed and nodes without a template are ignored; the result is
        /// deferred and is evaluated on enumeration.
        /// </summary>
        public static IEnumerable<DataNode> ToDataNodes(this IEnumerable<IContentNode> @this, bool allObjects = true, OfficeReportNode rootNode = null)
        {
            // Ignore nodes that do not reference a template
            var contentNodes = @this.Distinct().Where(cn => cn.TemplateNode != null).ToArray();

            // Get base branch to get base settings for keys
            var baseBranchRoot = contentNodes.Select(cn => cn.TemplateNode).OfType<TemplateNode>().Select(tn => tn.GetBranchRootNode()).FirstOrDefault(or => or != null);
            // Precaution path if no template is referenced, find it by root
            if (baseBranchRoot == null && rootNode != null)
            {
                // Falls back to the supplied root's template when no content node points to a
                // branch root; both may be null, which leaves the settings empty.
                baseBranchRoot = rootNode.TemplateNode;
            }
        
            // Get report node
            var contentOfficeReportNode = contentNodes.OfType<ContentNode>().Select(n => n.GetOfficeReportNode()).FirstOrDefault() ?? rootNode;

            // Get template settings for defined objects
            var objsSettings = (baseBranchRoot?.TemplateNodeSettings.Distinct() ?? new TemplateNodeSettings[0]).GroupBy((TemplateNodeSettings settings) =>
            {
                var s = settings as TemplateContainedNodeSettings;

                // Contained settings are keyed by their parent's template ID so they land in the
                // same group as their parent object, matching the content key below.
                return Tuple.Create(settings.ConnectionId, s == null ? settings.TemplateId : s.TemplateParentId);
            });

            // Key consists of Connection ID and TemplateId (optionally containing parent's template ID)
            var objectsRawInfo = contentNodes.GroupBy(node =>
            {
                var tn = node.TemplateNode as ITemplateContainedNode;

                // Must produce the same key shape as the settings grouping above, or the join will
                // not pair nodes with their settings.
                return Tuple.Create(node.TemplateNode.ConnectionId, tn == null ? node.TemplateNode.TemplateId : tn.TemplateParentId);
            });

            // Case where we process all the objects defined in the app/report
            var objectsInfo = allObjects ? objectsRawInfo.FullGroupJoin(objsSettings, n => n.Key, s => s.Key, (key, ns, ss) =>
            {
                // FullGroupJoin keeps keys present on only one side, so objects defined in the
                // template but without content still flow through with no nodes.
                var nsArr = ns.SelectMany(n => n).Distinct().ToArray();
                // Union adds the settings referenced by the content nodes themselves, so a node
                // whose settings are missing from the branch root still gets a data node.
                var sArr = ss.SelectMany(s => s).Union(nsArr.Select(node => node.TemplateNode.Settings)).ToArray();

                return new
                {
                    key,
                    allNodes = nsArr,
                    allSettingses = sArr
                };
            }) : objectsRawInfo.GroupJoin(objsSettings, n => n.Key, s => s.Key, (n, ss) =>
            {
                // Without allObjects, only keys that have content nodes survive; template-only
                // objects are dropped here.
                var nArr = n.Distinct().ToArray();
                var sArr = ss.SelectMany(s => s).Union(nArr.Select(node => node.TemplateNode.Settings)).ToArray();

                return new
                {
                    key = n.Key,
                    allNodes = nArr,
                    allSettingses = sArr
                };
            });

            // Regroup the objects by connection ID and object ID
            var objectsByIdInfo = objectsInfo
                .SelectMany(objInfo => SplitByObject(objInfo.key, objInfo.allNodes, objInfo.allSettingses))
                .GroupBy(info => Tuple.Create(info.Item1, info.Item2), (key, infos) =>
                {
                    var infosArr = infos.ToArray();

                    return new
                    {
                        connectionId = key.Item1,
                        objectId = key.Item2,
                        allNodes = infosArr.SelectMany(objectInfo => objectInfo.Item3).ToArray(),
                        allSettingses = infosArr.SelectMany(objectInfo => objectInfo.Item4).ToArray()
                    };
                });

            var result = objectsByIdInfo.SelectMany(objNodeInfo =>
            {
                // Project an immutable data node data structure from content + settings
                var dataNodes = from data in objNodeInfo.allSettingses.GroupJoin(objNodeInfo.allNodes, s => s.TemplateId, n => n.TemplateNode.TemplateId, (settings, contentNodesGroup) => new
                    {
                        settings,
                        dataNodes = from ng in contentNodesGroup.GroupBy(n => n.GetType()) // if all objects in an app used, different clients need to be created for each of ng grouping
                            select new DataNode(contentOfficeReportNode, settings, ng)
                    })
                    from dng in data.dataNodes.DefaultIfEmpty(() => new DataNode(contentOfficeReportNode, data.settings, new IContentNode[0]))
                    select dng;

                // Recurses the tree and joins parents with children data nodes
                var dataNodesRes = dataNodes.ToArray();
                var parents = dataNodesRes.Where(j => !j.IsContained).ToArray();
                // Only non-contained nodes act as roots; every other node is offered as a child
                // and attached where its ParentTemplateId matches a root's TemplateId. If no root
                // exists, the nodes are returned flat as they are.
                var buildTreeAndFlatten = (parents.Any() ? parents.GroupJoin(dataNodesRes.Except(parents), p => p.TemplateId, c => c.ParentTemplateId, (parent, childreng) =>
                {
                    parent.AddChildRange(childreng);

                    return parent;
                }) : dataNodesRes).ToArray();

                // Figure out all the step types in the stack
                var stepTypes = buildTreeAndFlatten.NotNull(dn => dn.ContentStepNodeType).ToHashSet();

                // Then recursively attach the data step nodes to the data nodes
                var stepsJoinResult = buildTreeAndFlatten.Where(pn => !stepTypes.Contains(pn.ContentNodeType))
                    .GroupJoin(buildTreeAndFlatten, pn => Tuple.Create(pn.TemplateId, pn.ContentStepNodeType), sn => Tuple.Create(sn.TemplateId, sn.ContentNodeType), (pn, snsg) =>
                    {
                        // A node without a step type needs no step join and is returned unchanged.
                        if (pn.ContentStepNodeType == null)
                        {
                            return pn;
                        }

                        // When no step node of the expected type shares this node's TemplateId, an
                        // empty step node is created from the same settings so the node still
                        // carries a step.
                        pn.AddSteps(snsg.DefaultIfEmpty(new DataNode(contentOfficeReportNode, pn.Settings, pn.ContentStepNodeType)));

                        return pn;
                    });
                // Materialised once, because AddSteps mutates the nodes and re-enumerating would
                // add the steps again.
                var stepsRes = stepsJoinResult.ToArray();

                // Needed since data nodes are class instances - can be optimized to reference replacement on the object graph as an API extension
                var flattenedToDataNode = (from parentg in from parent in stepsRes
                    group parent by parent.ContentNodeType
                    select parentg).ToDictionary(parentg => parentg.Key, parentg => parentg.ToArray());

                // Step nodes are not returned separately; they survive only inside the node they
                // serve.
                return flattenedToDataNode.Values.SelectMany(dn => dn);
            });

            return result;
        }
    }
}
