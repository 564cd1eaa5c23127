namespace Engine.Reporting.Legacy.TemplateAdapters
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Autofac.Extras.Attributed;
	using JaldaRex.Reporting.Interfaces;
	using Garvovex.Reporting.Reports.Tree.Template;
	using Garvovex.Reporting.Reports.Tree.Template.Settings;
	using ContentTableNode = Garvovex.Reporting.Reports.Tree.Content.TableNode;

	/// <summary>
	/// Adapts a template table node to ITemplateTable; its columns are child entities, and the
	/// table serves as its own column list.
	/// </summary>
	internal class TemplateTable :
		TemplateDataEntity<TableNode, ContentTableNode, TableNodeSettings, IDataTable>,
		ITemplateTable,
		ITemplateEntityList,
		ITemplateContainingEntity
	{
		private readonly ITemplateEntity<ColumnNodeSettings>[] _columnEntities;

		public TemplateTable(OfficeReport officeReport, TemplateNodeSettings templateNodeSettings,
			IEnumerable<TemplateContainedNodeSettings> childNodeSettingses, IDataApps dataApps,
			[WithKey(typeof(ColumnNodeSettings))] ChildTemplateEntityFactory<TemplateTable, ColumnNodeSettings> templateColumnFactory)
			: base(officeReport, (TableNodeSettings)templateNodeSettings, dataApps)
		{
			// One column entity per column template id.
			_columnEntities = childNodeSettingses.N()
				.OfType<ColumnNodeSettings>()
				.GroupBy(n => n.TemplateId)
				.Select(g => templateColumnFactory(this, g.First()))
				.ToArray();
		}

		public IDataTable DataTable => DataI;

		public ITemplateEntityList Columns => this;

		public bool KeepSourceFormats => TemplateNodeSettings.KeepSourceFormats;

		IEnumerable<ITemplateEntity> ITemplateContainingEntity.GetChildren()
		{
			return _columnEntities;
		}

		int ITemplateEntityList.Count => _columnEntities.Length;

		ITemplateEntity ITemplateEntityList.this[object IndexOrID]
		{
			get
			{
				// A string is a column id (case-insensitive); anything else is a position.
				var id = IndexOrID as string;
				if (id != null)
					return _columnEntities.FirstOrDefault(c => string.Equals(c.Name, id, StringComparison.OrdinalIgnoreCase));
				return _columnEntities[Convert.ToInt32(IndexOrID)];
			}
		}
	}
}
