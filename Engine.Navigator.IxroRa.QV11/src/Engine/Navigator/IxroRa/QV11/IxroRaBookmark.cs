/*
 * Wraps an IxroRa 11 IBookmark as an IxroRaObject of kind 'B'. It derives a numeric index from the
 * id, and reads the name, variable values and clear-selections flag through IxroRaCachingProperty
 * wrappers. Variable values come from the bookmark's InfoText parsed as JSON, with each key mapped
 * to a document variable. Applying and deleting are both handed back to the owning document. The
 * nested CacheableReference lets a cache hold the bookmark by id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Newtonsoft.Json;

using Garvovex.Printing.Filters;
using Garvovex.IxroRa11;

using Engine.Navigator.SolriRex.Cache;

namespace Engine.Navigator.IxroRa.QV11
{
	internal class IxroRaBookmark : IxroRaObject
	{
		/// <summary>
		/// Cache adapter: Id is the wrapped bookmark's IxroRaObjectId, and Delete asks the
		/// bookmark's document to remove it.
		/// </summary>
		public class CacheableReference : IGarvovexCacheableBookmark
		{
			private readonly IxroRaBookmark _bookmark;

			public CacheableReference(IxroRaBookmark bookmark)
			{
				if(bookmark == null)
				{
					throw new ArgumentNullException("bookmark");
				}
				_bookmark = bookmark;
			}

			public string Id
			{
				get { return _bookmark.IxroRaObjectId; }
			}

			public IxroRaBookmark Bookmark
			{
				get { return _bookmark; }
			}

			public void Delete()
			{
				var document = _bookmark.Document;
				document.DeleteBookmark(_bookmark);
			}
		}

		private readonly FilterSequence _filterSequence;
		private readonly IBookmark _bookmark;

		private readonly int _ixroRaDefaultBookmarkIdIndex;

		private readonly Garvovex.IReadProperty<string> _name;
		private readonly Garvovex.IReadProperty<Dictionary<string, string>, Dictionary<IxroRaVariable, string>> _variableValues;
		private readonly Garvovex.IReadProperty<bool> _requireClearSelections;

		/// <summary>
		/// Shared by both public constructors. When the id's location is not Document, the third
		/// base argument is the normalized id; document bookmarks pass their display name there
		/// instead.
		/// </summary>
		private IxroRaBookmark(IxroRaDocument ixroRaDocument, bool isCurrent, IBookmark bookmark, string qvBookmarkId, string qvBookmarkName)
			: base(ixroRaDocument, 'B',
			       qvBookmarkId.GetIxroRaObjectLocation() != IxroRaObjectLocation.Document
				       ? qvBookmarkId.NormalizeIxroRaObjectLocation()
				       : qvBookmarkName, qvBookmarkId)
		{
			// The current bookmark shares the document's own FilterSequence; any other bookmark
			// gets a fresh sequence keyed by its Id.
			_filterSequence = isCurrent ? ixroRaDocument.FilterSequence : new FilterSequence(Id);
			_bookmark = bookmark;

			int ixroRaDefaultBookmarkIdIndex;
			// Example: a partial id "BM12" gives 12, while "BMx" or "Sheet1" gives -1.
			// NumberStyles.Any under the invariant culture also accepts spaces and thousands
			// separators, so "BM 1,000" gives 1000.
			_ixroRaDefaultBookmarkIdIndex = (PartialIxroRaObjectId.StartsWith(Constants.IxroRaBookmarkDefaultIdPrefix))
				&& int.TryParse(PartialIxroRaObjectId.Substring(Constants.IxroRaBookmarkDefaultIdPrefix.Length), NumberStyles.Any, CultureInfo.InvariantCulture, out ixroRaDefaultBookmarkIdIndex)
				? ixroRaDefaultBookmarkIdIndex : -1;

			_name = IxroRaCachingProperty.New(() => _bookmark.Name);
			Garvovex.CachingProperty.GetFunc<Dictionary<string, string>> infoText = () =>
			{
				// Only document-level bookmarks carry variable values; all others report null.
				if(ObjectLocation != IxroRaObjectLocation.Document)
				{
					return null;
				}
				string json = _bookmark.InfoText;
				// Any deserialization exception is caught, so malformed InfoText counts as having
				// no variable values.
				try
				{
					return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
				} catch
				{
					return null;
				}
			};
			// The second stage swaps each variable name key for the document's variable object; a
			// null parse result stays null.
			_variableValues = IxroRaCachingProperty.New(infoText, cache => (cache == null) ? null : cache.ToDictionary(kv => Document.GetVariable(kv.Key), kv => kv.Value));
			// RequireClearSelections is the negation of ApplyAdditive.
			_requireClearSelections = IxroRaCachingProperty.New(() => !_bookmark.ApplyAdditive);
		}

		public IxroRaBookmark(IxroRaDocument ixroRaDocument, bool isCurrent, IBookmark bookmark):
			this(ixroRaDocument, isCurrent, bookmark, bookmark.Id, bookmark.Name)
		{}

		/// <summary>
		/// Unlike the overload that passes bookmark.Id unchanged, this one normalizes the caller's
		/// id first.
		/// </summary>
		public IxroRaBookmark(IxroRaDocument ixroRaDocument, bool isCurrent, IBookmark bookmark, string qvBookmarkId):
			this(ixroRaDocument, isCurrent, bookmark, qvBookmarkId.NormalizeIxroRaObjectLocation(), bookmark.Name)
		{}

		/// <summary>
		/// Nothing to set up, because the constructor fills every field and the cached values are
		/// read through their wrappers.
		/// </summary>
		public override void InitializeObject()
		{}

		public string Name { get { return _name.Value; } }

		public int IxroRaDefaultBookmarkIdIndex { get { return _ixroRaDefaultBookmarkIdIndex; } }

		public IEnumerable<IxroRaField> Fields
		{
			get
			{
				var fieldItems = _bookmark.FieldItems;
				// Each field item's definition is mapped by kind. A plain field becomes the
				// document field of that name, and a cyclic or drill-down group becomes the
				// group's active field. Expressions and any other kind throw
				// NotSupportedException. AsOrdered keeps the bookmark's item order despite
				// parallel evaluation. The query is rebuilt on every get and runs only when
				// enumerated.
				return from i in ParallelEnumerable.Range(0, fieldItems.Count).AsOrdered() select fieldItems[i].Def into d
							 select d.GetTypeEx() switch {
								 FieldDefExType.Field => Document.GetField(d.Name), 
								 FieldDefExType.CyclicGroup or FieldDefExType.DrillDownGroup => Document.GetGroup(d.Name).ActiveField, 
								 FieldDefExType.Expression 
								 or _ => throw new NotSupportedException() 
							 };
			}
		}

		public IDictionary<IxroRaVariable, string> VariableValues { get { return _variableValues.Value; } }

		public FilterSequence FilterSequence { get { return _filterSequence; } }

		public bool RequireClearSelections { get { return _requireClearSelections.Value; } }

		public void Apply()
		{
			Document.ApplyBookmark(this);
		}
	}
}
