/*
 * Template-side view of a table column. It finds its data column through the parent table's data
 * table, using the column's object id. Before returning that column, it pushes the template's
 * KeepSourceFormats and Format onto it. Its own format properties are read-only views of the
 * template settings.
 */
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using IDataColumn=JaldaRex.Reporting.Interfaces.IDataColumn;
using IDataObj=JaldaRex.Reporting.Interfaces.IDataObj;
using IDataTable=JaldaRex.Reporting.Interfaces.IDataTable;
using ITemplateTable=JaldaRex.Reporting.Interfaces.ITemplateTable;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
	/// <summary>
	/// Implementation of ITemplateColumn.
	/// </summary>
	internal class TemplateColumn : TemplateDataEntity<ColumnNode, Garvovex.Reporting.Reports.Tree.Content.ColumnNode, ColumnNodeSettings, IDataColumn>, ITemplateColumn
	{
		private readonly TemplateTable _templateTable;

		/// <summary>
		/// The casts throw InvalidCastException if the parent is not a TemplateTable or the
		/// settings are not ColumnNodeSettings.
		/// </summary>
		public TemplateColumn(ITemplateEntityEx parentTemplateEntity, TemplateNodeSettings templateNodeSettings, IDataApps dataApps)
			: this((TemplateTable)parentTemplateEntity, (ColumnNodeSettings)templateNodeSettings, dataApps) { }

		public TemplateColumn(TemplateTable templateTable, ColumnNodeSettings columnNodeSettings, IDataApps dataApps)
			: base(templateTable.OfficeReport, columnNodeSettings, dataApps)
		{
			_templateTable = templateTable;
		}
		/// <summary>
		/// Replaces the base lookup in the data document; returns null at any missing link: no
		/// table, a table without ITemplateTable, no data table, or no column for the id.
		/// </summary>
		protected override IDataColumn RetrieveDataI()
		{
			ITemplateTable templateTable;

			if (_templateTable == null ||
				!_templateTable.UnknownSupports<ITemplateTable>(out templateTable))
				return null;

			var dataTable = templateTable.DataTable;
			if (dataTable == null)
				return null;

			var dataColumn = dataTable.Columns[TemplateNodeSettings.ObjectId];
			if (dataColumn == null)
				return null;

			// Both values are reassigned on every retrieval, so the returned column always
			// reflects this template column's settings.
			dataColumn.KeepSourceFormats = KeepSourceFormats;
			dataColumn.Format = Format;
			return dataColumn;
		}

		#region NPODataModel

		public ITemplateTable Table
		{
			get { return _templateTable; }
		}

		public IDataColumn DataColumn
		{
			get { return DataI; }
		}

		public bool KeepSourceFormats
		{
			get { return TemplateNodeSettings.KeepSourceFormats; }
			// Both setters throw NotSupportedException; the values can only come from the template
			// settings.
			set { throw new System.NotSupportedException(); }
		}

		public string Format { get => TemplateNodeSettings.Format;
			set { throw new System.NotSupportedException(); }
		}
		#endregion

	}
}
