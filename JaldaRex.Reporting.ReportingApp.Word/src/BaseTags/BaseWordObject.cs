/*
 * Common base for every Word tag. A tag receives the output document through ITag.PrepareOutput,
 * locates its output node by mapping its template node's position into that document, then runs
 * the subclass's PrepareOutput; ITag.Produce later runs Produce. Each tag holds its parent weakly
 * and can relocate its output node relative to the parent's output node through ResetProduce. The
 * WordDocGroup is found by walking up the parent chain.
 */
using Aspose.Words;
using JaldaRex.Reporting.CustomProperties;
using JaldaRex.Reporting.Interfaces;
using System;
using JaldaRex.Reporting.ReportingApp.Word.Tags;

namespace JaldaRex.Reporting.ReportingApp.Word.BaseTags
{
	internal abstract class BaseWordObject : MarshalByRefObject, ITag
	{
		/// <summary>
		/// Held weakly, so this tag does not keep its parent alive; Parent returns null once the
		/// target has been collected.
		/// </summary>
		private WeakReference parent;
		private WordDoc outputDoc;
		private Node trueOutputNode;

		protected abstract void PrepareOutput();
		protected abstract void Produce();

		public BaseWordObject(BaseWordObject Parent)
		{
			this.parent = new WeakReference(Parent);
		}

		protected BaseWordObject Parent
		{
			get
			{
				if (!parent.IsAlive)
					return null;
				return (BaseWordObject) parent.Target;
			}
		}

		protected virtual WordDocGroup WordDocumentGroup
		{
			// Walks up the parent chain until an override answers; WordDocGroup returns itself,
			// and a missing parent gives null.
			get 
			{
				if (Parent == null)
					return null;
				return Parent.WordDocumentGroup;
			}
		}

		protected WordDoc OutputWordDoc
		{
			get 
			{
				return outputDoc;
			}
		}

		protected Document OutputDocument
		{
			get 
			{
				if (OutputWordDoc == null)
					return null;
				return OutputWordDoc.Document;
			}
		}

		public abstract Node TemplateNode
		{
			get;
		}

		public virtual Node TrueOutputNode
		{
			get
			{
				return trueOutputNode;
			}
		}

		#region ITag Members

		/// <summary>
		/// Non-Word outputs are ignored. For a WordDoc, the document must be stored before
		/// UpdateOutputNode, because locating the node reads OutputDocument.
		/// </summary>
		void ITag.PrepareOutput(IReportingFile Output)
		{
			if (Output is WordDoc)
			{
				outputDoc = (WordDoc) Output;
				UpdateOutputNode(true);
				PrepareOutput();
			}
		}

		protected virtual Node GetOutputNodeWithoutParent()
		{
			throw new InvalidOperationException("Invalid Word node update!");
		}

		/// <summary>
		/// On initialization, the template node's absolute index is looked up in the output
		/// document. Otherwise, the template node's index relative to the parent's template node is
		/// reapplied from the parent's current output node, so the parent's TrueOutputNode must
		/// already be correct.
		/// </summary>
		protected virtual Node GetOutputNode(bool Initialize)
		{
			if (Initialize)
				return Helper.GetNode(OutputDocument, Helper.GetAbsoluteIndex(TemplateNode));
			else if (Parent == null)
				return GetOutputNodeWithoutParent();
			else
				return Helper.GetNode(OutputDocument, Helper.GetAbsoluteIndex(Helper.GetRelativeIndex(TemplateNode, Helper.GetAbsoluteIndex(Parent.TemplateNode)), Helper.GetAbsoluteIndex(Parent.TrueOutputNode)));
		}

		protected virtual void UpdateOutputNode(bool Initialize)
		{
			trueOutputNode = GetOutputNode(Initialize);
		}

		void ITag.Produce()
		{
			Produce();
		}

		public virtual void ResetProduce()
		{
			// Relocates relative to the parent; a tag without a parent reaches
			// GetOutputNodeWithoutParent, which throws unless overridden.
			UpdateOutputNode(false);
		}

		#endregion

		/// <summary>
		/// Property wrapper that also keeps the raw value list, hidden from the property display by
		/// ReportingHideProperty.
		/// </summary>
		public abstract class TagProperties : BaseCustomPropertiesAndValues
		{
			protected TagProperties(IPropertyValueList propertyValues) : base (propertyValues) { FPropertyValues = propertyValues; }

			private IPropertyValueList FPropertyValues;
			[ReportingHideProperty()]
			public IPropertyValueList PropertyValues
			{
				get {return FPropertyValues;}
			}
		}
	}
}
