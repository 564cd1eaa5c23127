/*
 * Exposes a table tag's layout options as typed properties over its property list, each stored
 * under an "ExcelTableTag." key with its own default. When Show Headers is edited,
 * OnShowHeadersChange decides once per instance whether the change should also reach the columns.
 * If so, SetShowHeaders then writes the value into every column's list. The two flags carry that
 * decision from the handler to the setter, so the handler must run before the setter for the
 * answer to apply.
 */
namespace JaldaRex.Reporting.ReportingApp.Excel.Base
{
	using System;
	using System.Windows.Forms;
	using Interfaces;
	using CustomProperties;

	public class ExcelTableTagProperties : ExcelTagProperties
	{
		/// <summary>
		/// Stays true until the first Show Headers change reaches the column check; later changes
		/// reuse the stored FResetColumns answer.
		/// </summary>
		private bool FAskToResetColumns;
		private bool FResetColumns;

		public ExcelTableTagProperties(IPropertyValueList PropertyValues) :
			base(PropertyValues)
		{
			this.FAskToResetColumns = true;
			this.FResetColumns = false;
		}

		public static bool GetExpandVertically(IPropertyValueList PropertyValues)
		{
			// A null list counts as expanding vertically, so callers without a table still get
			// true.
			return PropertyValues == null || (bool)PropertyValues.GetValue("ExcelTableTag.ExpandVertically", PropertyType.ptBoolean, true);
		}

		bool GetExpandLaterally()
		{
			return (bool)PropertyValues.GetValue("ExcelTableTag.ExpandLaterally", PropertyType.ptBoolean, false);
		}

		bool GetExpandVertically()
		{
			return GetExpandVertically(PropertyValues);
		}

		ExcelTableTagShowHeader GetShowHeaders()
		{
			return (ExcelTableTagShowHeader)PropertyValues.GetValue("ExcelTableTag.ShowHeaders", PropertyType.ptInteger, ExcelTableTagShowHeader.ShowOnFirstRow);
		}

		void SetExpandLaterally(bool Value)
		{
			PropertyValues.SetBooleanValue("ExcelTableTag.ExpandLaterally", Value);
		}

		void SetExpandVertically(bool Value)
		{
			PropertyValues.SetBooleanValue("ExcelTableTag.ExpandVertically", Value);
		}

		void SetShowHeaders(ExcelTableTagShowHeader Value)
		{
			PropertyValues.SetIntegerValue("ExcelTableTag.ShowHeaders", (int)Value);

			if (FResetColumns)
			{
				if (PropertyValues.UnknownSupports<ITemplateTable>(out var table))
				{
					// Iterates over every column of the table.
					for (var k = 0; k < table.Columns.Count; k++)
					{
						if (table.Columns[k].UnknownSupports<IPropertyValueList>(out var columnValues))
							ExcelColumnTagProperties.SetShowHeader(columnValues, Value);
					}
				}
			}
		}

		bool GetWrapText()
		{
			return (bool)PropertyValues.GetValue("ExcelTableTag.WrapText", PropertyType.ptBoolean, true);
		}

		void SetWrapText(bool Value)
		{
			PropertyValues.SetBooleanValue("ExcelTableTag.WrapText", Value);
		}

		protected ReportingPropertyValue<int>[] GetShowHeadersValueList()
		{
			return Constants.ExcelColumnTagShowHeaderPossibleValues;
		}

		protected bool OnShowHeadersChange(IPropertyDef Property_, IPropertyDefList Properties)
		{
			var EValue = ShowHeaders;
			// Leaves early when the edited value equals the current one, so the flags stay
			// untouched and nobody is asked.
			if (EValue == (ExcelTableTagShowHeader)Property_.Value)
				return false;

			if (!PropertyValues.UnknownSupports<ITemplateTable>(out var ETable))
				return false;

			if (this.FAskToResetColumns)
			{
				// Starts as true so that, if every column already matches the table's current
				// value, the columns follow the new value without a question; only a differing
				// column, e.g. one set to Hide while the table shows on the first row, makes the
				// user choose.
				this.FResetColumns = true;
				this.FAskToResetColumns = false;
				for (var k = 0; k < ETable.Columns.Count; k++)
					if (ETable.Columns[k].UnknownSupports<IPropertyValueList>(out var Params) &&
						ExcelColumnTagProperties.GetShowHeader(Params) != EValue)
					{
						this.FResetColumns = MessageBox.Show("", "Do you want to change this setting also for the columns of the table?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
						break;
					}
			}

			// Every path returns false; the handler only records the decision in the flags.
			return false;
		}

		[ReportingOnChangeMethod("OnShowHeadersChange")]
		[ReportingPropertyLabel("Show Headers")]
		[ReportingValueListMethod(ValueListType.vltCustom, "GetShowHeadersValueList")]
		public ExcelTableTagShowHeader ShowHeaders
		{
			get => GetShowHeaders();
			set => SetShowHeaders(value);
		}

		[ReportingHideProperty]
		public bool ExpandLaterally
		{
			get => GetExpandLaterally();
			set => SetExpandLaterally(value);
		}

		[ReportingPropertyLabel("Expand Range")]
		public bool ExpandVertically
		{
			get => GetExpandVertically();
			set => SetExpandVertically(value);
		}

		[ReportingPropertyLabel("Wrap Text")]
		public bool WrapText
		{
			get => GetWrapText();
			set => SetWrapText(value);
		}
	}
}
