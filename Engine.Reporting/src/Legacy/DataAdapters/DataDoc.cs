/*
 * Presents a set of content nodes as a legacy data document that acts as its own document info,
 * entity list and data parent. The public constructor hands the nodes to InitializeWith;
 * CreateDataObj later filters the stored nodes by type and predicate and passes them, with their
 * distinct template settings, to the data-object factory. Optional capabilities are exposed
 * through properties marked Implements, each returning null when no matching nodes exist. The
 * nested formula class copies the outer document's state through the protected constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autofac;
using Garvovex.Reporting.Reports.Tree.Content;
using JaldaRex.Reporting;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Template;
using Engine.Reporting.Support;
using CustomDatasetNode = Garvovex.Reporting.Reports.Tree.Content.CustomDatasetNode;
using FormulaNode = Garvovex.Reporting.Reports.Tree.Content.FormulaNode;

namespace Engine.Reporting.Legacy.DataAdapters
{
	internal partial class DataDoc : IDataDocInfo, IDataEntityList, IBaseList, IDataParent, IDataDocCustomDataset
	{
		string _id;
		/// <summary>
		/// Entities are looked up both by ID key and by position, which OrderedDictionary supports
		/// because it keeps insertion order.
		/// </summary>
		private readonly OrderedDictionary _entities = new OrderedDictionary();

		private readonly ComposingContext _composingContext;

		readonly ILifetimeScope _lifetimeScope;

		readonly DataObjFactory _dataObjFactory;

		readonly DataEntityFactory _dataEntityFactory;

		/// <summary>
		/// Nodes from which data objects are built; the Implements properties inspect it to decide
		/// which capabilities exist.
		/// </summary>
		private readonly List<IContentNode> _dataObjNodes = new List<IContentNode>();

		/// <summary>
		/// Collections are assigned by reference, so the copy shares the same entity dictionary and
		/// node list as the source document.
		/// </summary>
		protected DataDoc(DataDoc dataDoc)
		{
			_id = dataDoc._id;

			_lifetimeScope = dataDoc._lifetimeScope; 
			_dataObjFactory = dataDoc._dataObjFactory; 
			_dataEntityFactory = dataDoc._dataEntityFactory;

			_entities = dataDoc._entities;
			_dataObjNodes = dataDoc._dataObjNodes;
		}

		public DataDoc(IEnumerable<IContentNode> contentNodes, ComposingContext composingContext, ILifetimeScope lifetimeScope, DataObjFactory dataObjFactory, DataEntityFactory dataEntityFactory)
		{
			_composingContext = composingContext;
			
			_lifetimeScope = lifetimeScope;

			_dataObjFactory = dataObjFactory;
			_dataEntityFactory = dataEntityFactory;

			// The sequence is materialized once, so InitializeWith receives a fixed array even if
			// the source is lazy.
			InitializeWith( contentNodes.ToArray() );
		}

		/// <summary>
		/// A new DataDocFormula is created on every access while any FormulaNode is stored;
		/// otherwise the capability is absent (null).
		/// </summary>
		[Implements(typeof(IDataDocFormula))]
		IDataDocFormula AsDataDocFormula => _dataObjNodes.OfType<FormulaNode>().Any() ? new DataDocFormula(this) : null;

		/// <summary>
		/// Unlike the formula view, the document itself serves as the custom-dataset view when
		/// custom dataset nodes are stored.
		/// </summary>
		[Implements( typeof( IDataDocCustomDataset ) )]
		IDataDocCustomDataset AsDataDocCustomDataset => _dataObjNodes.OfType<CustomDatasetNode>().Any() 
			? this 
			: null;

		/// <summary>
		/// Worked example: if three nodes match and two share the same Settings object, the factory
		/// receives three nodes and two settings, since Distinct uses default equality.
		/// </summary>
		protected IDataObj CreateDataObj<TContentNode>(Func<TContentNode, bool> predicate)
			where TContentNode : IContentNode
		{
			var nodes = _dataObjNodes
				.OfType<TContentNode>()
				.Where( predicate )
				.Cast<IContentNode>()
				.ToArray();

			return _dataObjFactory.Invoke(
				this
				, nodes
				, nodes
					.Select( n => n.TemplateNode.Settings )
					.Distinct()
			);
		}

		protected IDataObj CreateDataObj<TContentNode>()
			where TContentNode : IContentNode
		{
			// Passing an always-true predicate selects every stored node of the requested type.
			return CreateDataObj<TContentNode>( node => true );
		}

		public void BeginProduce()
		{
			throw new NotImplementedException();
		}

		public bool CalanvaLix()
		{
			throw new NotImplementedException();
		}

		public void ClearFilterSelections()
		{
			throw new NotImplementedException();
		}

		public void Close()
		{
			throw new NotImplementedException();
		}

		public string ConnectionString
		{
			get { throw new NotImplementedException(); }
		}

		public IDataFiltersBackup CreateFiltersBackup(object Variables)
		{
			throw new NotImplementedException();
		}

		public IDataApp DataApp
		{
			get { throw new NotImplementedException(); }
		}

		public IDataDocInfo DocInfo
		{
			get { return this; }
		}

		public void EndProduce()
		{
			throw new NotImplementedException();
		}

		public IDataFilterList GetCurrentFilters()
		{
			throw new NotImplementedException();
		}

		public IDataEntityList GetObjects(bool Forced)
		{
			// Forced is ignored; the entity list is this same document.
			return Objects;
		}

		public string ID
		{
			get { return _id; }
			// The ID is read-only through this property; assigning it throws.
			set { throw new InvalidOperationException(); }
		}

		public bool IsConnected
		{
			get { throw new NotImplementedException(); }
		}

		public IDataEntityList Objects
		{
			get { return this; }
		}

		public string Username
		{
			get { throw new NotImplementedException(); }
		}

		public DateTime CurrentCacheDate
		{
			get { throw new NotImplementedException(); }
		}

		public bool IsValid()
		{
			throw new NotImplementedException();
		}

		public void SetCacheFile(string CacheFile, DateTime CacheDate)
		{
			throw new NotImplementedException();
		}

		public string GenerateCacheFile(out DateTime CacheDate)
		{
			throw new NotImplementedException();
		}

		DataDoc IDataParent.Doc
		{
			get { return this; }
		}

		bool IDataDocInfo.CanConvertEntityNameToID(Guid IID)
		{
			throw new NotImplementedException();
		}

		string IDataDocInfo.ConvertEntityNameToID(Guid IID, string EntityName)
		{
			throw new NotImplementedException();
		}

		bool IDataDocInfo.DocSupports(Guid IID)
		{
			throw new NotImplementedException();
		}

		string _filename;

		string IDataDocInfo.Filename => _filename;

		IDataFilterValueValidator IDataDocInfo.GetFilterValueValidator(string EntityID)
		{
			throw new NotImplementedException();
		}

		string IDataDocInfo.ID
		{
			get { return _id; }
			set { throw new InvalidOperationException(); }
		}

		string IDataDocInfo.Label_
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		string IDataDocInfo.Password
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		IPropertyValueList Properties
		{
			get { throw new NotImplementedException(); }
		}

		string IDataDocInfo.Username
		{
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		int IDataEntityList.Count
		{
			get { return _entities.Count; }
		}

		IDataEntityList IDataEntityList.GetListOf(Guid IID)
		{
			throw new NotImplementedException();
		}

		IDataEntity IDataEntityList.this[object IndexOrID]
		{
			get
			{
				// A string argument is treated as an entity ID and looked up by key; any other
				// value is cast to int and used as a position.
				var id = IndexOrID as string;
				if (id != null)
					return _entities[(object) id] as IDataEntity;
				// A value that is neither string nor int throws InvalidCastException here, and a
				// stored value that is not an IDataEntity yields null through the as cast.
				return _entities[(int) IndexOrID] as IDataEntity;
			}
		}

		int IBaseList.Count => _entities.Count;

		IDataCustomDataset IDataDocCustomDataset.CreateCustomDataset()
		{
			// The query uses IContentNode as the type so that the predicate can accept both
			// CustomDatasetNode and CustomDatasetStepNode in one data object.
			return CreateDataObj<IContentNode>(cn => cn is CustomDatasetNode || cn is CustomDatasetStepNode).UnknownCast<IDataCustomDataset>();
		}

		private class DataDocFormula : DataDoc, IDataDocFormula
		{
			[Implements(typeof(DataDoc))]
			private readonly DataDoc _dataDoc;

			/// <summary>
			/// Base construction copies the outer document's state, and the wrapped instance is
			/// kept as well for delegating formula creation.
			/// </summary>
			public DataDocFormula(DataDoc dataDoc) : base(dataDoc)
			{
				_dataDoc = dataDoc;
			}

			IDataFormula IDataDocFormula.CreateFormula()
			{
				// Formula creation runs on the wrapped outer document, using all of its stored
				// FormulaNode instances.
				return _dataDoc.CreateDataObj<FormulaNode>().UnknownCast<IDataFormula>();
			}

			FilterValue IDataDocFormula.Evaluate(string Formula)
			{
				throw new NotSupportedException();
			}
		}
		
		public string GetTemporaryPath()
		{
			// Temporary paths come from the composing context supplied to the public constructor.
			return _composingContext.GetTemporaryPath();
		}
	}
}
