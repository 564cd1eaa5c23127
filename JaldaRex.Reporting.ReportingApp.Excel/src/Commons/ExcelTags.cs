/*
 * Two abstract tag bases that tie a sheet range to the template entity found there. Each one
 * exposes the entity's template entity as PropertyValues when that entity is a property list. Each
 * anchors its range at the top-left cell of the entity's area.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Excel.Base;

namespace JaldaRex.Reporting.ReportingApp.Excel.Commons
{
    public abstract class ExcelEntityCellTag<S, R> : ExcelEntityRange<S, R>, IExcelTag
	{
		#region IExcelTags

		public new IPropertyValueList PropertyValues { get; private set; }

		private ExcelSheetEntity _sheetentity;
		public virtual ExcelSheetEntity SheetEntity
		{
			get { return _sheetentity; }
			set 
			{ 
				_sheetentity = value;
				// Assigning a null entity throws here. When the template entity is not a property
				// list, PropertyValues keeps its earlier value.
				if (_sheetentity.TemplateEntity is IPropertyValueList)
				{
					PropertyValues = _sheetentity.TemplateEntity as IPropertyValueList;
				}
			}
		}

        #endregion IExcelTags


        #region overridables

        protected override ExcelCellCoordinate GetReferenceCoordinates()
		{
			return new ExcelCellCoordinate(SheetEntity.Area.StartRow, SheetEntity.Area.StartColumn);
		}
        #endregion overridables

        #region ctors

		public ExcelEntityCellTag(S Sheet, ExcelSheetEntity SheetEntity)
			: base(Sheet)
		{
			// The setter runs after the base constructor, so PropertyValues is filled before any
			// derived constructor body runs.
			this.SheetEntity = SheetEntity;
		}

		#endregion ctors
	}

	public abstract class ExcelEntityRangeTag<S, R> : ExcelEntityRangeGroup<S, R>, IExcelTag
	{
		#region overridables

		protected override ExcelCellCoordinate GetReferenceCoordinates()
		{
			return new ExcelCellCoordinate(SheetEntity.Area.StartRow, SheetEntity.Area.StartColumn);
		}

		#endregion overridables

		#region ctors

		public ExcelEntityRangeTag(S Sheet, ExcelSheetEntity SheetEntity)
			: base(Sheet)
		{
			this.SheetEntity = SheetEntity;
		}

		#endregion ctors

		#region IExcelTags

		public new IPropertyValueList PropertyValues { get; set; }

		private ExcelSheetEntity _sheetentity;
		public virtual ExcelSheetEntity SheetEntity
		{
			get { return _sheetentity; }
			set
			{
				_sheetentity = value;
				// In this class, a template entity that is not a property list clears
				// PropertyValues.
				if (_sheetentity.TemplateEntity is IPropertyValueList)
				{
					PropertyValues = _sheetentity.TemplateEntity as IPropertyValueList;
				}
				else
				{
					PropertyValues = null;
				}
			}
		}
        #endregion IExcelTags

    }
}
