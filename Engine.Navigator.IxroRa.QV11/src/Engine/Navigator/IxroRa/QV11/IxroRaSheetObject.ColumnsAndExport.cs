/*
 * Wraps typed sheet objects and gives them paged table data, export, printing and column
 * discovery. GetData hands out a FieldValueList that loads fixed-size pages on demand through
 * GetDataPage, which sorts the requested columns into expressions, calculated dimensions,
 * pure-text and mixed columns, fetches each group for the page and reassembles rows in the
 * caller's column order. Column descriptions come from overridable Generate methods, are cached in
 * Document.Artifacts, and are turned into ColumnSet collections ordered by graphical and then
 * database column index. BIFF and CSV exports share one zero-row check that runs before the export
 * and again after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Engine.Navigator.SolriRex;
using Engine.Navigator.SolriRex.Cache;
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Engine.Navigator.IxroRa.QV11.InternalModel;
using Garvovex;
using Garvovex.Collections;
using Garvovex.IxroRa11;
using Garvovex.Reporting.Engine.Messages;

namespace Engine.Navigator.IxroRa.QV11 {
	internal abstract partial class IxroRaSheetObject :
		IxroRaGraphicalObject<INPSheetObjectProperties>,

		Engine.Navigator.IxroRa.QV.IIxroRaSheetObject,
		ISheetObject
	{
		public abstract partial class BaseSheetObject<
			TSheetObject, TSheetObjectProperties, TBaseSheetObject>
			:
			BaseSheetObject<TSheetObject, TBaseSheetObject>
				where TSheetObject : class
				where TSheetObjectProperties : class
				where TBaseSheetObject : BaseSheetObject<TSheetObject, TSheetObjectProperties, TBaseSheetObject>
		{
			/// <summary>
			/// Declared as abstract here; the concrete classes below do not override it.
			/// </summary>
			public abstract T ChangeSettings<T>(
				System.Action<TSheetObject> modifySheetObject,
				System.Action<System.Func<TSheetObjectProperties>> setProperties,

				System.Func<T> code);
		}

		public abstract partial
		class BaseSheetObject<TSheetObject, TBaseSheetObject>
			: IxroRaSheetObject
				where TSheetObject : class
				where TBaseSheetObject : BaseSheetObject<TSheetObject, TBaseSheetObject>
		{
			/// <summary>
			/// The double cast through object is needed because a generic TSheetObject has no
			/// static conversion to SheetObject; a value of another runtime type fails with
			/// InvalidCastException here.
			/// </summary>
			protected BaseSheetObject(
				IxroRaDocument ixroRaDocument,
				string sheetObjectId,
				TSheetObject sheetObject)
				:
				base(ixroRaDocument, sheetObjectId, (SheetObject)(object)sheetObject)
				{}

			/// <summary>
			/// Hides the base property and gives back the same instance cast to the wrapped type.
			/// </summary>
			public new TSheetObject SheetObject {
				get {
					return (TSheetObject)(object)base.SheetObject;
				}
			}

			public override bool ShowTotal {
				get {
					return false;
				}
			}

			public override bool SuppressHeader {
				get {
					return false;
				}
			}

			/// <summary>
			/// Wrappers built on this base report zero rows unless a subclass overrides the count;
			/// the export methods pass this value back as their row count.
			/// </summary>
			protected override int RowCount {
				get {
					return 0;
				}
			}

			/// <summary>
			/// A subclass must override this before anything relies on it, or NotSupportedException
			/// is thrown.
			/// </summary>
			protected virtual int GetColumnCount() {
				throw new System.NotSupportedException();
			}
		}

		#region Sheet objects

		#region BookmarkObject

		/// <summary>
		/// Carries no table data, so it keeps the base defaults of no total, no header suppression
		/// and zero rows.
		/// </summary>
		public class BookmarkObject : BaseSheetObject<Garvovex.IxroRa11.BookmarkObject, IxroRaSheetObject.BookmarkObject>, INotPrintableSomethingObject
		{
			public
			BookmarkObject(
				IxroRaDocument ixroRaDocument,
				string sheetObjectId,
				Garvovex.IxroRa11.BookmarkObject bookmarkObject)
				:
				base(ixroRaDocument, sheetObjectId, bookmarkObject)
			{}
		}

		#endregion

		#region CurrentSelection
		public class CurrentSelection : BaseSheetObject<Garvovex.IxroRa11.CurrentSelection, IxroRaSheetObject.CurrentSelection> {
			public CurrentSelection(IxroRaDocument ixroRaDocument, string sheetObjectId, Garvovex.IxroRa11.CurrentSelection currentSelection)
				: base(ixroRaDocument, sheetObjectId, currentSelection) {

			}
		}
		#endregion

		#region CustomObject

		/// <summary>
		/// Uses the same marker interface and the same defaults as BookmarkObject.
		/// </summary>
		public class CustomObject : BaseSheetObject<Garvovex.IxroRa11.CustomObject, IxroRaSheetObject.CustomObject>, INotPrintableSomethingObject
		{
			public CustomObject(
				IxroRaDocument ixroRaDocument,
				string sheetObjectId,
				Garvovex.IxroRa11.CustomObject customObject)
				:
				base(ixroRaDocument, sheetObjectId, customObject)
			{}
		}

		#endregion

		#endregion

		#region Additional functions


		/// <summary>
		/// For tables only
		/// Gets [start, end) page from table 
		/// </summary>
		protected IxroRaFieldValue[][] GetDataPage(IxroRaColumn[] columnSet, int pageStart, int pageLength) {
			// Only objects that implement IColumns have row data to page through.
			if (!(this is IColumns))
				throw new NotSupportedException();

			var count = DataRowCount;

			// Clamps the page to the rows that exist: with 100 rows, start 90 and length 20 gives
			// 10; start 120 gives Math.Max(0, -20) = 0.
			if (pageStart + pageLength > count)
				pageLength = Math.Max(0, count - pageStart);

			// The Select calls below are lazy, so no group is fetched until the final Join
			// enumerates them.
			var expressions = columnSet.OfType<IxroRaExpression>().ToArray();
			var expressionData =
				expressions
					.Select(column => (column: (IxroRaColumn)column, data: GetExpressionDataPage(column, pageStart, pageLength)));

			var fields =
				columnSet.Except(expressions)
					.Select(column => (column: column, field: column.GetField()))
					.ToArray();

			// Non-expression columns without a backing field are treated as calculated dimensions.
			// Ones that are not IxroRaDimension fall through to the mixed group.
			var dimensions =
				fields
					.Where(cf => cf.field == null)
					.Select(cf => cf.column)
					.OfType<IxroRaDimension>()
					.ToArray();

			var calculatedDimensionData =
				dimensions
					.Select(column => (column: (IxroRaColumn)column, data: GetCalculatedDimensionDataPage(column, pageStart, pageLength)));

			// Columns whose field holds no numbers are read as text only; fields that have numbers
			// go to the mixed group.
			var pureTextColumns =
				fields
					.Where(cf => cf.field != null && !cf.field.HasNumbers())
					.Select(cf => cf.column)
					.ToArray();

			var pureTextColumnData =
				pureTextColumns
					.Select(column => (column: column, data: GetPureTextColumnDataPage(column, pageStart, pageLength)));


			// Everything not handled above, which includes numeric fields and field-less columns
			// that are not IxroRaDimension.
			var mixedColumns =
				columnSet
					.Except(expressions)
					.Except(dimensions)
					.Except(pureTextColumns)
					.ToArray();

			var mixedColumnData =
				mixedColumns
					.Select(column => (column: column, data: GetMixedColumnDataPage(column, pageStart, pageLength)));

			// Join keeps the order of columnSet, so each column's page lines up with its position
			// in the request before the per-column arrays are zipped into rows.
			return
				columnSet
					.Join(
						expressionData
							.Union(calculatedDimensionData)
							.Union(pureTextColumnData)
							.Union(mixedColumnData),
						c => c, cd => cd.column, (c, cd) => cd.data)
					.ZipMany(row => row)
					.ToArray();
		}

		/// <summary>
		/// A read-only row list over a sheet object that fetches rows 1024 at a time and keeps each
		/// loaded page.
		/// </summary>
		private class FieldValueList : IIxroRaFieldValueList<IxroRaFieldValue> {
			private const int ConstantPageSize = 1024;

			private readonly IxroRaSheetObject _sheetObject;

			private readonly IxroRaColumn[] _headers;

			private IxroRaFieldValue[][][] _values;

			private readonly IReadProperty<int> _count;

			private readonly Func<int, IxroRaFieldValue[][]> _getPage;

			public FieldValueList(IxroRaSheetObject sheetObject, IxroRaColumn[] headers) {
				if (sheetObject == null)
					throw new ArgumentNullException("sheetObject");
				if (headers == null)
					throw new ArgumentNullException("headers");

				_sheetObject = sheetObject;
				_headers = headers;
				// The row count is taken from DataRowCount through a caching property and also
				// sizes the page table.
				_count = IxroRaCachingProperty.New((CachingProperty.GetFunc<int>)(() => sheetObject.DataRowCount));
				// Page n covers rows n*1024 up to the next 1024; GetDataPage shortens the last
				// page.
				_getPage = (page => sheetObject.GetDataPage(headers, page * PageSize, PageSize));
			}

			private IxroRaFieldValue[] GetRow(int index) {
				if (index < 0 || index >= Count)
					throw new ArgumentOutOfRangeException("index");

				if (_values == null)
					Interlocked.CompareExchange(ref _values, new IxroRaFieldValue[Count / PageSize + 1][][], null);

				// For index 1500 this gives page 1, and indexInPage below gives 476.
				var pageIndex = index / PageSize;

				var values = _values[pageIndex];
				
				// An empty array marks the page as claimed. Every racing thread ends up holding
				// the same placeholder, which then serves as their shared lock.
				if (values == null) {
					var placeholder = new IxroRaFieldValue[0][];
					values = Interlocked.CompareExchange(
						ref _values[pageIndex],
						placeholder,
						null)
					?? placeholder;
				}

				var indexInPage = index % PageSize;
				
				// A non-empty array means the page has already been loaded.
				if (values.Length > 0)
					return values[indexInPage];

				lock (values) {
					// The first thread to get the lock replaces the placeholder. Later threads see
					// that the slot has changed and read the loaded page without fetching it
					// again.
					if (_values[pageIndex] == values)
						_values[pageIndex] = _getPage(pageIndex);
				}

				return _values[pageIndex][indexInPage];
			}

			public IEnumerator<IxroRaFieldValue[]> GetEnumerator() {
				return new Enumerator(this);
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return GetEnumerator();
			}

			public int Count {
				get { return _count.Value; }
			}

			public IxroRaFieldValue[] this[int index] {
				get { return GetRow(index); }
			}

			public IxroRaObject[] Headers {
				get { return _headers; }
			}

			public int PageSize {
				get { return ConstantPageSize; }
			}

			/// <summary>
			/// Reads the count once and then keeps it. It fetches a row only when Current is read
			/// and keeps that row until the next MoveNext.
			/// </summary>
			private class Enumerator : IEnumerator<IxroRaFieldValue[]> {
				private FieldValueList _list;

				private int _index = -1;

				private int? _count = null;

				private IxroRaFieldValue[] _current = null;

				public Enumerator(FieldValueList list) {
					_list = list;
				}

				/// <summary>
				/// After Dispose, MoveNext, Reset and Current throw ObjectDisposedException.
				/// </summary>
				public void Dispose() {
					_list = null;
					_current = null;
				}

				public bool MoveNext() {
					if (_list == null)
						throw new ObjectDisposedException(GetType().FullName);

					_current = null;

					++_index;

					if (_count == null)
						_count = _list.Count;

					return _index < _count;
				}

				public void Reset() {
					if (_list == null)
						throw new ObjectDisposedException(GetType().FullName);

					_current = null;

					_index = -1;
				}

				object System.Collections.IEnumerator.Current {
					get { return Current; }
				}

				public IxroRaFieldValue[] Current {
					get {
						if (_list == null)
							throw new ObjectDisposedException(GetType().FullName);

						if (_count == null)
							_count = _list.Count;

						// Current is invalid before the first MoveNext (index -1) and after the
						// end.
						if (!(_index < _count))
							throw new InvalidOperationException();

						return _current ?? (_current = _list[_index]);
					}
				}
			}
		}

		/// <summary>
		/// Rows are not fetched here; the returned list loads pages only as rows are read.
		/// </summary>
		protected IIxroRaFieldValueList<IxroRaFieldValue> GetData(IxroRaColumn[] columnSet) {
			if (!(this is IColumns))
				throw new NotSupportedException();

			return new FieldValueList(this, columnSet);
		}
		#endregion

		public void WaitToBeReady() {
			// WaitForIdle is called up to 11 times and the thread sleeps up to 10 times. The same
			// value serves as both the wait argument and the sleep length, and the loop stops as
			// soon as WaitForIdle reports true.
			for (int i = 0; !Document.WaitForIdle(DbGetTableDataMaxBlobRows) && i < 10; i++) {
				Thread.Sleep(DbGetTableDataMaxBlobRows);
			}
		}

		public Stream ExportToBiff(bool exportZeroRows, out int rowCount) {
			try {
				// The returned delegate is first asked, with no stream, whether to export at all,
				// and is called again with the stream once the export has finished.
				var doReturnZeroRows = GetReturnZeroRows2(exportZeroRows, ExportType.BIFF);

				if (!doReturnZeroRows(null, false))
				{
					rowCount = 0;
					return null;
				}

				Stream stream = null;

				try {
					stream = SheetObject.ExportBiff();
					rowCount = RowCount;
				}
				finally {
					// Runs even when the export throws, and its result is ignored.
					doReturnZeroRows(stream, true);
				}

				return stream;
			}
			catch {
				rowCount = 0;
				return null;
			}
		}

		public Stream ExportToCsv(bool exportZeroRows, out int rowCount, string separator = ";") {
			try {
				// Uses the same zero-row flow as ExportToBiff and passes the same ExportType.
				var doReturnZeroRows = GetReturnZeroRows2(exportZeroRows, ExportType.BIFF);

				if (!doReturnZeroRows(null, false))
				{
					rowCount = 0;
					return null;
				}

				Stream stream = null;

				try {
					// Wrapped in DoGraphicalExport, as Print is, but ExportToBiff is not.
					stream = this.DoGraphicalExport(() => SheetObject.ExportCsv(separator));
					rowCount = RowCount;
				}
				finally {
					doReturnZeroRows(stream, true);
				}

				return stream;
			}
			catch {
				rowCount = 0;
				return null;
			}
		}

		public bool Print(string printerName) {
			return Document.ExecuteCodeWithDialogs(
				() => this.DoGraphicalExport(
					() => SheetObject.PrintEx2(printerName, false)));
		}

		/// <summary>
		/// Column-capable subclasses must override this; other objects get the export-as-columns
		/// exception.
		/// </summary>
		protected virtual IxroRaColumnInfo[][] GenerateColumnInfos() {
			throw this is IColumns
				? new NotImplementedException()
				: ExceptionManager.ExportAsColumnsNotSupportedException(this);
		}

		protected IxroRaColumnInfo[][] GetColumnInfos() {
			// The result is cached in Document.Artifacts under an id for this object and member,
			// so GenerateColumnInfos does not run again when the cached entry exists.
			var id = Document.Artifacts.GetIdForMember(this, "GetColumnInfos");

			return
				Document.Artifacts.GetOrAddThreadSafe(id, true, GenerateColumnInfos).Value;
		}

		protected virtual IxroRaColumnInfo[] GenerateCurrentColumnInfos(IxroRaColumnInfo[][] allColumnInfos) {
			throw this is IColumns
				? new NotImplementedException()
				: ExceptionManager.ExportAsColumnsNotSupportedException(this);
		}

		protected IxroRaColumnInfo[] GetCurrentColumnInfos() {
			// The full column infos are resolved first and passed to the generator, which builds
			// the current subset from them.
			var allColumnInfos = GetColumnInfos();
			var id = Document.Artifacts.GetIdForMember(this, "GetCurrentColumnInfos");

			return
				Document.Artifacts.GetOrAddThreadSafe(id, false,
					() => GenerateCurrentColumnInfos(allColumnInfos)).Value;
		}

		public IReadOnlyKeyedCollectionEx<string, IxroRaColumn> GetAllColumns() {
			if (this is IColumns == false)
				throw ExceptionManager.ExportAsColumnsNotSupportedException(this);

			var allColumnInfos = GetColumnInfos();
			var currentColumnInfos = GetCurrentColumnInfos();

			// A column is matched by the triple of Id, collection index and group index, not by Id
			// alone.
			var currentColumnInfoIds =
				currentColumnInfos
					.Select(ci => (ci.Id, ci.CollectionIndex, ci.GroupIndex))
					.ToHashSet();

			// Columns that are defined but not current are cloned with their present state. A
			// calculated header becomes null, a missing type becomes the default, and a
			// conditional enable or visible flag is set to false; otherwise it is read from the
			// document.
			var invalidColumns =
				from ci in allColumnInfos.SelectMany()
				where currentColumnInfoIds.Contains((ci.Id, ci.CollectionIndex, ci.GroupIndex)) == false
				select ci.Clone(
					ci.IsHeaderCalculated ? null : ci.GetCurrentHeader(Document),
					ci.ColumnType ?? default(ColumnType),
					!ci.IsEnableConditional && ci.GetCurrentEnable(Document),
					!ci.IsVisibleConditional && ci.GetCurrentVisible(Document));

			var allColumns =
				currentColumnInfos.Concat(invalidColumns)
					.Select(ci => ci.NewColumn(this));

			// Current columns come first in the input, but ColumnSet reorders all of them by
			// index.
			return new ColumnSet(allColumns, ColumnIdEqualityComparer.Default);
		}

		public IReadOnlyKeyedCollectionEx<string, IxroRaColumn> GetCurrentColumnSet() {
			if (this is IColumns == false)
				throw ExceptionManager.ExportAsColumnsNotSupportedException(this);

			var currentColumnInfos = GetCurrentColumnInfos();

			var allColumns =
				currentColumnInfos
					.Select(ci => ci.NewColumn(this));

			return new ColumnSet(allColumns, ColumnIdEqualityComparer.Default);
		}

		public override IReadOnlyKeyedCollection<string, IxroRaObject> GetChildObjects() {
			// For objects that are not IColumns, GetCurrentColumnSet throws, so the exception
			// passes through here.
			return (IReadOnlyKeyedCollection<string, IxroRaObject>)GetCurrentColumnSet() ?? base.GetChildObjects();
		}

		private class ColumnSet : IReadOnlyKeyedCollectionEx<string, IxroRaColumn> {
			private readonly IxroRaObject.IxroRaObjectList<IxroRaColumn> _columns;

			public ColumnSet(IEqualityComparer<string> comparer) : this(null, comparer) {
			}

			public ColumnSet(IEnumerable<IxroRaColumn> columns, IEqualityComparer<string> comparer) {
				// A negative index sorts after every non-negative one: -1 maps to Int32.MaxValue -
				// 1 without overflow, so indices 2, -1, 0 are ordered 0, 2, -1. Database index
				// then breaks ties.
				_columns = new IxroRaObjectList<IxroRaColumn>(
					columns != null ?
						columns
							.OrderBy(column => (column.GraphicalColumnIndex < 0 ? Int32.MaxValue : 0) + column.GraphicalColumnIndex)
							.ThenBy(column => (column.DbTableColumnIndex < 0 ? Int32.MaxValue : 0) + column.DbTableColumnIndex)
					: null,
					comparer);
			}


			public IEnumerator<IxroRaColumn> GetEnumerator() {
				return _columns.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
				return GetEnumerator();
			}

			public int Count {
				get { return _columns.Count; }
			}

			public IxroRaColumn this[int index] {
				get { return _columns[index]; }
			}

			public IxroRaColumn this[string key] {
				get { return _columns[key]; }
			}

			public bool Contains(string key) {
				return _columns.Contains(key);
			}

			public bool Contains(IxroRaColumn item) {
				return _columns.Contains(item);
			}

			public int IndexOf(IxroRaColumn item) {
				return _columns.IndexOf(item);
			}
		}

		protected override void BeginGraphicalExport(bool recursive) {
			base.BeginGraphicalExport(recursive);

			// After the base setup, the window status goes back to its initial value, so a status
			// set earlier does not carry into the export.
			_windowStatus.RestoreInitialValue();
		}

		IReadProperty<string[], IxroRaGraphicalObject[]> IChild.Parents { get { return _parents; } }

		IReadProperty<HashSet<string[]>, ParallelQuery<IxroRaObject[]>> IChild.AllParents { get { return _allParents; } }

		/// <summary>
		/// Reads and writes go through the _windowStatus property, which BeginGraphicalExport
		/// restores.
		/// </summary>
		public IxroRaSheetObjectWindowStatus WindowStatus {
			get { return _windowStatus.Value; }
			set { _windowStatus.Value = value; }
		}
	}
}
