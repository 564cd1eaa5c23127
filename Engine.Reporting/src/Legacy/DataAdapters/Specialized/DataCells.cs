/*
 * Hands out one IDataCell per (row, column) position. Each cell is built lazily by the injected
 * factory from the content nodes whose template settings sit at that position, together with their
 * distinct settings. It is then cached, so repeated lookups return the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using CellNode = Garvovex.Reporting.Reports.Tree.Content.CellNode;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
	/// <summary>
	/// Implementation of IDataCells
	/// </summary>
	internal class DataCells<TDataObj> :
		SpecializedDataEntity<TDataObj, IDataCells, CellNode>,
		IDataCells
		where TDataObj : DataObj
	{
		private readonly DataEntityFactory _cellFactory;
		/// <summary>
		/// Tuple keys compare by value, so two separately created (2, 3) tuples find the same
		/// entry.
		/// </summary>
		private readonly Dictionary<Tuple<int, int>, IDataCell> _cells = new Dictionary<Tuple<int, int>, IDataCell>();
		public DataCells(IDataChild interfaceAggregator, IEnumerable<CellNode> nodes, DataEntityFactory cellFactory)
			: base(interfaceAggregator, nodes) => _cellFactory = cellFactory;

		IDataCell IDataCells.GetDataCell(int Row, int Column)
		{
			IDataCell dataCell;
			if (_cells.TryGetValue(Tuple.Create(Row, Column), out dataCell))
				return dataCell;

			// A position with no matching nodes still gets a cell, built from an empty sequence,
			// and that cell is cached like any other.
			var cellContentNodes = AllNodes.Where(c => c.TemplateNode.Settings.Row == Row && c.TemplateNode.Settings.Column == Column).Cached(false);
			var cellNodeSettingses = cellContentNodes.Select(node => node.TemplateNode.Settings).Distinct();

			dataCell = _cellFactory(this, cellContentNodes, cellNodeSettingses).UnknownCast<IDataCell>();
			// Add cannot meet a duplicate key, because the lookup above has just missed for this
			// same position.
			_cells.Add(Tuple.Create(Row, Column), dataCell);

			return dataCell;
		}
	}
}
