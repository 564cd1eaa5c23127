/*
 * Replaces a tag with a single display value in two phases. PrepareOutput swaps the first
 * occurrence of the shared tag name in the output node's range for this instance's unique tag
 * name. Produce later replaces that unique name with the value. The swap keeps tags with identical
 * names apart between the two phases.
 */
using System;
using Aspose.Words;
using Aspose.Words.Replacing;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Word.BaseTags
{
	internal abstract class BaseWordSingleValue<T> : BaseWordEntityObject<T> where T : ITemplateEntity
	{
		public BaseWordSingleValue (BaseWordObject Parent, T TemplateEntity, Node TemplateNode, string TagName, int[] TagIndex) : base(Parent, TemplateEntity, TemplateNode, TagName, TagIndex) { }

		protected abstract IDataSingleValue DataSingleValue { get; }

		protected override void PrepareOutput()
		{
			// ReplaceAndStop limits this to the first match, so each instance claims exactly one
			// occurrence.
			Helper.Replace(TrueOutputNode.Range, TagName, (e) =>
			{
				e.Replacement = UniqueTagName;
				return ReplaceAction.ReplaceAndStop;
			});
		}

		protected override void Produce()
		{
			// With no value, or when the output node is not a paragraph, the unique placeholder
			// stays in the text.
			if (DataSingleValue != null && TrueOutputNode is Paragraph)
			{
				// A null display value becomes an empty string, and newlines become Word line
				// breaks so the value stays within one paragraph.
				string output = DataSingleValue.DisplayValue ?? "";
				output = output.Replace("\n", ControlChar.LineBreak);
				Helper.Replace(TrueOutputNode.Range, UniqueTagName, (e) =>
				{
					e.Replacement = output;
					return ReplaceAction.ReplaceAndStop;
				});
			}
		}
	}
}
