/*
 * Property keys, display labels and value lists for Excel tag settings, plus typed wrappers over a
 * tag's property list. ExcelTagProperties only holds the IPropertyValueList it is given.
 * ExcelImageTagProperties maps MaxWidth, MaxHeight, StretchAction and ExpandLaterally onto keys in
 * that list, so every get and set reads or writes the list directly and nothing is cached on the
 * object. Keys are built by concatenation; for example, cpImageTagMaxWidth is
 * "ExcelImageTag.MaxWidth".
 */
using JaldaRex.Reporting.CustomProperties;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.ReportingApp.Excel.Base
{
	/// <summary>
	/// Holds the keys under which tag settings are stored in the property list, the labels and
	/// choice texts attached to those settings, and the integer values behind each choice.
	/// </summary>
	internal static class Constants
	{
		// Importacion / Exportacion XML
		public const string cpExcel = "Excel";
		public const string cpImageTag = cpExcel + "ImageTag";
		public const string cpImageTagMaxWidth = cpImageTag + ".MaxWidth";
		public const string cpImageTagMaxHeight = cpImageTag + ".MaxHeight";
		public const string cpImageTagStretchAction = cpImageTag + ".StretchAction";
		public const string cpImageTagExpandLaterally = cpImageTag + ".ExpandLaterally";

		public const string cpColumnTag = cpExcel + "ColumnTag";
		public const string cpColumnTagShowHeader = cpColumnTag + ".ShowHeader";

		/// <summary>
		/// This key is written out as a literal rather than built from cpExcel, but its value
		/// equals cpExcel + "TableTag".
		/// </summary>
		public const string cpTableTag = "ExcelTableTag";                         
		public const string cpTableTagExpandLaterally = cpTableTag + ".ExpandLaterally";
		public const string cpTableTagExpandVertically = cpTableTag + ".ExpandVertically";
		public const string cpTableTagShowHeaders = cpTableTag + ".ShowHeaders";
		public const string cpTableTagWrapText = cpTableTag + ".WrapText";

		public const string PageEntitySuffix = "_Page";

        public const string ImageTagMaxWidthLabel = "Max Width";
        public const string ImageTagMaxHeightLabel = "Max Height";        
        public const string ImageTagStretchActionLabel = "Stretch Action";
        public const string ImageTagStretchActionNone = "Don't fit";
        public const string ImageTagStretchActionFitInside = "Fit Inside";
        public const string ImageTagStretchActionFitWidth = "Fit Width";
        public const string ImageTagStretchActionFitHeight = "Fit Height";        
        public const string ImageTagStretchActionStretch = "Stretch";
        public const string ColumnTagShowHeaderHide = "Hide";
        public const string ColumnTagShowHeaderShowOnFirstRow = "Show in tag cell";
        public const string ColumnTagShowHeaderShowOnUpperRow = "Show above tag cell";
        public const string ColumnTagShowHeaderCustom = "(custom)";

		/// <summary>
		/// Pairs each stretch choice text with an integer from 0 to 4, in listing order.
		/// </summary>
		public static readonly ReportingPropertyValue<int>[] ExcelImageTagStrechActionPossibleValues =
            new[]
            {
                new ReportingPropertyValue<int>() {Description = ImageTagStretchActionNone, Value = 0},
                new ReportingPropertyValue<int>() {Description = ImageTagStretchActionFitInside, Value = 1},
                new ReportingPropertyValue<int>() {Description = ImageTagStretchActionFitWidth, Value = 2},
                new ReportingPropertyValue<int>() {Description = ImageTagStretchActionFitHeight, Value = 3},
                new ReportingPropertyValue<int>() {Description = ImageTagStretchActionStretch, Value = 4}
            };

		/// <summary>
		/// The header choices run from 0 to 2; ColumnTagShowHeaderCustom is not among them.
		/// </summary>
		public static readonly ReportingPropertyValue<int>[] ExcelColumnTagShowHeaderPossibleValues =
            new[]
            {
                new ReportingPropertyValue<int>() {Description = ColumnTagShowHeaderHide, Value = 0},
                new ReportingPropertyValue<int>() {Description = ColumnTagShowHeaderShowOnFirstRow, Value = 1},
                new ReportingPropertyValue<int>() {Description = ColumnTagShowHeaderShowOnUpperRow, Value = 2}
            };

         
		public const string rsExcel_Table_ResetColumnsPropertyValue = "Do you want to change this setting also for the columns of the table?";
	}


    /// <summary>
    /// Base class for the tag setting wrappers; subclasses read and write the given list through
    /// PropertyValues.
    /// </summary>
    public class ExcelTagProperties : BaseCustomProperties
    {
        private IPropertyValueList FPropertyValues;

        #region Ctor

        public ExcelTagProperties(IPropertyValueList PropertyValues)
        {
            FPropertyValues = PropertyValues;
        }

        #endregion

        #region properties

        [ReportingHideProperty]
        public IPropertyValueList PropertyValues
        {
            get { return FPropertyValues; }
        }

        #endregion
    }

    public class ExcelImageTagProperties : ExcelTagProperties
	{

		#region Ctor

		public ExcelImageTagProperties(IPropertyValueList list) : base(list) {}
		#endregion

		#region helper gets

		/// <summary>
		/// Width and height are read straight from the Integers indexer with no fallback, unlike
		/// the stretch action and the expand flag, which go through GetValue with a default.
		/// </summary>
		int GetMaxHeight() { return PropertyValues.Integers[Constants.cpImageTagMaxHeight]; }
		int GetMaxWidth() { return PropertyValues.Integers[Constants.cpImageTagMaxWidth]; }
		/// <summary>
		/// The stored integer comes back through GetValue with ptInteger and a None fallback and is
		/// cast to the enum. SetStretchAction writes the enum as an int, so stored values follow
		/// the enum's numbering.
		/// </summary>
		ExcelImageTagStretchAction GetStretchAction() { return (ExcelImageTagStretchAction)PropertyValues.GetValue(Constants.cpImageTagStretchAction, PropertyType.ptInteger, ExcelImageTagStretchAction.None); }
		#endregion helper gets

		#region helper sets

		void SetMaxHeight(int Value) { PropertyValues.Integers[Constants.cpImageTagMaxHeight] = Value; }
		void SetMaxWidth(int Value) { PropertyValues.Integers[Constants.cpImageTagMaxWidth] = Value; }
		void SetStretchAction(ExcelImageTagStretchAction Value) { PropertyValues.Integers[Constants.cpImageTagStretchAction] = (int)Value; }
		#endregion helper sets

		#region other
		/// <summary>
		/// The flag is stored in Bools, and the getter passes false as its fallback.
		/// </summary>
		bool GetExpandLaterally() { return (bool)PropertyValues.GetValue(Constants.cpImageTagExpandLaterally, PropertyType.ptBoolean, false); }
		void SetExpandLaterally(bool Value) { PropertyValues.Bools[Constants.cpImageTagExpandLaterally] = Value; }
		#endregion

        /// <summary>
        /// The ReportingValueListMethod attribute on StretchAction names this method by string, so
        /// the method name and that string must stay the same.
        /// </summary>
        private ReportingPropertyValue<int>[] GetStretchActionValueList()
        {
            return Constants.ExcelImageTagStrechActionPossibleValues;
        }

        #region properties

        [ReportingPropertyLabel(Constants.ImageTagMaxWidthLabel)]
		public int MaxWidth
		{
			get { return GetMaxWidth(); }
			set { SetMaxWidth(value); }
		}

        [ReportingPropertyLabel(Constants.ImageTagMaxHeightLabel)]
		public int MaxHeight
		{
			get { return GetMaxHeight(); }
			set { SetMaxHeight(value); }
		}

        /// <summary>
        /// This label is a literal rather than ImageTagStretchActionLabel.
        /// </summary>
        [ReportingPropertyLabel("Stretch")]
        [ReportingValueListMethod(ValueListType.vlConstants, "GetStretchActionValueList")]
		public ExcelImageTagStretchAction StretchAction
		{
			get { return GetStretchAction(); }
			set { SetStretchAction(value); }
		}

		[ReportingHideProperty]
		public bool ExpandLaterally
		{
			get { return GetExpandLaterally(); }
			set { SetExpandLaterally(value); }
		}

		#endregion
    }

}
