/*
 * Stores typed property values in a dictionary keyed by trimmed, lower-cased names and exposes
 * them through the IPropertyValueList accessors. A read returns the stored value only when its CLR
 * type maps to the requested PropertyType; otherwise it returns the caller's default. A write
 * stores value types as given and removes the key when a string is set to null. CloneTo copies
 * entries into another list. Interface queries fall back to the template entity.
 */
using System;
using System.Collections.Generic;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.Support {
	public class PropertyValueList : IPropertyValueList, IBaseList, IUnknownEx {
		private readonly Dictionary<string, object> _propertyValues = new Dictionary<string, object>();
		private readonly ITemplateEntity _templateEntity;

		public PropertyValueList()
			: this((ITemplateEntity)null) {
		}

		public PropertyValueList(Dictionary<string, object> propertyValues, bool actAsWrapper = false)
			: this(null, propertyValues, actAsWrapper) {
		}

		public PropertyValueList(ITemplateEntity templateEntity) {
			_templateEntity = templateEntity;
		}

		public PropertyValueList(ITemplateEntity templateEntity, Dictionary<string, object> propertyValues, bool actAsWrapper = false)
			: this(templateEntity) {
			if (propertyValues == null) { return; }
			// With actAsWrapper, the caller's dictionary is used as is and shares every later
			// change; otherwise it is copied. Its keys are not normalized, so only keys already
			// trimmed and lower-case can be found.
			_propertyValues = actAsWrapper ? propertyValues : new Dictionary<string, object>(propertyValues);
		}

		private static PropertyType GetPropertyType(Type type) {
			if (type == typeof(string)) { return PropertyType.String; }
			if (type == typeof(bool)) { return PropertyType.Boolean; }
			// long counts as Integer alongside int, so dictionaries filled from outside may hold
			// either.
			if (type == typeof(int) || type == typeof(long)) { return PropertyType.Integer; }
			if (type == typeof(double)) { return PropertyType.Float; }

			throw new ArgumentException("Unmanaged type", "type");
		}

		/// <summary>
		/// Lookups normalize the key as writes do, so " Title" and "title" name one entry.
		/// </summary>
		private bool TryGetValue(string key, out object value) { return _propertyValues.TryGetValue(key.Trim().ToLowerInvariant(), out value); }

		private object GetValue(string key, PropertyType valueType, object defaultValue) {
			object value;
			if (TryGetValue(key, out value) && value != null && GetPropertyType(value.GetType()) == valueType) {
				// A stored long is narrowed to int, so Integer reads yield int.
				return value is long ? (int)(long)value : value;
			}

			return defaultValue;
		}

		private void AddOrSetValue<T>(string key, T value) {
			string loweredTrimmedKey = key.Trim().ToLowerInvariant();
			// Only reference types are removed on their default: setting a string to null drops
			// the key, while false or 0 is stored.
			if (typeof(T).IsClass && Equals(value, default(T))) {
				_propertyValues.Remove(loweredTrimmedKey);
			} else {
				_propertyValues[loweredTrimmedKey] = value;
			}
		}
		public Dictionary<string, object> Store { get { return _propertyValues; } }

		int IBaseList.Count { get { return _propertyValues.Count; } }

		void IPropertyValueList.CloneTo(IPropertyValueList OtherList) {
			var otherPropertyValueList = OtherList as PropertyValueList;
			if (otherPropertyValueList != null) {
				foreach (var propertyValue in _propertyValues) {
					// Keys are copied verbatim, so entries from an un-normalized wrapped
					// dictionary keep their spelling.
					otherPropertyValueList._propertyValues[propertyValue.Key] = propertyValue.Value;
				}
			} else {
				foreach (var propertyValue in _propertyValues) {
					// Each value's runtime type decides which typed setter of the other list
					// receives it.
					switch (GetPropertyType(propertyValue.Value.GetType())) {
						case PropertyType.Boolean:
							OtherList.Bools[propertyValue.Key] = (bool)propertyValue.Value;
							break;
						case PropertyType.Float:
							OtherList.Floats[propertyValue.Key] = (double)propertyValue.Value;
							break;
						case PropertyType.Integer:
							OtherList.Integers[propertyValue.Key] = propertyValue.Value is long ? (int)(long)propertyValue.Value : (int)propertyValue.Value;
							break;
						case PropertyType.String:
							OtherList.Strings[propertyValue.Key] = (string)propertyValue.Value;
							break;
						default:
							throw new InvalidOperationException("Unsupported PropertyType");
					}
				}
			}
		}

		bool IPropertyValueList.Contains(string Key, PropertyType ValueType) {
			object value;
			return TryGetValue(Key, out value) && value != null && GetPropertyType(value.GetType()) == ValueType;
		}

		int IPropertyValueList.Count { get { return _propertyValues.Count; } }

		object IPropertyValueList.GetValue(string key, PropertyType valueType, object defaultValue) { return GetValue(key, valueType, defaultValue); }

		/// <summary>
		/// Missing or mistyped keys read as false, 0.0, 0 or null.
		/// </summary>
		bool IPropertyValueList.get_Bools(string Key) { return (bool)GetValue(Key, PropertyType.Boolean, false); }
		double IPropertyValueList.get_Floats(string Key) { return (double)GetValue(Key, PropertyType.Float, 0d); }
		int IPropertyValueList.get_Integers(string Key) { return (int)GetValue(Key, PropertyType.Integer, 0); }
		string IPropertyValueList.get_Strings(string Key) { return (string)GetValue(Key, PropertyType.String, null); }

		/// <summary>
		/// Returns whatever is stored, regardless of its type.
		/// </summary>
		object IPropertyValueList.get_Values(string Key) {
			object value;
			return TryGetValue(Key, out value) ? value : null;
		}

		void IPropertyValueList.set_Bools(string Key, bool Value) { AddOrSetValue(Key, Value); }
		void IPropertyValueList.set_Floats(string Key, double Value) { AddOrSetValue(Key, Value); }
		void IPropertyValueList.set_Integers(string Key, int Value) { AddOrSetValue(Key, Value); }
		void IPropertyValueList.set_Strings(string Key, string Value) { AddOrSetValue(Key, Value); }

		bool IUnknownEx.SupportEx(Guid iid) {
			object implementingObject;
			return ((IUnknownEx)this).SupportExx(iid, out implementingObject);
		}

		bool IUnknownEx.SupportExx(Guid iid, out object implementingObject) {
			if (this.StandardSupportExx(iid, out implementingObject)) { return true; }
			return _templateEntity.UnknownSupports(iid, out implementingObject);
		}
	}
}
