/*
 * Column tag bound to a template column. It reads ShowHeader from the column's own property values
 * and WrapText from the owning table's properties. It exports either the column itself or its
 * whole data table for BaseWordColumn to lay out. When the whole table is exported, the column's
 * index selects the values.
 */
using System;
using Aspose.Cells;
using Aspose.Words;
using JaldaRex.Reporting.CustomProperties;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Word.BaseTags;
using JaldaRex.Reporting.ReportingApp.Word.Properties;

namespace JaldaRex.Reporting.ReportingApp.Word.Tags
{
	internal class WordColumn : BaseWordColumn<ITemplateColumn>
	{
		public class TagProperties : BaseWordObject.TagProperties
		{
			public TagProperties(IPropertyValueList PropertyValues) : base(PropertyValues) {}

			#region ShowHeader
			private static readonly ReportingPropertyValue<bool>[] ShowHeaderValues =
				new ReportingPropertyValue<bool>[]{
													  new ReportingPropertyValue<bool>() {Description = Resources.ColumnTagShowHeaderTrue, Value = true},
													  new ReportingPropertyValue<bool>() {Description = Resources.ColumnTagShowHeaderFalse, Value = false}
												  };

			private ReportingPropertyValue<bool>[] GetShowHeaderValueList()
			{
				return ShowHeaderValues;
			}

			[ReportingPropertyLabel(typeof(Resources), "ColumnTagShowHeaderLabel")]
			[ReportingValueListMethod(ValueListType.List, "GetShowHeaderValueList")]
			public bool ShowHeader
			{
				// Stored under the key "ExcelColumnTag.ShowHeader"; defaults to true when unset.
				get {return Values.GetValue<bool>("ExcelColumnTag.ShowHeader", true);}
				set {Values.Bools["ExcelColumnTag.ShowHeader"] = value;}
			}
			#endregion
		}

		private TagProperties properties;

		public WordColumn(BaseWordObject Parent, ITemplateColumn TemplateColumn, Node TemplateNode, string TagName, int[] TagIndex) 
			: base(Parent, TemplateColumn, TemplateNode, TagName, TagIndex)
		{
			// Entities without a property value list get no properties, and GetShowHeader then
			// treats the header as shown.
			if (Entity.UnknownIs<IPropertyValueList>())
				properties = new TagProperties(this.Entity.UnknownAs<IPropertyValueList>());
			else
				properties = null;
		}

		protected override bool GetShowHeader()
		{
			return properties == null || properties.ShowHeader;
		}

		protected override bool GetWrapText()
		{
			// Wrapping comes from the table tag's properties, not from the column's.
			var tagProps = new WordTable.TagProperties((Entity.Table).UnknownAs<IPropertyValueList>());
			return tagProps.WrapText;
		}

		protected override bool GetKeepSourceFormats()
		{
			return Entity.KeepSourceFormats;
		}

		/// <summary>
		/// A column that exports itself yields column 0. Otherwise the whole data table is exported
		/// and ColIndex becomes the column's index in it. A null result makes BaseWordColumn use a
		/// blank workbook.
		/// </summary>
		protected override string Export(out int ColIndex)
		{
			ColIndex = 0;
			if (Entity.DataColumn == null)
				return null;
			if (Entity.DataColumn.UnknownIs<IExportToBiff>())
				return Entity.DataColumn.UnknownAs<IExportToBiff>().ExportToBiff();
			else if (Entity.DataColumn.DataTable.UnknownIs<IExportToBiff>())
			{
				ColIndex = Entity.DataColumn.Index;
				return Entity.DataColumn.DataTable.UnknownAs<IExportToBiff>().ExportToBiff();
			}

			return null;
		}

		/// <summary>
		/// Both maxima come from the first worksheet only, matching the worksheet the layout code
		/// reads.
		/// </summary>
		protected override int GetMaxDataRow(Workbook WB)
		{
			return WB.Worksheets[0].Cells.MaxDataRow;
		}

		protected override int GetMaxDataColumn(Workbook WB)
		{
			return WB.Worksheets[0].Cells.MaxDataColumn;
		}
	}
}
