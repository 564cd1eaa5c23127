/*
 * Single-value tag whose value is read directly from the template entity's DataSingleValue at
 * produce time.
 */
using Aspose.Words;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
	internal class WordSingleValue :  BaseWordSingleValue<ITemplateSingleValue>
	{
		public WordSingleValue(BaseWordObject Parent, ITemplateSingleValue TemplateSingleValue, 
			Node TemplateNode, string TagName, int[] TagIndex) : base(Parent, TemplateSingleValue, 
			TemplateNode, TagName, TagIndex)
		{
			
		}

		protected override IDataSingleValue DataSingleValue
		{
			get { return Entity.DataSingleValue; }
		}
	}
}
