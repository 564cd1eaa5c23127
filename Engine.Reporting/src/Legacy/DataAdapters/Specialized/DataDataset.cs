/*
 * Exposes a set of dataset content nodes as a data dataset whose fields are looked up by position
 * or by object id. The constructor groups the field nodes of the child nodes into an ordered table
 * keyed by object id. Each entry starts as a node array and is replaced on its first lookup by an
 * entity built by the field factory, so later lookups return that same entity. A cursor over the
 * dataset's step nodes is built on request by the cursor factory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
    internal class DataDataset<TDataObj> :
        SpecializedDataEntity<TDataObj, IDataDataset, DatasetNode>,
        IDataDataset where TDataObj : DataObj
    {
        /// <summary>
        /// Maps each object id either to a DatasetFieldNode[] that has not been looked up yet or to
        /// the IDataEntity built from it; insertion order gives the positions used by integer
        /// lookups.
        /// </summary>
        private readonly OrderedDictionary _fields = new OrderedDictionary();
        private readonly DataEntityFactory _fieldFactory;
        private readonly DataObjFactory _idataDatasetCursorFactory;

        public DataDataset(IDataChild interfaceAggregator, IEnumerable<DatasetNode> nodes,
            IEnumerable<DataNode> childNodes, DataEntityFactory fieldFactory, DataObjFactory idataDatasetCursorFactory)
            : base(interfaceAggregator, nodes)
        {
            _fieldFactory = fieldFactory;
            _idataDatasetCursorFactory = idataDatasetCursorFactory;

            // Only object nodes with a non-null ObjectId count, and nodes sharing an id are
            // merged: two child nodes with id X holding one and two field nodes give one entry X
            // with three nodes. Grouping makes the keys unique, so the Add below never meets a
            // duplicate.
            var queryableFieldNodes = from fieldNode in childNodes
                where fieldNode.IsObjectNode && fieldNode.ObjectId != null
                group fieldNode.Nodes.OfType<DatasetFieldNode>() by fieldNode.ObjectId
                into fieldNodes
                select new
                {
                    key = fieldNodes.Key,
                    nodes = fieldNodes.SelectMany(a => a).ToArray()
                };

            foreach (var queryableFieldNode in queryableFieldNodes)
                _fields.Add(queryableFieldNode.key, queryableFieldNode.nodes);
        }

        #region fields
        private IDataEntity GetField(object indexOrId)
        {
            // Reads the entry through getField; if it is still a node array, builds the entity
            // from those nodes and their distinct template settings and writes it back through
            // setField.
            Func<Func<object>, Action<object>, IDataEntity> returnNewField = (getField, setField) =>
            {
                object field = getField();

                var fieldNodes = field as DatasetFieldNode[];
                if (fieldNodes != null)
                {
                    var fieldSettings = fieldNodes.Select(n => n.TemplateNode.Settings).Distinct();
                    var newField = _fieldFactory(this, fieldNodes, fieldSettings);

                    field = newField;
                    setField(newField);
                }

                return (IDataEntity)field;
            };

            // A value the runtime binder can convert to int, such as a boxed int, becomes a
            // position; a string makes the binder throw, and that exception is swallowed so the id
            // path below runs.
            int? index = null;
            try
            {
                index = (int)(dynamic)indexOrId;
            }
            catch (InvalidCastException) { }
            catch (RuntimeBinderException) { }

            if (index.HasValue)
                return returnNewField(delegate { return _fields[index.Value]; }, field => _fields[index.Value] = field);

            var id = indexOrId as string;
            // A missing id yields null from the dictionary, so null is returned; a position past
            // the end throws instead.
            if (id != null)
                return returnNewField(delegate { return _fields[id]; }, field => _fields[id] = field);

            return null;
        }

        #endregion

        #region IDataDataset implementation
        IDataFieldList IDataDataset.Fields => this;

        IDataDatasetCursor IDataDataset.GetCursor()
        {
            // Gathers the DatasetStepNode children of every node and hands them, with their
            // distinct template settings, to the cursor factory.
            var datasetSteps = AllNodes.SelectMany(cn => cn.Children.OfType<DatasetStepNode>())
                .ToArray();
            var templateNodesSettings = datasetSteps.Select(t => t.TemplateNode.Settings);

            return ((object)_idataDatasetCursorFactory(this, datasetSteps,
                templateNodesSettings.Distinct())).UnknownCast<IDataDatasetCursor>();
        }

        #endregion

        /// <summary>
        /// With 3 fields and NumberOfFields 2, AtLeast true gives true and AtLeast false gives
        /// false.
        /// </summary>
        bool IDataDataset.HasFields(int NumberOfFields, bool AtLeast)
        {
            return AtLeast ? _fields.Count >= NumberOfFields : _fields.Count == NumberOfFields;
        }

        int IDataEntityList.Count => _fields.Count;

        IDataEntityList IDataEntityList.GetListOf(Guid IID) => throw new NotImplementedException();

        IDataEntity IDataEntityList.this[object IndexOrID] => GetField(IndexOrID);
        
        int IBaseList.Count => _fields.Count;

        #region IDataFieldList implementation
        int IDataFieldList.Count => _fields.Count;

        IDataField IDataFieldList.this[object Index] => ((object)GetField(Index)).UnknownCast<IDataField>();
        #endregion
    }
}
