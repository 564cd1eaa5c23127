/*
 * Adds several children to a tree node in one call, from either a sequence or an argument list;
 * the array overload forwards to the sequence one, and each child is cast to TN before AddChild.
 */
using System.Collections.Generic;

namespace Garvovex.Printing.Trees
{
    public static class TreeNodeExtensions
    {
        public static void AddChildRange<TN>(this TreeNode<TN> @this, IEnumerable<TreeNode<TN>> children)
            where TN : TreeNode<TN>
        {
            foreach (TreeNode<TN> child in children) @this.AddChild((TN)child);
        }

        public static void AddChildRange<TN>(this TreeNode<TN> @this, params TreeNode<TN>[] children)
            where TN : TreeNode<TN>
            => @this.AddChildRange((IEnumerable<TreeNode<TN>>)children);
    }
}
