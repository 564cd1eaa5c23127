/*
 * Turns the public instance properties of a derived class into a list of property definitions by
 * reflection. The BaseCustomProperties constructor scans the runtime type and skips hidden,
 * unsupported, indexed and already-seen properties. It wraps each remaining property in a nested
 * PropertyDef together with its position and the class-level sort settings. A PropertyDef reads
 * its metadata from attributes on each request and caches the value after Load or an assignment.
 * It writes the value back to the real property only on Save. When a change callback returns true,
 * the owner relays OnListChange to every handler added through RegisterEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting.CustomProperties {
	/// <summary>
	/// Type-classification extension methods. Each one compares UnderlyingSystemType against fixed
	/// CLR types.
	/// </summary>
	internal static class BaseCustomPropertiesUtils {
		public static bool IsBooleanType(this Type type)
		{			
			Type type2 = type.UnderlyingSystemType;
			return type2 == typeof(bool);
		}

		public static bool IsStringType(this Type type)
		{			
			Type type2 = type.UnderlyingSystemType;
			return type2 == typeof(string);
		}

		/// <summary>
		/// Enums count as integers because their BaseType is Enum.
		/// </summary>
		public static bool IsIntegerType(this Type type)
		{			
			Type type2 = type.UnderlyingSystemType;
			return (((((((type2 == typeof(sbyte)) || (type2 == typeof(short))) 
				|| ((type2 == typeof(int)) || (type2 == typeof(long)))) 
				|| (((type2 == typeof(byte)) || (type2 == typeof(ushort))) 
				|| ((type2 == typeof(uint)) || (type2 == typeof(ulong))))) 
				|| (type2.BaseType == typeof(Enum)))));
		}

		public static bool IsFloatType(this Type type)
		{			
			Type type2 = type.UnderlyingSystemType;
			return (((type2 == typeof(float)) || (type2 == typeof(double))) 
				|| (type2 == typeof(decimal)));
		}

		/// <summary>
		/// Checks run in a fixed order: string (the default out value), bool and float, then types
		/// assignable both ways with int, double or bool. For example, a double property stops at
		/// the IsFloatType check as FloatingPoint. On false the out value stays String, but the
		/// constructor skips the property.
		/// </summary>
		public static bool TryGetPropertyTypeFromProperty(this PropertyInfo Property, out PropertyType PropertyType) 
		{
			PropertyType=PropertyType.String;
			var pt = Property.PropertyType;
			if (pt.IsStringType() || (pt.IsAssignableFrom(typeof(string), true)&&typeof(string).IsAssignableFrom(pt, true))) {
				return true;
			}
			if(pt.IsBooleanType()) {
				PropertyType=PropertyType.Boolean;
				return true;
			}
			if (pt.IsFloatType()) {
				PropertyType=PropertyType.FloatingPoint;
				return true;
			}
			if(pt.IsAssignableFrom(typeof(int), true)&&typeof(int).IsAssignableFrom(pt, true)) {
				PropertyType=PropertyType.Integer;
				return true;
			}
			if(pt.IsAssignableFrom(typeof(double), true)&&typeof(double).IsAssignableFrom(pt, true)) {
				PropertyType=PropertyType.FloatingPoint;
				return true;
			}
			if(pt.IsAssignableFrom(typeof(bool), true)&&typeof(bool).IsAssignableFrom(pt, true)) {
				PropertyType=PropertyType.Boolean;
				return true;
			}

			return false;
		}
	}

	public class BaseCustomProperties : IPropertyDefList, IPropertyDefListEvents {
		/// <summary>
		/// Definitions in scan order, so a position here equals PropertyDef.Index.
		/// </summary>
		private List<PropertyDef> propertyDef=new List<PropertyDef>();
		/// <summary>
		/// Keyed by PropertyDef.ID, which is either the custom ID or the lowercased property name.
		/// </summary>
		private Dictionary<string, PropertyDef> propertyDefIds=new Dictionary<string, PropertyDef>();
		private List<IPropertyDefListEvents> events=new List<IPropertyDefListEvents>();

		public BaseCustomProperties() {
			// Collects the property names hidden by class-level attributes and drops empty names.
			List<string> hiddenProperties=GetType().GetCustomAttributes(true).Where(a => a is ReportingHidePropertyAttribute && ((ReportingHidePropertyAttribute)a).PropName!="").Select(a => ((ReportingHidePropertyAttribute)a).PropName).Distinct().ToList();
			// Excludes properties that carry the hide attribute themselves, as well as names
			// hidden at class level.
			var properties = GetType().GetProperties(BindingFlags.Instance|BindingFlags.Public).Where(p => !p.GetCustomAttributes(true).Select(a => a.GetType()).Distinct().Contains(typeof(ReportingHidePropertyAttribute)) && !hiddenProperties.Contains(p.Name));

			var sortPriorityAttribute=GetType().GetCustomAttributes(true).Where(a => a is ReportingSortPriorityAttribute).Cast<ReportingSortPriorityAttribute>().FirstOrDefault();
			int baseSortPriority=sortPriorityAttribute==null?0:sortPriorityAttribute.SortPriority;
			bool baseDisableAlphaSort=GetType().GetCustomAttributes(true).Where(a => a is ReportingDisableAlphabeticSortOrderAttribute).FirstOrDefault()!=null;
			int pIndex=0;

			PropertyType propType;
			foreach(PropertyInfo p in properties) {
				if (!p.TryGetPropertyTypeFromProperty(out propType))
					continue;
				// Compares the lowercased name, while the key added below is pDef.ID. When a
				// property has a custom ID the two differ, and an ID that is already present makes
				// Add throw.
				if (propertyDefIds.ContainsKey(p.Name.ToLowerInvariant())) {
					continue;
				}
				if (p.GetIndexParameters().Count()>0) {
					continue; // Prevent to wrap properties with argument, like List<>[int]
				}
				
				// pIndex grows only for accepted properties, so the indexes run 0 to Count-1 with
				// no gaps.
				PropertyDef pDef=new PropertyDef(this, p, propType, pIndex++, baseSortPriority, baseDisableAlphaSort);
				propertyDef.Add(pDef);
				propertyDefIds.Add(pDef.ID, pDef);
			}
		}

		/// <summary>
		/// Marked hidden so that the constructor's scan does not wrap Count or the indexer as
		/// report properties.
		/// </summary>
		[ReportingHideProperty]
		public int Count { get {
			return propertyDef.Count;
		} }

		[ReportingHideProperty]
		public IPropertyDef this[object IndexOrName] { get {
			if (typeof(int).IsInstanceOfType(IndexOrName)) {
				return propertyDef[(int)IndexOrName];
			} 
			PropertyDef retVal;
			if (propertyDefIds.TryGetValue((string)IndexOrName, out retVal)) {
				return retVal;
			}
			return null;
		} }

		
		
		/// <summary>
		/// Ignores repeat registrations. Handlers are notified in the order they were added.
		/// </summary>
		public void RegisterEvents(IPropertyDefListEvents EventsHandler) {
			if (events.Contains(EventsHandler)) {
				return;
			}
			events.Add(EventsHandler);
		}

		#region IPropertyDefList Members

		IPropertyDef IPropertyDefList.this[object a] { get {
			return this[a];
		} }

		#endregion

		#region IPropertyDefListEvents Members

		/// <summary>
		/// Reached through the interface from PropertyDef when its change callback returns true.
		/// </summary>
		public void OnListChange() {
			foreach(IPropertyDefListEvents pe in events) {
				pe.OnListChange();
			}
		}

		#endregion

		#region Property IPropertyDef
		private class PropertyDef : IPropertyDef{
			private BaseCustomProperties owner;
			private PropertyInfo property;
			private PropertyType type;
			private bool loaded=false;
			private object loadedValue;
			private List<IPropertyDefLink> linkedproperties=new List<IPropertyDefLink>();
			private List<PropertyDefLink> mylinks=new List<PropertyDefLink>();
			private int propertyIndex;
			private int baseSortPriority;
			private bool baseDisableAlphaSort;
			private ReportingOnChangeMethodAttribute.OnChangeMethod onChangeMethod;

			public PropertyDef(BaseCustomProperties Owner, PropertyInfo Property, PropertyType Type, int PropertyIndex, int BaseSortProperty, bool BaseDisableAlphaSort) {
				this.owner=Owner;
				this.property=Property;
				this.type=Type;
				this.propertyIndex=PropertyIndex;
				this.baseSortPriority=BaseSortProperty;
				this.baseDisableAlphaSort=BaseDisableAlphaSort;
				// Resolved once here. The delegate is bound to the owning list object, and it
				// stays null when the property has no on-change attribute.
				this.onChangeMethod=property.GetCustomAttributes(typeof(ReportingOnChangeMethodAttribute), true).Cast<ReportingOnChangeMethodAttribute>().Select(a => a.GetDelegate(Owner)).FirstOrDefault();
			}

			#region IPropertyDef Members
			
			/// <summary>
			/// Falls back to the lowercased property name when there is no attribute or the
			/// attribute's ID is blank. For example, Title becomes "title".
			/// </summary>
			public string ID { get {
				ReportingPropertyIDAttribute value=property.GetCustomAttributes(typeof(ReportingPropertyIDAttribute), true).Cast<ReportingPropertyIDAttribute>().FirstOrDefault();
				if (value==null || value.ID.Trim()=="") {
					return property.Name.ToLowerInvariant();
				} else {
					return value.ID;
				}
			} }
			
			public bool IsGlobal { get {
				return property.GetCustomAttributes(typeof(ReportingPropertyIsGlobalAttribute), true).Count()>0;
			} }
			
			/// <summary>
			/// Falls back to the property name with its casing unchanged.
			/// </summary>
			public string Label { get {
				ReportingPropertyLabelAttribute value=property.GetCustomAttributes(typeof(ReportingPropertyLabelAttribute), true).Cast<ReportingPropertyLabelAttribute>().FirstOrDefault();
				if (value==null || value.Label.Trim()=="") {
					return property.Name;
				} else {
					return value.Label;
				}
			} }

			public PropertyType Type { get {
				return type;
			} }
			
			/// <summary>
			/// The getter loads from the real property only on the first read. The setter marks the
			/// value as loaded so that a later read does not overwrite it. Equals guards the
			/// callback, so assigning an equal value, or assigning null before any read, triggers
			/// nothing. The callback runs after the new value is stored, so it sees that value.
			/// </summary>
			public object Value {
				get {
					if (!loaded) {
						Load();
					}
					return loadedValue;
				}
				set {
					loaded=true;
					if (!object.Equals(loadedValue, value)) {
						loadedValue=value;
						if (onChangeMethod != null && onChangeMethod(this, owner) && owner != null) {
							((IPropertyDefListEvents) owner).OnListChange();
						}
					}
				}
			}

			/// <summary>
			/// Discards any assigned value that has not been saved.
			/// </summary>
			public void Load() {
				loadedValue=property.GetValue(owner, null);
				loaded=true;
			}

			/// <summary>
			/// Writes back only a value that was read or assigned, and only when the property has a
			/// setter.
			/// </summary>
			public void Save() {
				if (loaded && property.CanWrite) {
					property.SetValue(owner, loadedValue, null);
				}
			}
			
			/// <summary>
			/// Invokes the owner's list method again on each read. It returns null when the
			/// attribute is missing or the method's return type is unsupported.
			/// </summary>
			public IPropertyDefValueList ValueList { get {
				IPropertyDefValueList retVal = property.GetCustomAttributes(typeof(ReportingValueListMethodAttribute), true).Select(a => ((ReportingValueListMethodAttribute)a).GetValueList(owner)).FirstOrDefault();
				if (retVal!=null) {
					return retVal;
				}
				return null;
			} }
			
			/// <summary>
			/// Gives the enum's default value when the property has no value-list attribute.
			/// </summary>
			public ValueListType ValueListType { get {
				return property.GetCustomAttributes(typeof(ReportingValueListMethodAttribute), true).Select(a => ((ReportingValueListMethodAttribute)a).ValueListType).FirstOrDefault();
			} }
						
			public object UnknownValue { get {
				return property.GetCustomAttributes(typeof(ReportingValueListUnknownValueAttribute), true).Select(a => ((ReportingValueListUnknownValueAttribute)a).UnknownValue).FirstOrDefault();
			} }
			
			public int OriginID { get {
				return owner.GetHashCode();
			} }

			/// <summary>
			/// Property priority plus class base. A missing property attribute contributes 0.
			/// </summary>
			public int SortPriority { get {
				return property.GetCustomAttributes(typeof(ReportingSortPriorityAttribute), true).Select(a => ((ReportingSortPriorityAttribute)a).SortPriority).FirstOrDefault() + baseSortPriority;
			} }
			
			/// <summary>
			/// Alphabetic sorting stays on unless either the class or the property disables it.
			/// </summary>
			public bool UseAlphaSort { get {
				return !baseDisableAlphaSort && property.GetCustomAttributes(typeof(ReportingDisableAlphabeticSortOrderAttribute), true).FirstOrDefault()==null;
			} }
			
			public int Index { get {
				return propertyIndex;
			} }

			public bool Enabled { get {
				return true;
			} set {

			} }

			/// <summary>
			/// Adding the same link twice has no effect.
			/// </summary>
			public void Link(IPropertyDefLink PropertyDefLink) {
				if (!linkedproperties.Contains(PropertyDefLink)) {
					linkedproperties.Add(PropertyDefLink);
				}
			}

			/// <summary>
			/// Unlinks and forgets every link in mylinks before the list is registered.
			/// </summary>
			public void RegisterList(IPropertyDefList ContainerList) {
				foreach(PropertyDefLink link in mylinks) {
					link.Unlink();
				}
				mylinks.Clear();
			}

			private void DoOnChanged() {
			}

			#endregion

			/// <summary>
			/// IsLinked stays true until Unlink clears the reference. Changed always reports no
			/// change.
			/// </summary>
			private class PropertyDefLink : IPropertyDefLink{
				private PropertyDef property;
				public PropertyDefLink(PropertyDef property) {
					this.property=property;
				}
				public void Unlink() {
					this.property=null;
				}
				public bool IsLinked { get { return property!=null; } }
				public bool Changed(IPropertyDef Property, IPropertyDefList PropertyList) {
					return false;
				}
			}
			#region - IReadEntity -
			public bool Readonly { get {
				// Properties without a setter are reported as read-only. Save does not write them.
				return !property.CanWrite;
			} }
			
			public void EditWithCustomEditor(IPropertyDefUtility Utility, bool Clear) {
			}
			#endregion

			/// <summary>
			/// Returns Value itself, so reading it triggers the lazy load.
			/// </summary>
			public object ValueDescription { 
				get {
					return Value;
				} 
			}
		}
		#endregion

	}
}
