/*
 * Gives a column tag typed access to its header setting, stored as an integer under
 * "ExcelColumnTag.ShowHeader" and read back as Hide when unset. The static get and set overloads
 * take a bare property list, so the table properties can update each column without building an
 * instance. Vertical expansion is never stored per column; it is read from the owning table.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel.Base
{
	using Interfaces;
	using CustomProperties;

	public class ExcelColumnTagProperties : ExcelTagProperties
	{
		public ExcelColumnTagProperties(IPropertyValueList list) :
			base(list)
		{
		}

		public static ExcelTableTagShowHeader GetShowHeader(IPropertyValueList PropertyValues)
		{
			return (ExcelTableTagShowHeader)PropertyValues.GetValue("ExcelColumnTag.ShowHeader", PropertyType.ptInteger, ExcelTableTagShowHeader.Hide);
		}

		public static void SetShowHeader(IPropertyValueList PropertyValues, ExcelTableTagShowHeader Value)
		{
			PropertyValues.SetIntegerValue("ExcelColumnTag.ShowHeader", (int)Value);
		}

		bool GetExpandVertically()
		{
			var res = true;
			// Yields true unless the list belongs to a column whose table has a property list; in
			// that case the table's value decides.
			if (PropertyValues.UnknownSupports<ITemplateColumn>(out var column) && column.Table != null && column.Table.UnknownSupports<IPropertyValueList>(out var parent))
				res = ExcelTableTagProperties.GetExpandVertically(parent);
			return res;
		}

		ExcelTableTagShowHeader GetShowHeader()
		{
			return GetShowHeader(PropertyValues);
		}

		void SetShowHeader(ExcelTableTagShowHeader Value)
		{
			SetShowHeader(PropertyValues, Value);
		}

		protected ReportingPropertyValue<int>[] GetShowHeaderValueList()
		{
			return Constants.ExcelColumnTagShowHeaderPossibleValues;
		}

		[ReportingPropertyLabel("Show Header")]
		[ReportingValueListMethod(ValueListType.vltCustom, "GetShowHeaderValueList")]
		public ExcelTableTagShowHeader ShowHeader
		{
			get => GetShowHeader();
			set => SetShowHeader(value);
		}

		[ReportingHideProperty]
		public bool ExpandVertically => GetExpandVertically();
	}
}
