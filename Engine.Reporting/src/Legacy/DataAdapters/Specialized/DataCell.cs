/*
 * Adapts cell content nodes to IDataCell. The cursor base tracks a current CellNode. The BIFF
 * export writes that node's raw bytes to a new, uniquely named file in the document's temporary
 * folder and returns the path. Setting KeepSourceFormats or Format does not store a value; it
 * narrows the nodes to those whose template settings match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
	/// <summary>
	/// Implementation of IDataCell
	/// </summary>
	internal class DataCell : SpecializedDataCursor<DataEntity, IDataCell, CellNode>, IDataCell, IReadEntity, IExportToBiff
	{
		public DataCell(IDataChild interfaceAggregator, IEnumerable<CellNode> cellContentNodes)
			: base(interfaceAggregator, cellContentNodes) { }

		string IExportToBiff.ExportToBiff() => SaveTo("xls");

		/// <summary>
		/// Exports the blob into a file
		/// </summary>
		/// <param name="outputExtension">Output file extension without point e.g. "png"</param>
		private string SaveTo(string outputExtension)
		{
			// With no current node the export returns an empty string instead of a path, so
			// callers must check for it before opening a file.
			if(CurrentNode == null)
			{
				return "";
			}

			// The "N" GUID format gives 32 hex digits without dashes, so each export gets a
			// distinct name; ChangeExtension then appends ".xls", because the combined name has no
			// extension yet.
			string outputFileName = Path.ChangeExtension(Path.Combine(InterfaceAggregator.Doc.GetTemporaryPath(), Guid.NewGuid().ToString("N")), outputExtension);

			using(var outputStream = File.Create(outputFileName))
			{
				outputStream.Write(CurrentNode.RawBytes, 0, CurrentNode.RawBytes.Count());
			}

			return outputFileName;
		}
		#region Array

		public int Row => throw new NotImplementedException();

		public int Column => throw new NotImplementedException();
		#endregion

		#region NPODataModel

		string IReadEntity.ID => DataObj.ID;

		string IDataCell.ID => DataObj.ID;

		public IDataCells DataCells => throw new NotImplementedException();

		bool IDataCell.KeepSourceFormats
		{
			get { throw new NotImplementedException(); }
			set
			{
				// Assigning true keeps only the nodes whose template setting is true; the getter
				// has no stored value to return.
				FilterNodesByContent(node => node.TemplateNode.Settings.KeepSourceFormats == value );
			}
		}

		string IDataCell.Format
		{
			get { throw new NotImplementedException();}
			set
			{
				// Null and empty formats compare as equal here, so assigning null keeps the nodes
				// whose format is "" and the reverse.
				FilterNodesByContent(node => (node.TemplateNode.Settings.Format ?? "") == (value ?? ""));
			}
		}
		#endregion
	}
}
