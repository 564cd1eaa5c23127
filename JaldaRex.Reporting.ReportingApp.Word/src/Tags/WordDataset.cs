/*
 * Expands a dataset region of a Word template, bounded by a start tag node and an end tag node,
 * into one copy per data row inside an Aspose.Words document. The end tag is stored as a path
 * relative to the start tag, so the same path finds the end tag inside each copied row.
 * ITagDataset.First must run before Next: it either deletes the region for zero rows or lays out
 * RowCount rows, the existing one being row 0, and records each row's start and end node in
 * outputDatasetNodes. Next then advances rowIdx and resets child production. The output-node
 * overrides hand out the current row's start node, and FinalizeOutput strips that row's tags and
 * emptied nodes.
 */
using Aspose.Words;
using Aspose.Words.Replacing;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;
using JaldaRex.Reporting.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
    class WordDataset : BaseWordEntityGroupObject<ITemplateDataset>, ITagDataset, ITagTemplateEntity
    {
        /// <summary>
        /// The relative path to the end tag is computed once here from the template nodes and
        /// replayed against output nodes in First.
        /// </summary>
        public WordDataset(BaseWordObject Parent, ITemplateDataset TemplateDataset, Node TemplateNode, Node TemplateEndNode, string TagName, int[] TagIndex)
            : base(Parent, TemplateDataset, TemplateNode, TagName, TagIndex)
        {
            this.TemplateEndNode = TemplateEndNode;
            this.endNodeRelativeIndexesToStartNode = Helper.GetRelativeIndex(TemplateEndNode, TemplateStartNode);
        }

        ITemplateEntity ITagDataset.TemplateEntity
        {
            get { return Entity; }
        }

        IDataDataset ITagDataset.Dataset
        {
            get { return Entity.DataDataset; }
        }

        #region Produce

        /// <summary>
        /// -1 means First has not run since the last ResetProduce; FinalizeOutput then does
        /// nothing, because rowIdx 0 is not below -1.
        /// </summary>
        private int rowCount = -1;
        private int rowIdx = 0;
        /// <summary>
        /// One pair per row: [0] is the row's start tag node and [1] is its end tag node. It stays
        /// null until First runs, and also for zero rows.
        /// </summary>
        Node[][] outputDatasetNodes = null;

        private Node TemplateStartNode { get { return TemplateNode; } }
        private readonly Node TemplateEndNode;
        private int[] endNodeRelativeIndexesToStartNode;

        #region Overrides

        /// <summary>
        /// Rows after the first return the start node that First already placed in the document;
        /// row 0 uses the base lookup.
        /// </summary>
        protected override Node GetOutputNodeWithoutParent()
        {
            if (rowIdx > 0)
            {
                return outputDatasetNodes[rowIdx][0];
            }
            else
            {
                return base.GetOutputNodeWithoutParent();
            }
        }

        /// <summary>
        /// Without Initialize, a null outputDatasetNodes means First has not laid out rows. Once
        /// Next has moved past them (e.g. rowCount 0, rowIdx 1), null is returned so nothing more
        /// is produced.
        /// </summary>
        protected override Node GetOutputNode(bool Initialize)
        {
            if (Initialize) //GetOutputNodeWithoutParent normal method 
            {
                return base.GetOutputNode(Initialize);
            }
            else 
            {
                if (outputDatasetNodes == null)
                {
                    if (rowIdx > 0 && rowIdx >= rowCount)
                    {
                        return null;
                    }
                    else
                    {
                        return base.GetOutputNode(false);
                    }
                }
                else
                {
                    return outputDatasetNodes[rowIdx][0];
                }
            }
        }

        protected override void UpdateOutputNode(bool Initialize)
        {
            base.UpdateOutputNode(Initialize);
        }

        protected override void PrepareOutput()
        {
            //nothing
        }

        protected override void PostPrepareOutput()
        {
            //nothing
        }

        /// <summary>
        /// Deep-clones nodeToCopy and each following sibling, inserting them in order after
        /// afterNode; afterNode advances so each clone lands after the previous one.
        /// </summary>
        private static void InsertFromStartToEnt(Node afterNode, Node nodeToCopy)
        {
            while (nodeToCopy != null)
            {
                afterNode = afterNode.ParentNode.InsertAfter(nodeToCopy.Clone(true), afterNode);
                nodeToCopy = nodeToCopy.NextSibling;
            }
        }

        /// <summary>
        /// Walks up from endNode to clonedParent, removing every following sibling at each level,
        /// so nothing after endNode remains inside clonedParent. clonedParent must be endNode or
        /// one of its ancestors.
        /// </summary>
        private static void DeleteNodesAfterEndNode(Node endNode, Node clonedParent)
        {
            if (endNode == clonedParent)
            {
                return;
            }

            {//delete in the clonedParent.NextSibling until endNode
                for (Node n = endNode, p; n != clonedParent; n = p)
                {
                    p = n.ParentNode;
                    Node n2 = n.NextSibling;
                    while (n2 != null)
                    {
                        Node ns = n2;
                        n2 = n2.NextSibling;
                        ns.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of DeleteNodesAfterEndNode: at each level up to clonedParent it removes all
        /// preceding siblings of the path from n.
        /// </summary>
        private static void DeleteNodesBeforeNode(Node n, Node clonedParent)
        {
            if (n == clonedParent)
            {
                return;
            }

            {
                for (Node p; n != clonedParent; n = p)
                {
                    p = n.ParentNode;
                    Node n2 = n.PreviousSibling;
                    while (n2 != null)
                    {
                        Node ns = n2;
                        n2 = n2.PreviousSibling;
                        ns.Remove();
                    }
                }
            }
        }

        #endregion

        #region Interfaces

        void ITagDataset.First(int RowCount)
        {
            this.rowCount = RowCount;
            if (this.rowCount < 0)
            {
                throw new InvalidOperationException("Invalid template data!");
            }

            // The output end tag is found by replaying the template path from the start tag. Their
            // common parent's children that lie within the two absolute positions form the
            // top-level span of the region.
            Node endOutputNode = Helper.GetRelativeNode(this.TrueOutputNode, this.endNodeRelativeIndexesToStartNode);
            CompositeNode commondParent = Helper.GetCommondParent(this.TrueOutputNode, endOutputNode);

            int[] startIndexes = Helper.GetAbsoluteIndex(this.TrueOutputNode);
            int[] endIndexes = Helper.GetAbsoluteIndex(endOutputNode);
            Node[] childToClone = commondParent.ChildNodes.OfType<Node>().Where(n=>Helper.isBetween(n,startIndexes,endIndexes)).ToArray();            

            if (this.rowCount == 0) //Clean
            {
                // When both tags share a parent, the selected children are exactly the region and
                // are removed whole.
                if (this.TrueOutputNode.ParentNode == endOutputNode.ParentNode)
                {
                    foreach (var n in childToClone)
                    {
                        n.Remove();
                    }
                }
                else
                {
                    // Otherwise the first and last children keep only what lies outside the
                    // region. Content after the start tag and before the end tag is cut, the
                    // children in between are removed, and finally both tag nodes are removed.
                    DeleteNodesAfterEndNode(this.TrueOutputNode, childToClone[0]);
                    DeleteNodesBeforeNode(endOutputNode, childToClone[childToClone.Length-1]);
                    for (int i = 1; i < childToClone.Length - 1; i++)
                    {
                        childToClone[i].Remove();
                    }

                    if (childToClone[childToClone.Length-1] is Section)
                    {
                        WordDocumentGroup.AddSectionsToMergeAndRemove(childToClone[childToClone.Length - 1] as Section);
                    }

                    this.TrueOutputNode.Remove();
                    endOutputNode.Remove();
                }
            }
            else
            {
                this.rowIdx = 0;
                // Row 0 reuses the existing region, with TrueOutputNode as its start.
                this.outputDatasetNodes = Enumerable.Range(0, rowCount).Select(i => new Node[2]/*0 start, 1 end*/).ToArray();

                // childToCloneFirstRow[r] is the top-level node that holds row r's start tag; the
                // next row's clones are inserted after it.
                Node[] childToCloneFirstRow = new Node[RowCount];
                childToCloneFirstRow[0] = childToClone[0];
                this.outputDatasetNodes[0][0] = this.TrueOutputNode;

                // Path of the start tag inside the first top-level child, used to find row starts
                // inside clones of that child.
                int[] actStartRelativeIndexToCommondNode = Helper.GetRelativeIndex(this.TrueOutputNode, childToClone[0]);
                {//rowIndex : 0
                    if (RowCount > 1)
                    {
                        // Clones of the second to last top-level children go right after the first
                        // one, and row 0's end is then looked up by the relative path.
                        Node currentInsertAfterNode = childToCloneFirstRow[0];

                        for (int j = 1; j < childToClone.Length; j++)
                        {
                            currentInsertAfterNode = commondParent.InsertAfter(childToClone[j].Clone(true), currentInsertAfterNode);
                        }

                        this.outputDatasetNodes[0][1] = Helper.GetRelativeNode(this.outputDatasetNodes[0][0], this.endNodeRelativeIndexesToStartNode);

                        // The end tag is nested inside the last clone, so one top-level node holds
                        // a row boundary. Content after the end tag is cut, and copies of the
                        // start tag and its following siblings are placed right after it, so row 1
                        // begins at the end tag's next sibling.
                        if (this.outputDatasetNodes[0][1] != currentInsertAfterNode)
                        {
                            DeleteNodesAfterEndNode(this.outputDatasetNodes[0][1], currentInsertAfterNode);
                            InsertFromStartToEnt(this.outputDatasetNodes[0][1], this.outputDatasetNodes[0][0]);
                            this.outputDatasetNodes[1][0] = this.outputDatasetNodes[0][1].NextSibling;
                            childToCloneFirstRow[1] = currentInsertAfterNode;

                            // The clone set is rebuilt from the Length-1 nodes now following the
                            // first child, which are the clones just inserted. Their last node
                            // holds an end/start pair and serves as the repeating unit.
                            Node nodeTemp = childToClone[0];
                            childToClone = new Node[childToClone.Length - 1];
                            for (int i = 0; i < childToClone.Length; i++)
                            {
                                childToClone[i] = nodeTemp.NextSibling;
                                nodeTemp = childToClone[i];
                            }

                            // Each further row inserts that unit after the previous boundary node.
                            // The previous row's end comes from the relative path, and the new row
                            // starts at that end's next sibling.
                            for (int rowIndex = 2; rowIndex < RowCount; rowIndex++)
                            {
                                currentInsertAfterNode = childToCloneFirstRow[rowIndex - 1];

                                for (int j = 0; j < childToClone.Length; j++)
                                {
                                    currentInsertAfterNode = commondParent.InsertAfter(childToClone[j].Clone(true), currentInsertAfterNode);
                                }

                                childToCloneFirstRow[rowIndex] = currentInsertAfterNode;

                                outputDatasetNodes[rowIndex - 1][1] = Helper.GetRelativeNode(outputDatasetNodes[rowIndex - 1][0], this.endNodeRelativeIndexesToStartNode);
                                outputDatasetNodes[rowIndex][0] = outputDatasetNodes[rowIndex - 1][1].NextSibling;
                            }
                        }
                        else
                        {
                            // Here the end tag is the last clone itself, so each row begins with a
                            // fresh clone of the first child and finds its start tag by
                            // actStartRelativeIndexToCommondNode.
                            childToCloneFirstRow[1] = commondParent.InsertAfter(childToClone[0].Clone(true), currentInsertAfterNode);
                            outputDatasetNodes[1][0] = Helper.GetRelativeNode(childToCloneFirstRow[1], actStartRelativeIndexToCommondNode);

                            for (int rowIndex = 2; rowIndex < RowCount; rowIndex++)
                            {
                                currentInsertAfterNode = childToCloneFirstRow[rowIndex - 1];

                                for (int j = 1; j < childToClone.Length; j++)
                                {
                                    currentInsertAfterNode = commondParent.InsertAfter(childToClone[j].Clone(true), currentInsertAfterNode);
                                }

                                childToCloneFirstRow[rowIndex] = commondParent.InsertAfter(childToClone[0].Clone(true), currentInsertAfterNode);
                                outputDatasetNodes[rowIndex][0] = Helper.GetRelativeNode(childToCloneFirstRow[rowIndex], actStartRelativeIndexToCommondNode);
                                outputDatasetNodes[rowIndex - 1][1] = Helper.GetRelativeNode(outputDatasetNodes[rowIndex-1][0], endNodeRelativeIndexesToStartNode);
                            }
                        }
                    }
                }
                // With RowCount 1 no cloning happens, and this is the only end computed.
                this.outputDatasetNodes[RowCount - 1][1] = Helper.GetRelativeNode(outputDatasetNodes[RowCount - 1][0], this.endNodeRelativeIndexesToStartNode);

                ResetChildrenProduce();
            }
        }

        /// <summary>
        /// Past the last row only rowIdx grows, so GetOutputNode and FinalizeOutput see rowIdx
        /// &gt;= rowCount.
        /// </summary>
        void ITagDataset.Next()
        {
            if (++this.rowIdx < this.rowCount)
            {
                ResetOutputNodes();
                ResetChildrenProduce();
            }
        }

        protected override void Produce()
        {
            //Nothing
        }

        protected override void FinalizeOutput()
        {
            if (rowIdx < rowCount)
            {
                // ReplaceAndStop clears only the first match of the tag in the row's start node.
                Helper.Replace(outputDatasetNodes[rowIdx][0].Range, this.TagName, delegate (ReplacingArgs e)
                {
                    e.Replacement = "";
                    return ReplaceAction.ReplaceAndStop;
                });

                // The closing tag is TagName with a slash after its first character; for example,
                // "[Orders]" becomes "[/Orders]".
                Helper.Replace(outputDatasetNodes[rowIdx][1].Range, this.TagName.Insert(1, "/"), delegate (ReplacingArgs e)
                {
                    e.Replacement = "";
                    return ReplaceAction.ReplaceAndStop;
                });


                // A tag node is removed only when it is now blank. A paragraph holding anything
                // but Run children is kept, as is any text containing a character from
                // Constants.DatasetCharactersToKeep, even whitespace.
                Action<Node> remove = node =>
                {
                    if (node is Paragraph)
                    {
                        if (((Paragraph)node).ChildNodes.Cast<Node>().Any(n=>!(n is Run)))
                        {
                            return;
                        }
                    }

                    string text = node.GetText();
                    if (!string.IsNullOrEmpty(text.Trim()))
                    {
                        return;
                    }
                    if (text.Any(c => Constants.DatasetCharactersToKeep.Contains(c)))
                    {
                        return;
                    }
                    // Start and end can be the same node, so the second call may find it already
                    // detached.
                    if (node.ParentNode != null)
                    {
                        node.Remove();
                    }
                };

                remove(outputDatasetNodes[rowIdx][0]);
                remove(outputDatasetNodes[rowIdx][1]);
            }
        }

        public void ResetOutputNodes()
        {
            base.ResetProduce();
        }

        /// <summary>
        /// Clears all row state before the base reset, so First must run again before rows are
        /// produced.
        /// </summary>
        public override sealed void ResetProduce()
        {
            this.rowCount = -1;
            this.rowIdx = 0;
            this.outputDatasetNodes = null;
            this.ResetOutputNodes();
        }
        #endregion

        #endregion
    }
}
