/*
 * Wraps an optional IPropertyValueList so custom-property code can read and write typed values
 * through indexer objects and a generic GetValue. The constructor builds three IndexerProperty
 * instances. With a list, their delegates forward to its Integers, Bools and Strings indexers.
 * Without one, they return 0, false or null and reject writes. GetValue picks a PropertyType from
 * the requested CLR type. Interface queries try the standard helper first, then the wrapped list.
 */
using System;
using System.Data;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;

namespace JaldaRex.Reporting.CustomProperties {
	public class PropertyValueListWrapper : IUnknownEx {
		/// <summary>
		/// Turns one getter delegate into a read-only square-bracket indexer. A null getter is
		/// rejected at construction.
		/// </summary>
		public sealed class IndexerReadOnlyProperty<TIndex, TValue> {
			private readonly Func<TIndex, TValue> _get;

			public IndexerReadOnlyProperty(Func<TIndex, TValue> get) {
				if (get == null) {
					throw new ArgumentNullException("get");
				}

				_get = get;
			}

			public TValue this[TIndex index] {
				get { return _get(index); }
			}
		}

		/// <summary>
		/// Read-write variant that requires both delegates, though the setter may still throw, as
		/// in the null-list case below.
		/// </summary>
		public sealed class IndexerProperty<TIndex, TValue> {
			private readonly Func<TIndex, TValue> _get;
			private readonly Action<TIndex, TValue> _set;

			public IndexerProperty(Func<TIndex, TValue> get, Action<TIndex, TValue> set) {
				if (get == null) {
					throw new ArgumentNullException("get");
				}
				if (set == null) {
					throw new ArgumentNullException("set");
				}

				_get = get;
				_set = set;
			}

			public TValue this[TIndex index] {
				get { return _get(index); }
				set { _set(index, value); }
			}
		}

		private readonly IPropertyValueList _propertyValueList;

		private readonly IndexerProperty<string, bool> _bools;
		private readonly IndexerProperty<string, int> _integers;
		private readonly IndexerProperty<string, string> _strings;

		public PropertyValueListWrapper(IPropertyValueList propertyValueList) {
			_propertyValueList = propertyValueList;
			// The lambdas capture the field, so each access hits the wrapped list at that moment
			// rather than a snapshot.
			if (_propertyValueList != null) {
				_integers = new IndexerProperty<string, int>(key => _propertyValueList.Integers[key], (key, value) => _propertyValueList.Integers[key] = value);
				_bools = new IndexerProperty<string, bool>(key => _propertyValueList.Bools[key], (key, value) => _propertyValueList.Bools[key] = value);
				_strings = new IndexerProperty<string, string>(key => _propertyValueList.Strings[key], (key, value) => _propertyValueList.Strings[key] = value);
			} else {
				// Without a list, reads give the type's default and writes throw, e.g.
				// Integers["x"] = 5 raises ReadOnlyException.
				_integers = new IndexerProperty<string, int>(key => 0, (key, value) => { throw new ReadOnlyException(); });
				_bools = new IndexerProperty<string, bool>(key => false, (key, value) => { throw new ReadOnlyException(); });
				_strings = new IndexerProperty<string, string>(key => null, (key, value) => { throw new ReadOnlyException(); });
			}
		}

		public IndexerProperty<string, bool> Bools { get { return _bools; } }
		public IndexerProperty<string, int> Integers { get { return _integers; } }
		public IndexerProperty<string, string> Strings { get { return _strings; } }

		/// <summary>
		/// Checks run in the order integer, float, boolean, string, and the first match fixes the
		/// PropertyType. A null list returns defaultValue before any type check, so unsupported
		/// types only throw when a list exists.
		/// </summary>
		public TValue GetValue<TValue>(string key, TValue defaultValue) {
			if (_propertyValueList == null) {
				return defaultValue;
			} else if (BaseCustomPropertiesUtils.IsIntegerType(typeof(TValue))) {
				return (TValue)_propertyValueList.GetValue(key, PropertyType.Integer, defaultValue);
			} else if (BaseCustomPropertiesUtils.IsFloatType(typeof(TValue))) {
				return (TValue)_propertyValueList.GetValue(key, PropertyType.Float, defaultValue);
			} else if (BaseCustomPropertiesUtils.IsBooleanType(typeof(TValue))) {
				return (TValue)_propertyValueList.GetValue(key, PropertyType.Boolean, defaultValue);
			} else if (BaseCustomPropertiesUtils.IsStringType(typeof(TValue))) {
				return (TValue)_propertyValueList.GetValue(key, PropertyType.String, defaultValue);
			}

			throw new NotSupportedException();
		}

		bool IUnknownEx.SupportEx(Guid iid) {
			return this.StandardSupportEx(iid) || _propertyValueList.UnknownIs(iid);
		}
		bool IUnknownEx.SupportExx(Guid iid, out object implementingObject) {
			return this.StandardSupportExx(iid, out implementingObject) || _propertyValueList.UnknownSupports(iid, out implementingObject);
		}
	}
}
