/*
 * Exposes a custom dataset both as a field list and as a source of cursors. The constructor
 * gathers DatasetFieldNode children per ObjectId into an ordered map. GetField turns a node array
 * from that map into a field entity on first access and stores the entity back in its place.
 * GetCursor picks the step nodes of the content nodes whose field IDs match the map's string keys
 * in order, and passes them to the cursor factory along with the combined template settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Engine.Reporting.Legacy.TemplateAdapters;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using DataType = JaldaRex.Reporting.Interfaces.DataType;

namespace Engine.Reporting.Legacy.DataAdapters.Specialized
{
	internal class DataCustomDataset : SpecializedDataEntity<DataObj, IDataCustomDataset, CustomDatasetNode>, IDataCustomDataset
	{
		/// <summary>
		/// Builds a field entity from this dataset, its DatasetFieldNode array and the distinct
		/// template settings of those nodes.
		/// </summary>
		private readonly DataEntityFactory _fieldFactory;
		/// <summary>
		/// Builds the cursor object from this dataset, the matching step nodes and the template
		/// settings.
		/// </summary>
		private readonly DataObjFactory _idataDatasetCursorFactory;
		/// <summary>
		/// Keyed by ObjectId or by the ID of an added field, in insertion order so that positions
		/// can serve as indexes. Each value is either a DatasetFieldNode[] not yet turned into an
		/// entity or an IDataEntity.
		/// </summary>
		private readonly OrderedDictionary _fields = new OrderedDictionary();

		public DataCustomDataset(IDataChild interfaceAggregator, IEnumerable<CustomDatasetNode> nodes, 
			IEnumerable<DataNode> childNodes,
			DataEntityFactory fieldFactory, DataObjFactory idataDatasetCursorFactory)

			:base(interfaceAggregator, nodes)
		{
			_fieldFactory = fieldFactory;
			_idataDatasetCursorFactory = idataDatasetCursorFactory;

			// Only object nodes with an ObjectId take part. Nodes that share an ObjectId are
			// grouped, so their DatasetFieldNode children end up under one key, in order of first
			// appearance.
			var groupedDatasetFieldNodes = from f in childNodes
				where f.IsObjectNode && f.ObjectId != null
				group f.Nodes.OfType<DatasetFieldNode>()
				by f.ObjectId
				into fs
				select new
				{
					key = fs.Key,
					nodes = fs.SelectMany().ToArray()
				};

			foreach (var groupedDatasetFieldNode in groupedDatasetFieldNodes)
			{
				_fields.Add(groupedDatasetFieldNode.key, groupedDatasetFieldNode.nodes);
			}
		}

		private IDataEntity GetField(object indexOrId)
		{
			// Reads the entry, and if it is still a node array replaces it with a factory-built
			// entity, so the factory runs once per field; any other value is returned as an
			// IDataEntity.
			Func<Func<object>, Action<object>, IDataEntity> datasetFieldNodes = (getField, setField) =>
			{
				var field = getField();
				var datasetFieldNodesEx = field as DatasetFieldNode[];
				if (datasetFieldNodesEx != null)
				{
					Action<object> setAction = setField;
					Func<IDataEntity> createIDataEntity = () => _fieldFactory(this, datasetFieldNodesEx, datasetFieldNodesEx.Select(n => 
						n.TemplateNode.Settings).Distinct());
					var dataEntity = createIDataEntity();
					setAction(dataEntity);
					return dataEntity;
				}

				return (IDataEntity)field;
			};

			// A value the runtime binder can convert to int is used as a position. A string such
			// as "2" fails that conversion and is looked up as an ID instead. Any other value
			// makes the method return null.
			int? index = null;
			try
			{
				index = (int)(dynamic)indexOrId;
			// ReSharper disable EmptyGeneralCatchClause
			}
			catch (InvalidCastException)
			{
			}
			catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException)
			{
			}
			// ReSharper restore EmptyGeneralCatchClause

			if (index != null)
			{
				// OrderedDictionary's int indexer addresses entries by position and throws
				// ArgumentOutOfRangeException when the position is out of range.
				return datasetFieldNodes(() => _fields[index.Value], 
					field => { _fields[index.Value] = field; });
			}

			var id = indexOrId as string;
			if (id != null)
			{
				// A missing ID reads as null, so the result is null and nothing is stored.
				return datasetFieldNodes(() => _fields[id],
					field => { _fields[id] = field; });
			}

			return null;
		}

		private IDataDatasetCursor GetCursor()
		{
			// Non-string keys are dropped. The comparison with FieldIds is structural, so arrays
			// match only when they hold the same IDs in the same order.
			var ids = _fields.Keys.OfType<string>().ToArray();
			var contentStepNodes = (from n in AllNodes
				where StructuralComparisons.StructuralEqualityComparer.Equals(n.FieldIds, ids)
				from t in n.Children.OfType<CustomDatasetStepNode>()
				select t).ToArray();

			// Union drops settings objects that are duplicates under their default equality.
			var templateNodeSettings = AllNodes.Select(cdn => cdn.TemplateNode.Settings)
					.Union(contentStepNodes.Select(t=>t.TemplateNode.Settings));
			
			return _idataDatasetCursorFactory(this, contentStepNodes, templateNodeSettings).UnknownCast<IDataDatasetCursor>();
		}

		/// <summary>
		/// With three fields, HasFields(2, true) is true and HasFields(2, false) is false.
		/// </summary>
		private bool HasFields(int NumberOfFields, bool AtLeast)
		{
			return AtLeast ? _fields.Count >= NumberOfFields : _fields.Count == NumberOfFields;
		}

		#region IDataDataset

		/// <summary>
		/// The dataset itself serves as its field list, backed by _fields.
		/// </summary>
		IDataFieldList IDataDataset.Fields
		{
			get { return this; }
		}

		IDataDatasetCursor IDataDataset.GetCursor()
		{
			return GetCursor();
		}

		bool IDataDataset.HasFields(int NumberOfFields, bool AtLeast)
		{
			return HasFields(NumberOfFields, AtLeast);
		}

		#endregion

		#region IDataCustomDataset

		IDataDatasetCursor IDataCustomDataset.GetCursor()
		{
			return GetCursor();
		}

		bool IDataCustomDataset.HasFields(int NumberOfFields, bool AtLeast)
		{
			return HasFields(NumberOfFields, AtLeast);
		}

		/// <summary>
		/// OrderedDictionary.Add throws ArgumentException when a field with the same ID already
		/// exists. The entity is stored directly, so GetField returns it without calling the
		/// factory.
		/// </summary>
		void IDataCustomDataset.AddField(IDataField Field)
		{
			var fieldEx = Field.UnknownCast<IDataEntity>();
			_fields.Add(fieldEx.ID,fieldEx);
		}

		IDataFieldList IDataCustomDataset.Fields
		{
			get { return this; }
		}

		#endregion

		#region IDataEntityList
		int IDataEntityList.Count
		{
			get { return _fields.Count; }
		}

		IDataEntityList IDataEntityList.GetListOf(Guid IID)
		{
			throw new NotImplementedException();
		}

		IDataEntity IDataEntityList.get_Items(dynamic IndexOrID)
		{
			return GetField(IndexOrID);
		}

		#endregion

		#region IDataFieldList

		int IBaseList.Count
		{
			get { return _fields.Count; }
		}

		int  IDataFieldList.Count
		{
			get { return _fields.Count; }
		}

		/// <summary>
		/// Uses the same lazy lookup as the IDataEntityList indexer, then casts the entity to
		/// IDataField.
		/// </summary>
		IDataField IDataFieldList.get_Items(object Index)
		{
			return GetField(Index).UnknownCast<IDataField>();
		}

		#endregion
	}
}
