/*
 * Exposes a set of table content nodes as a data table cursor whose columns are looked up by
 * position or by object id and whose current node can be exported to a temporary file. The
 * constructor groups column nodes by object id. Each entry is turned into a column entity by the
 * column factory on first lookup and cached in place. ExportTo picks a CSV or spreadsheet exporter
 * from the current node's exported format; both exporters call SaveTo, which writes the current
 * node's raw bytes unchanged to a new file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Engine.Messages.Requests;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
    internal class DataTable<TDataObj> :
        SpecializedDataCursor<TDataObj, IDataTable, TableNode>,
        IDataTable where TDataObj : DataObj
    {
        /// <summary>
        /// Holds, per object id and in first-seen order, either a ColumnNode[] or the column entity
        /// built from it.
        /// </summary>
        private readonly OrderedDictionary _columns = new OrderedDictionary();
        private readonly DataEntityFactory _columnFactory;

        public DataTable(IDataChild interfaceAggregator, IEnumerable<TableNode> nodes,
            IEnumerable<DataNode> childNodes, DataEntityFactory columnFactory)
            : base(interfaceAggregator, nodes)
        {
            _columnFactory = columnFactory;
            // Same grouping as for dataset fields: object nodes with a non-null ObjectId are
            // merged per id and their ColumnNode children flattened into one array, so keys are
            // unique.
            var queryableColumnNodes = from columnNode in childNodes
                where columnNode.IsObjectNode && columnNode.ObjectId != null
                group columnNode.Nodes.OfType<ColumnNode>() by columnNode.ObjectId
                into columnNodes
                select new
                {
                    key = columnNodes.Key,
                    nodes = columnNodes.SelectMany(a => a).ToArray()
                };

            foreach (var queryableColumnNode in queryableColumnNodes)
                _columns.Add(queryableColumnNode.key, queryableColumnNode.nodes);
        }

        /// <summary>
        /// Returns the path of a new file under the document's temporary path, named by a GUID in
        /// 32-digit form with the given extension, so "csv" gives that GUID followed by .csv.
        /// Returns an empty string when there is no current node. The bytes are copied as they are,
        /// with no conversion to the requested format.
        /// </summary>
        private string SaveTo(string outputExtension)
        {
            if (CurrentNode == null)
                return "";

            var fileName = Path.ChangeExtension(Path.Combine(InterfaceAggregator.Doc.GetTemporaryPath(),
                    Guid.NewGuid().ToString("N")), outputExtension);

            using (var fileStream = File.Create(fileName))
                fileStream.Write(CurrentNode.RawBytes, 0, CurrentNode.RawBytes.Count());

            return fileName;
        }

        [Implements(typeof(IExportToCsv))]
        [Implements(typeof(IExportToBiff))]
        public dynamic ExportTo
        {
            get
            {
                dynamic exportTo = null;

                // Biff and Xlsx both map to the spreadsheet exporter, which saves with the xlsx
                // extension; any other format leaves the result null.
                if (CurrentNode.ExportedFormat == TableExportedFormat.Biff || CurrentNode.ExportedFormat == TableExportedFormat.Xlsx)
                    exportTo = new ImplementExportToBiff(this);

                if (CurrentNode.ExportedFormat == TableExportedFormat.Csv)
                    exportTo = new ImplementExportToCsv(this);

                return exportTo;
            }
        }

        IDataColumnList IDataTable.Columns => this;

        bool IDataTable.HasColumns(int NumberOfColumns, bool AtLeast)
        {
            throw new NotImplementedException();
        }

        bool IDataTable.IsEmpty => throw new NotImplementedException();

        bool IDataTable.KeepSourceFormats
        {
            // Reads the setting from the first node only; with no nodes, First throws
            // InvalidOperationException.
            get { return AllNodes.Select(cn => cn.TemplateNode.Settings.KeepSourceFormats).First(); }
            // Passes FilterNodesByContent a predicate matching nodes whose KeepSourceFormats
            // setting equals the assigned value.
            set { FilterNodesByContent(cn => cn.TemplateNode.Settings.KeepSourceFormats == value); }
        }

        #region columns
        private IDataEntity GetColumn(object indexOrId)
        {
            // The first lookup replaces the stored node array with the factory's column, built
            // from the nodes and their distinct template settings; later lookups return the stored
            // column.
            Func<Func<object>, Action<object>, IDataEntity> returnNewColumn = (getColumn, setColumn) =>
            {
                object column = getColumn();

                var columnNodes = column as ColumnNode[];
                if (columnNodes != null)
                {
                    var columnSettings = columnNodes.Select(n => n.TemplateNode.Settings).Distinct();
                    var newColumn = _columnFactory(this, columnNodes, columnSettings);

                    column = newColumn;
                    setColumn(newColumn);
                }

                return (IDataEntity)column;
            };

            // A boxed int or other value the runtime binder converts to int is taken as a
            // position; anything else, including a string, throws inside the try and falls through
            // to the id lookup.
            int? index = null;
            try
            {
                index = (int)(dynamic)indexOrId;
            }
            catch (InvalidCastException) { }
            catch (RuntimeBinderException) { }

            if (index.HasValue)
                return returnNewColumn(delegate { return _columns[index.Value]; }, column => _columns[index.Value] = column);
            
            var id = indexOrId as string;
            // An unknown id gives null from the dictionary and so a null result; a position
            // outside the range throws.
            if (id != null)
                return returnNewColumn(delegate { return _columns[id]; }, column => _columns[id] = column);

            return null;
        }
        #endregion

        #region IDataTable,IDataColumnList implementation
        public IDataEntityList GetListOf(Guid IID) => throw new NotImplementedException();

        int IDataEntityList.Count => _columns.Count;

        int IDataColumnList.Count => _columns.Count;

        IDataColumn IDataColumnList.this[object Index] => ((object)GetColumn(Index)).UnknownCast<IDataColumn>();

        IDataEntity IDataEntityList.this[object IndexOrID] => ((object)GetColumn(IndexOrID)).UnknownCast<IDataEntity>();
         
        int IBaseList.Count => _columns.Count;
        #endregion

        #region ImplementExportToBiff
        /// <summary>
        /// Wraps the table so ExportToBiff saves the current node's bytes with the xlsx extension
        /// and returns the file path, or an empty string when there is no current node.
        /// </summary>
        private sealed class ImplementExportToBiff : IExportToBiff
        {
            private readonly DataTable<TDataObj> _dataTable;
            public ImplementExportToBiff(DataTable<TDataObj> dataTable)
            {
                _dataTable = dataTable;
            }

            string IExportToBiff.ExportToBiff()
            {
                return _dataTable.SaveTo("xlsx");
            }
        }
        #endregion

        #region ImplementExportToCsv
        /// <summary>
        /// Works like the spreadsheet exporter but saves with the csv extension.
        /// </summary>
        private sealed class ImplementExportToCsv : IExportToCsv
        {
            private readonly DataTable<TDataObj> _dataTable;
            public ImplementExportToCsv(DataTable<TDataObj> dataTable)
            {
                _dataTable = dataTable;
            }

            string IExportToCsv.ExportToCsv()
            {
                return _dataTable.SaveTo("csv");
            }
        }
        #endregion
    }
}
