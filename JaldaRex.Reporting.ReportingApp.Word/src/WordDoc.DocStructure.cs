using System;
using System.Collections.Generic;
using Aspose.Words;

namespace JaldaRex.Reporting.ReportingApp.Word
{
	internal partial class WordDoc
	{
		/// <summary>
		/// Reads every tag of the document in document order (ReadRecursive does the walk). The
		/// runs of table-of-contents entries are passed as tocNodes, so a heading's tag that a TOC
		/// repeats is found once, at the heading.
		/// </summary>
		private List<TemplateTag> LoadDocStructure()
		{
			var tags = new List<TemplateTag>();
			var tocNodes = new List<Node>();
			CollectTocNodes(wDoc, tocNodes);
			ReadRecursive(tags, wDoc, new HashSet<Node>(), tocNodes);
			return tags;
		}

		private static void CollectTocNodes(CompositeNode node, List<Node> tocNodes)
		{
			foreach (Node child in node.ChildNodes)
			{
				if (child is Paragraph paragraph && paragraph.ParagraphFormat.StyleName.StartsWith("toc ", StringComparison.OrdinalIgnoreCase))
				{
					tocNodes.AddRange(paragraph.ChildNodes);
				}
				else if (child is CompositeNode composite)
				{
					CollectTocNodes(composite, tocNodes);
				}
			}
		}
	}
}
