/*
 * Adapts column content nodes to IDataColumn. It reports the column's ID, derives a single data
 * type from all of the nodes, and narrows the nodes when KeepSourceFormats or Format is assigned.
 * For Biff and Csv export, it writes the current node's raw bytes to a temporary file.
 */
using System;
using System.IO;
using System.Linq;
using Engine.Reporting.Legacy.TemplateAdapters;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Engine.Messages;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using DataType = JaldaRex.Reporting.Interfaces.DataType;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{

	internal class DataColumn : SpecializedDataCursor<DataEntity, IDataColumn, ColumnNode>, IDataColumn
	{
		public DataColumn(IDataChild interfaceAggregator, System.Collections.Generic.IEnumerable<ColumnNode> nodes)
			: base(interfaceAggregator, nodes)
		{
		}

		#region IReadEntity 

		string IReadEntity.ID
		{
			get { return DataObj.ID; }
		}

		#endregion

		#region IDataColumn

		string IDataColumn.ID
		{
			get { return DataObj.ID; }
		}

		public IDataTable DataTable
		{
			get { throw new NotImplementedException(); }
		}

		public int Index
		{
			get { throw new NotImplementedException(); }
		}

		public bool KeepSourceFormats
		{
			get { throw new NotImplementedException(); }
			set
			{
				// Assigning a value acts as a filter: FilterNodesByContent receives a predicate
				// that matches nodes whose template KeepSourceFormats equals the assigned value.
				FilterNodesByContent(node => node.TemplateNode.Settings.KeepSourceFormats == value);		
			}
		}

		public string Format
		{
			get { throw new NotImplementedException(); }
			set
			{
				// Null and empty are treated as the same format on both sides, so assigning null
				// or "" matches nodes that have no format.
				FilterNodesByContent(node => string.Equals(node.TemplateNode.Settings.Format ?? "", value ?? ""));
			}
		}

		/// <summary>
		/// Decided by the distinct ColumnType values across AllNodes. No values gives Undefined,
		/// and so does a set that holds Undefined or covers every ColumnType member. Exactly one
		/// value is converted with ToDataType, so two nodes of the same defined type map through
		/// ToDataType. Any other mix gives Mixed.
		/// </summary>
		public DataType DataType
		{
			get
			{
				var dataTypes = AllNodes.Select(cn => cn.DataType).Distinct().ToArray();
				if (dataTypes.Length == 0)
				{
					return DataType.Undefined;
				}

				if (dataTypes.Length == Enum.GetValues(typeof(ColumnType)).Length  || dataTypes.Contains(ColumnType.Undefined))
				{
					// Combine all values -> Treat as undefined
					return DataType.Undefined; 
				}

				if (dataTypes.Length == 1)
				{
					return dataTypes[0].ToDataType();
				}

				return DataType.Mixed;
			}
		}

		string IExportToBiff.ExportToBiff()
		{
			return SaveTo("xls");
		}

		string IExportToCsv.ExportToCsv()
		{
			return SaveTo("csv");
		}

		/// <summary>
		/// Returns "" when there is no current node. Otherwise the file is named with a fresh GUID
		/// in "N" format (32 hex digits, no hyphens) under the document's temporary path, and its
		/// extension is set to the given one, so "csv" gives a .csv file. The path is returned.
		/// </summary>
		private string SaveTo(string outputExtension)
		{
			if (CurrentNode == null)
			{
				return "";
			}

			var path = Path.Combine(InterfaceAggregator.Doc.GetTemporaryPath(), Guid.NewGuid().ToString("N"));

			var pathWithCsv = Path.ChangeExtension(path, outputExtension);
			using (var fileStream = File.Create(pathWithCsv))
			{
				var bytes = CurrentNode.RawBytes;
				fileStream.Write(bytes, 0, bytes.Count());
			}

			return pathWithCsv;
		}
		#endregion
	}
}
