/*
 * Single-value tag for a template field. Unlike WordSingleValue, its value is not read from the
 * entity but supplied through Optimize. Until Optimize is called, DataSingleValue is null and
 * Produce leaves the unique placeholder in place.
 */
using Aspose.Words;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
	internal class WordField : BaseWordSingleValue<ITemplateField>, ITagField, ITagTemplateEntity
	{
		private IDataSingleValue optimizedSingleValue;

		public WordField(BaseWordObject Parent, ITemplateField TemplateField, 
			Node TemplateNode, string TagName, int[] TagIndex) : base(Parent, TemplateField, TemplateNode, TagName, TagIndex)
		{

		}

		#region ITagField Members

		ITemplateEntity ITagField.TemplateEntity 
		{
			get {return Entity;}
		}

		#endregion

		protected override IDataSingleValue DataSingleValue
		{
			get { return optimizedSingleValue; }
		}
		
		public IDataObj DataObj 
		{
			get {return Entity.DataObj;}
		}

		/// <summary>
		/// Sets the value that Produce writes; calling it again replaces the earlier value.
		/// </summary>
		public void Optimize(IDataSingleValue OptimizedSingleValue)
		{
			optimizedSingleValue = OptimizedSingleValue;
		}
	}
}
