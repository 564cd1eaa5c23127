/*
 * Extension helpers for Aspose.Words node trees, plus small comparer, replace and reflection
 * utilities. A node's position is an int[] path of child indices from the root: GetAbsoluteIndex
 * builds the path and GetNode resolves it. The relative-index methods convert paths to and from
 * offsets against another node's path, while CompareIndex and isBetween order paths in document
 * order. The Replace overloads add a replace-then-stop action, and AsEnumerable walks an IBaseList
 * through its indexer.
 */
using Aspose.Words;
using Aspose.Words.Replacing;
using JaldaRex.Reporting.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace JaldaRex.Reporting.ReportingApp.Word
{
	internal static class Helper
	{
		#region Node-related extension methods

		/// <summary>
		/// The search starts at the parent, so the node itself is never returned, even when it is a
		/// Paragraph.
		/// </summary>
		public static Paragraph GetParentParagraph(this Node node)
		{
			if (node == null)
			{
				return null;
			}
			return node.ParentNode.GetParagraph();
		}

		/// <summary>
		/// The node itself is tested first, so a Paragraph returns itself. Otherwise the walk
		/// climbs ParentNode links and gives null past the root.
		/// </summary>
		public static Paragraph GetParagraph(this Node node)
		{
			if (node == null)
			{
				return null;
			}
			Func<Node, Paragraph> getparent = null;
			getparent = n =>
			{
				if (n != null)
				{
					if (n is Paragraph)
					{
						return (Paragraph)n;
					}
					else
					{
						return getparent(n.ParentNode);
					}
				}
				return null;
			};
			return getparent(node);
		}

		/// <summary>
		/// The search starts at the parent and returns the nearest ancestor of type T, or null if
		/// there is none.
		/// </summary>
		public static T GetParent<T>(this Node node) where T : CompositeNode
		{
			if (node == null)
			{
				return null;
			}
			Func<Node, T> getparent = null;
			getparent = n =>
			{
				if (n != null)
				{
					if (n is T)
					{
						return (T)n;
					}
					else
					{
						return getparent(n.ParentNode);
					}
				}
				return null;
			};
			return getparent(node.ParentNode);
		}

		/// <summary>
		/// Each entry selects a child of the current composite node. An empty path returns the
		/// document itself, and a step that lands on a non-composite node before the path ends
		/// gives null.
		/// </summary>
		public static Node GetNode(this DocumentBase doc, int[] index)
		{
			if (doc == null || index == null)
			{
				return null;
			}
			Node currentNode = doc;
			for (int i = 0; i < index.Length; i++)
			{
				if (currentNode is CompositeNode)
				{
					currentNode = ((CompositeNode)currentNode).ChildNodes[index[i]];
				}
				else
				{
					return null;
				}
			}
			return currentNode;
		}

		public static Node GetRelativeNode(this Node node, int[] relativeIndex)
		{
			return node.Document.GetNode(relativeIndex.GetAbsoluteIndex(node.GetAbsoluteIndex()));
		}

		/// <summary>
		/// Level 0 is the direct parent and level 1 the grandparent; climbing past the root gives
		/// null.
		/// </summary>
		public static CompositeNode GetParent(this Node node, int level = 0)
		{
			while (node != null && level >= 0)
			{
				node = node.ParentNode;
				--level;
			}
			return (CompositeNode)node;
		}

		/// <summary>
		/// Returns the node at the longest common prefix of the two paths. For example, [0,2,5] and
		/// [0,2,7] differ at entry 2, so the node at [0,2] is returned. If one path is a prefix of
		/// the other, the shorter path's node is returned if it is composite.
		/// </summary>
		public static CompositeNode GetCommondParent(this Node node, Node otherNode)
		{
			int[] ownIndex = node.GetAbsoluteIndex();
			int[] otherIndex = otherNode.GetAbsoluteIndex();
			if (ownIndex == null || otherIndex == null)
			{
				return null;
			}

			if (ownIndex.Length == 0 || otherIndex.Length == 0)
			{
				return node.Document;
			}

			int compLength = Math.Min(ownIndex.Length, otherIndex.Length);
			for (int i = 0; i < compLength; ++i)
			{
				if (ownIndex[i] != otherIndex[i])
				{
					int[] currentIndex = ownIndex.Take(i).ToArray();
					return node.Document.GetNode(currentIndex) as CompositeNode;
				}
			}
			return node.Document.GetNode(ownIndex.Take(compLength).ToArray()) as CompositeNode;
		}

		/// <summary>
		/// Recurses up to the root and appends each node's index within its parent on the way back,
		/// so entries run from outermost to innermost. A parentless node gets an empty array and a
		/// null node gets null.
		/// </summary>
		public static int[] GetAbsoluteIndex(this Node node)
		{
			if (node == null)
			{
				return null;
			}
			CompositeNode parent = node.ParentNode;
			if (parent == null)
			{
				return new int[0];
			}
			Func<CompositeNode, Node, IEnumerable<int>> getParentIdx = null;
			getParentIdx = (parent_not_null, n) =>
			{
				return parent_not_null == null
					 ? Enumerable.Empty<int>()
					 : getParentIdx(parent_not_null.ParentNode, parent_not_null)
					 .Add(parent_not_null.IndexOf(n));
			};
			return getParentIdx(parent, node).ToArray();
		}

		/// <summary>
		/// Inverse of GetRelativeIndex. Leading zeros copy the parent's entries, the first non-zero
		/// entry is added to the parent's entry, and every later entry is kept as given. For
		/// example, [0,0,1,4] against [0,2,3] gives [0,2,4,4].
		/// </summary>
		public static int[] GetAbsoluteIndex(this int[] relativeToParentIndex, int[] parentIndex)
		{
			if (relativeToParentIndex == null || parentIndex == null)
			{
				return null;
			}
			int[] rtn = (int[])relativeToParentIndex.Clone();
			int count = Math.Min(relativeToParentIndex.Length, parentIndex.Length);
			bool alreadySet = false;
			for (int i = 0; i < count; i++)
			{
				if (relativeToParentIndex[i] == 0)
				{
					rtn[i] = parentIndex[i];
					continue;
				}
				if (alreadySet)
				{
					rtn[i] = relativeToParentIndex[i];
					continue;
				}
				rtn[i] = parentIndex[i] + relativeToParentIndex[i];
				alreadySet = true;
				break;
			}
			return rtn;
		}

		/// <summary>
		/// Leading entries equal to the parent's become 0, the first differing entry is stored as a
		/// difference (possibly negative), and later entries are copied. For example, [0,2,4,4]
		/// against [0,2,3] gives [0,0,1,4].
		/// </summary>
		public static int[] GetRelativeIndex(this int[] index, int[] parentIndex)
		{
			if (index == null || parentIndex == null)
			{
				return null;
			}
			int[] rtn = new int[index.Length];
			int count = Math.Min(index.Length, parentIndex.Length);
			bool alreadySet = false;
			for (int i = 0; i < count; i++)
			{
				if (!alreadySet && parentIndex[i] == index[i])
				{
					rtn[i] = 0;
				}
				else if (alreadySet)
				{
					rtn[i] = index[i];
				}
				else
				{
					rtn[i] = index[i] - parentIndex[i];
					alreadySet = true;
				}
			}
			for (int i = count; i < index.Length; i++)
			{
				rtn[i] = index[i];
			}
			return rtn;
		}

		public static int[] GetRelativeIndex(this Node node, int[] parentIndex)
		{
			return node.GetAbsoluteIndex().GetRelativeIndex(parentIndex);
		}

		public static int[] GetRelativeIndex(this Node node, Node parentNode)
		{
			return node.GetRelativeIndex(parentNode.GetAbsoluteIndex());
		}

		/// <summary>
		/// Checks start &lt;= node &lt;= end lexicographically over the common length only, so a
		/// prefix of a boundary counts as inside. For example, with start [1,3] and end [2,0],
		/// [1,5] is inside and [1,2] is not.
		/// </summary>
		public static bool isBetween(this Node node, int[] startNodeIndexes, int[] endNodeIndexes)
		{
			int[] index = node.GetAbsoluteIndex();
			int l = Math.Min(index.Length, endNodeIndexes.Length);
			int loop = Math.Min(startNodeIndexes.Length, index.Length);
			for (int i = 0; i < loop; i++)
			{
				if (index[i] > startNodeIndexes[i])
				{
					break;
				}
				else if (index[i] < startNodeIndexes[i])
				{
					return false;
				}
			}
			for (int i = 0; i < l; i++)
			{
				if (index[i] < endNodeIndexes[i])
				{
					break;
				}
				else if (index[i] > endNodeIndexes[i])
				{
					return false;
				}
			}
			return true;
		}

		#endregion Node-related extension methods

		#region LINQ-related extension functions

		/// <summary>
		/// Lazily yields the source followed by the item; GetAbsoluteIndex uses this to append each
		/// level's index.
		/// </summary>
		public static IEnumerable<T> Add<T>(this IEnumerable<T> source, T item)
		{
			foreach (T el in source)
			{
				yield return el;
			}
			yield return item;
			yield break;
		}

		/// <summary>
		/// Compares entries left to right, and when one path is a prefix of the other, the shorter
		/// one (the ancestor) sorts first. A null array sorts after any non-null array.
		/// </summary>
		public static int CompareIndex(this int[] self, int[] other)
		{
			if ((self == null) || (other == null))
			{
				if (self != null)
					return -1;

				if (other != null)
					return 1;

				return 0;
			}

			for (int i = 0, l = Math.Min(self.Length, other.Length); i < l; i++)
			{
				if (self[i] < other[i])
					return -1;

				if (self[i] > other[i])
					return 1;
			}

			if (self.Length == other.Length)
				return 0;

			if (self.Length < other.Length)
				return -1;

			return 1;
		}

		#endregion LINQ-related extension functions

		#region Comparer-related extension methods

		public static IComparer<T> GetComparer<T>(this Comparison<T> comparison)
		{
			return new ComparisonComparer<T>(comparison);
		}

		private class ComparisonComparer<T> : Comparer<T>
		{
			Comparison<T> comparison;
			public ComparisonComparer(Comparison<T> comparison)
			{
				this.comparison = comparison;
			}

			public override int Compare(T x, T y)
			{
				return comparison(x, y);
			}
		}

		#endregion Comparer-related extension methods

		#region Base-Type-related extension methods

		/// <summary>
		/// Runs the action on the element and returns that same element, so a side effect can sit
		/// inside an expression.
		/// </summary>
		public static T Do<T>(this T element, Action<T> code)
		{
			code(element);
			return element;
		}

		#endregion Base-Type-related extension methods

		#region Aspose Word extension methods

		/// <summary>
		/// Once a callback has stopped, it skips every later match, so each Replace call below
		/// creates a fresh one.
		/// </summary>
		public static IReplacingCallback NewReplacingCallback(Func<ReplacingArgs, ReplaceAction> replacing)
		{
			return new ReplacingCallback { replacingImpl = replacing };
		}

		private class ReplacingCallback : IReplacingCallback
		{
			public Func<ReplacingArgs, ReplaceAction> replacingImpl;
			private bool stopOnNext = false;

			/// <summary>
			/// ReplaceAndStop replaces the current match and then returns Skip for every later
			/// match. Any other action is cast to Aspose's enum by its numeric value.
			/// </summary>
			Aspose.Words.Replacing.ReplaceAction IReplacingCallback.Replacing(ReplacingArgs e)
			{
				if (this.stopOnNext)
				{
					return Aspose.Words.Replacing.ReplaceAction.Skip;
				}
				ReplaceAction rtn = this.replacingImpl(e);
				if (rtn == ReplaceAction.ReplaceAndStop)
				{
					this.stopOnNext = true;
					return Aspose.Words.Replacing.ReplaceAction.Replace;
				}
				return (Aspose.Words.Replacing.ReplaceAction)rtn;
			}
		}

		public static void Replace(this Range range, string oldValue, Func<ReplacingArgs, ReplaceAction> replacing)
		{
			// The text is escaped so that it is matched literally, not as a pattern.
			range.Replace(new Regex(Regex.Escape(oldValue)), replacing);
		}

		public static void Replace(this Range range, Regex pattern, Func<ReplacingArgs, ReplaceAction> replacing)
		{
			range.Replace(pattern, NewReplacingCallback(replacing), false);
		}

		#endregion Aspose Word extension methods

		#region IBaseList methods

		/// <summary>
		/// A list that already implements IEnumerable&lt;E&gt; is returned unchanged, and a null
		/// list gives null. Otherwise it searches T and its interfaces for a one-parameter default
		/// indexer assignable to E. An int indexer wins at once, an object indexer is used only as
		/// a fallback, and if neither exists the result is null.
		/// </summary>
		private static IEnumerable<E> InnerAsEnumerable<T, E>(T list) where T : IBaseList
		{
			if (typeof(IEnumerable<E>).IsInstanceOfType(list))
			{
				return (IEnumerable<E>)list;
			}
			else if (list == null)
			{
				return null;
			}

			PropertyInfo indexerWithObject = null;

			var myTypePropertyInfo =
				from type in new[] { typeof(T) }.Concat(typeof(T).GetInterfaces())
				from defaultMember in type.GetCustomAttributes(typeof(System.Reflection.DefaultMemberAttribute), true).Cast<DefaultMemberAttribute>()
				let indexer = type.GetProperty(defaultMember.MemberName)
				where indexer != null && typeof(E).IsAssignableFrom(indexer.PropertyType)
				let indexParameters = indexer.GetIndexParameters()
				where indexParameters.Length == 1
				select new { property = indexer, indexParameters = indexParameters };

			foreach (var param in myTypePropertyInfo)
			{
				if (param.indexParameters[0].ParameterType == typeof(int))
				{
					return new BaseListEnumerable<T, E>(list, param.property);
				}
				if (param.indexParameters[0].ParameterType == typeof(object))
				{
					indexerWithObject = param.property;
				}
			}

			if (indexerWithObject != null)
			{
				return new BaseListEnumerable<T, E>(list, indexerWithObject);
			}
			return null;
		}

		/// <summary>
		/// Calls InnerAsEnumerable by reflection so that the element type can be chosen at runtime.
		/// </summary>
		public static IEnumerable AsEnumerable<T>(this T list, Type E) where T : IBaseList
		{
			return (IEnumerable)typeof(Helper)
				.GetMethod("InnerAsEnumerable", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod)
				.MakeGenericMethod(new Type[] { typeof(T), E })
				.Invoke(null, new object[] { list });
		}

		public static IEnumerable<E> AsEnumerable<T, E>(this T list) where T : IBaseList
		{
			return InnerAsEnumerable<T, E>(list);
		}

		/// <summary>
		/// Uses each one-parameter indexer's own return type as the element type and returns the
		/// first sequence that can be built, or null.
		/// </summary>
		public static IEnumerable AsEnumerable<T>(this T list) where T : IBaseList
		{
			var myTypeInfo =
				from type in new[] { typeof(T) }.Concat(typeof(T).GetInterfaces())
				from defaultMember in type.GetCustomAttributes(typeof(System.Reflection.DefaultMemberAttribute), true).Cast<DefaultMemberAttribute>()
				let indexer = type.GetProperty(defaultMember.MemberName)
				where indexer != null && indexer.GetIndexParameters().Length == 1
				from enumerable in new[] { list.AsEnumerable<T>(indexer.PropertyType) }
				where enumerable != null
				select enumerable;

			return myTypeInfo.FirstOrDefault();
		}

		private class BaseListEnumerable<T, E> : IEnumerable<E>
			 where T : IBaseList
		{
			private readonly T enumerable;
			private readonly PropertyInfo indexerProperty;

			public BaseListEnumerable(T enumerable, PropertyInfo indexerProperty)
			{
				this.enumerable = enumerable;
				this.indexerProperty = indexerProperty;
			}

			#region IEnumerable Members

			public IEnumerator<E> GetEnumerator()
			{
				return new BaseListEnumerator
				{ enumerable = this, count = this.enumerable.Count }; // the List Count is prefetched for performance reasons.
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
			#endregion

			#region Nested type: Enumerator

			private class BaseListEnumerator : IEnumerator<E>
			{
				public BaseListEnumerable<T, E> enumerable;
				public int count; // the List Count is prefetched for performance reasons.

				#region IEnumerator Members
				private int index = -1;

				public E Current
				{
					get
					{
						// The index is passed as a boxed int, which also satisfies an object-typed
						// indexer parameter.
						return (E)enumerable.indexerProperty.GetGetMethod().Invoke(enumerable.enumerable, new object[] { this.index });
					}
				}

				public void Dispose()
				{
					this.enumerable = null;
				}

				object IEnumerator.Current
				{
					get { return this.Current; }
				}

				/// <summary>
				/// Enumeration stops at the Count read when it began, so later additions or
				/// removals are not seen.
				/// </summary>
				public bool MoveNext()
				{
					return ++index < count;
				}

				public void Reset()
				{
					index = -1;
				}
				#endregion
			}

			#endregion
		}

		#endregion IBaseList methods

		#region regex methods

		/// <summary>
		/// Reverses TagHelper.DoubleAngleBrackets by replacing non-overlapping "&gt;&gt;" with
		/// "&gt;" from left to right, so "&gt;&gt;&gt;&gt;" becomes "&gt;&gt;".
		/// </summary>
		public static string RemoveDoubleAngleBrackets(this string TagName)
		{
			return Regex.Replace(TagName, ">>", ">");
		}

		#endregion regex methods
	}
}
