/*
 * Binds a template cell node's settings to a data cell. RetrieveDataI finds the cells object by
 * ObjectId, takes the cell at the configured Row and Column, and pushes the template's
 * KeepSourceFormats and Format onto it. The ITemplateCell properties only read settings, and every
 * setter throws.
 */
namespace Engine.Reporting.Legacy.TemplateAdapters
{
	using global::Engine.Reporting.Legacy.DataAdapters;
	using JaldaRex.Reporting.Interfaces;
	using Garvovex.Reporting.Reports.Tree.Template;
	using Garvovex.Reporting.Reports.Tree.Template.Settings;
	using ContentCellNode = Garvovex.Reporting.Reports.Tree.Content.CellNode;
	using TemplateCellNode = Garvovex.Reporting.Reports.Tree.Template.CellNode;

	internal class TemplateCell :
		TemplateDataEntity<TemplateCellNode, ContentCellNode, CellNodeSettings, IDataCell>,
		ITemplateCell
	{
		/// <summary>
		/// Settings of any type other than CellNodeSettings make this cast throw
		/// InvalidCastException.
		/// </summary>
		public TemplateCell(OfficeReport officeReport, TemplateNodeSettings templateNodeSettings, IDataApps dataApps)
			: base(officeReport, (CellNodeSettings)templateNodeSettings, dataApps)
		{
		}

		protected override IDataCell RetrieveDataI()
		{
			var dataCells = GetDataIFromDoc<IDataCells>(TemplateNodeSettings.ObjectId);
			if (dataCells == null)
				return null;

			var cell = dataCells.GetDataCell(Row, Column);
			if (cell == null)
				return null;

			// Both assignments run before the cell is returned, so callers receive a cell already
			// set to this template's formatting.
			cell.KeepSourceFormats = KeepSourceFormats;
			cell.Format = Format;

			return cell;
		}

		#region ITemplateCell Members

		public IDataCell DataCell
		{
			get => DataI;
			set => throw new System.NotSupportedException();
		}

		public bool KeepSourceFormats
		{
			get => TemplateNodeSettings.KeepSourceFormats;
			set => throw new System.NotSupportedException();
		}

		public int Column
		{
			get => TemplateNodeSettings.Column;
			set => throw new System.NotSupportedException();
		}

		public string Format
		{
			get => TemplateNodeSettings.Format;
			set => throw new System.NotSupportedException();
		}

		public int Row
		{
			get => TemplateNodeSettings.Row;
			set => throw new System.NotSupportedException();
		}

		#endregion
	}
}
