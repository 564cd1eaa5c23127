/*
 * Root group of a Word document's tag tree. It answers WordDocumentGroup with itself, which ends
 * the parent walk in BaseWordObject. It collects sections to be merged into their preceding
 * sections and removed when output is finalized.
 */
using System.Collections.Generic;
using Aspose.Words;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
	internal class WordDocGroup : BaseWordGroupObject
	{
		List<Section> sectionList;

		public WordDocGroup(BaseWordObject Parent) : base (Parent) 
		{
			sectionList = new List<Section>();
		}

		protected override WordDocGroup WordDocumentGroup
		{
			get {return this;}
		}

		protected override void PostPrepareOutput()
		{
		
		}

		/// <summary>
		/// Each registered section's body children are moved, in order, to the end of the previous
		/// section's body, and then the section is removed. The previous sibling must be a Section,
		/// so a document's first section cannot be registered.
		/// </summary>
		protected override void FinalizeOutput()
		{
			foreach (Section s in sectionList)
			{
				while (s.Body.ChildNodes.Count != 0)
					((Section) (s.PreviousSibling)).Body.InsertAfter(s.Body.FirstChild, ((Section)(s.PreviousSibling)).Body.LastChild);
				s.Remove();
			}
		}
		
		/// <summary>
		/// Has no template node; it only anchors the tree.
		/// </summary>
		public override Node TemplateNode
		{
			get { return null; }
		}

		protected override void PrepareOutput()
		{

		}

		protected override void Produce()
		{

		}

		public void AddSectionsToMergeAndRemove(Section sec)
		{
			sectionList.Add(sec);
		}
	}
}
