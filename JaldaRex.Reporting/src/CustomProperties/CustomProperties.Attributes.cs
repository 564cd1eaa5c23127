/*
 * Declares attributes that mark report-facing properties with an ID, label, global flag,
 * visibility, sort settings, value list, unknown value and change callback. Most of them only
 * carry data that is read by reflection. Two of them look up a method by name on the owning object
 * when they are called. The value-list attribute invokes a parameterless method and wraps its
 * typed array. The on-change attribute binds an instance method that matches its delegate
 * signature. A label can also be read, when the attribute is constructed, from a static string
 * property of a resources type.
 */
using System;
using System.Reflection;
using JaldaRex.Reporting.Interfaces;
using System.Linq;

namespace JaldaRex.Reporting.CustomProperties {
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ReportingPropertyIDAttribute : Attribute {
		public ReportingPropertyIDAttribute(string ID) {
			this.ID = ID;
		}
		public string ID {get; private set;}
	}
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ReportingPropertyLabelAttribute : Attribute {
		public ReportingPropertyLabelAttribute(string Label) {
			this.Label = Label;
		}
		/// <summary>
		/// Looks for a string property with no index parameters and reads it with a null target, so
		/// only a static property yields a value. If no such property exists, GetProperty returns
		/// null and the chained GetValue throws.
		/// </summary>
		public ReportingPropertyLabelAttribute(Type PropertiesResources, string PropertiesResourceID, BindingFlags BindingAttrs)
		: this((string)
			 PropertiesResources.GetProperty(PropertiesResourceID, BindingAttrs, null, typeof(string), new Type[] {}, null).GetValue(null, null)
		) {}

		/// <summary>
		/// Defaults the search to public and non-public, static and instance members.
		/// </summary>
		public ReportingPropertyLabelAttribute(Type PropertiesResources, string PropertiesResourceID)
		: this(PropertiesResources, PropertiesResourceID, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) {}

		public string Label {get; private set;}
	}
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ReportingPropertyIsGlobalAttribute : Attribute {
	}
	/// <summary>
	/// On a property, the attribute hides that property itself. On a class it may be repeated, each
	/// time hiding the property whose name PropName gives.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
	public sealed class ReportingHidePropertyAttribute: Attribute {
		public ReportingHidePropertyAttribute() {
			this.PropName=null;
		}
		public ReportingHidePropertyAttribute(string PropName) {
			this.PropName=PropName;
		}
		public string PropName {get; private set;}
	} 
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ReportingValueListMethodAttribute : Attribute{
		public ReportingValueListMethodAttribute(ValueListType ValueListType, string MethodName) {
			this.ValueListType = ValueListType;
			this.methodName = MethodName;
		}

		public ValueListType ValueListType {get; private set;}
		/// <summary>
		/// Resolved against the owner's runtime type on every GetValueList call, not when the
		/// attribute is built.
		/// </summary>
		private readonly string methodName;

		/// <summary>
		/// Adapts a typed array to the index-based list interface. An out-of-range index throws
		/// from the array access.
		/// </summary>
		private sealed class PropertyDefValueList<T>: IPropertyDefValueList {
			private readonly ReportingPropertyValue<T>[] values;

			internal PropertyDefValueList(ReportingPropertyValue<T>[] Values) {
				this.values = Values;
			}

			#region IPropertyDefValueList Members

			public string get_Descriptions(int Index) {
				return values[Index].Description;
			}

			public object get_Values(int Index) {
				return values[Index].Value;
			}

			public int Count { get {
				return values.Length;
			} }

			#endregion
		}
		/// <summary>
		/// Finds an instance method (public or non-public) by name. It returns null when that
		/// method takes parameters or returns anything other than one of the four supported arrays.
		/// The method is invoked on every call, so each read of the list runs it again. If no
		/// method has that name, method is null and the parameter check throws.
		/// </summary>
		internal IPropertyDefValueList GetValueList(object Owner) {
			var method=Owner.GetType().GetMethod(methodName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.InvokeMethod);
			if (method.GetParameters().Length!=0) {
				return null;
			}

			if (method.ReturnType==typeof(ReportingPropertyValue<string>[])) {
				return new PropertyDefValueList<string>((ReportingPropertyValue<string>[])method.Invoke(Owner, null));
			}

			if (method.ReturnType==typeof(ReportingPropertyValue<bool>[])) {
				return new PropertyDefValueList<bool>((ReportingPropertyValue<bool>[])method.Invoke(Owner, null));
			}

			if (method.ReturnType==typeof(ReportingPropertyValue<int>[])) {
				return new PropertyDefValueList<int>((ReportingPropertyValue<int>[])method.Invoke(Owner, null));
			}

			if (method.ReturnType==typeof(ReportingPropertyValue<double>[])) {
				return new PropertyDefValueList<double>((ReportingPropertyValue<double>[])method.Invoke(Owner, null));
			}

			return null;
		}
	}
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ReportingValueListUnknownValueAttribute : Attribute {
		/// <summary>
		/// Private so that callers can only supply string, bool, int or double, the same element
		/// types GetValueList accepts.
		/// </summary>
		private ReportingValueListUnknownValueAttribute(object Value) {
			UnknownValue=Value;
		}
		public ReportingValueListUnknownValueAttribute(string Value) : this((object)Value) {
		}
		public ReportingValueListUnknownValueAttribute(bool Value) : this((object)Value) {
		}
		public ReportingValueListUnknownValueAttribute(int Value) : this((object)Value) {
		}
		public ReportingValueListUnknownValueAttribute(double Value) : this((object)Value) {
		}
		public object UnknownValue {get; private set;}
	}
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ReportingDisableAlphabeticSortOrderAttribute : Attribute {
	}
	/// <summary>
	/// On a class this sets a base value that is added to every property's own priority. For
	/// example, class 10 and property 5 give 15. A missing attribute counts as 0.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class|AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ReportingSortPriorityAttribute: Attribute {
		public ReportingSortPriorityAttribute(int SortPriority) {
			this.SortPriority= SortPriority;
		}
		public int SortPriority {get; private set;}
	}
	[AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public sealed class ReportingOnChangeMethodAttribute : Attribute {
		private readonly string methodName;

		public ReportingOnChangeMethodAttribute(string MethodName) {
			this.methodName=MethodName;
		}

		/// <summary>
		/// A true result tells the property definition that the list changed, which makes the owner
		/// notify its registered handlers.
		/// </summary>
		public delegate bool OnChangeMethod(IPropertyDef Property_, IPropertyDefList Properties);

		/// <summary>
		/// Takes the parameter types from the delegate's Invoke so that GetMethod matches only an
		/// instance method taking (IPropertyDef, IPropertyDefList). GetMethod does not filter on
		/// return type, so that is compared afterwards, and a mismatch gives null. The delegate is
		/// bound to Owner. A missing method leaves method null, and the return-type check throws.
		/// </summary>
		internal OnChangeMethod GetDelegate(object Owner) {
			Type DelegateType=typeof(OnChangeMethod);
			MethodInfo InvokeMethod=DelegateType.GetMethod("Invoke");
			Type returnType=InvokeMethod.ReturnType;
			Type[] argumentTypes=InvokeMethod.GetParameters().Select(p => p.ParameterType).ToArray();

			var method=Owner.GetType().GetMethod(methodName, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.InvokeMethod, null, argumentTypes, null);
			if (!object.Equals(method.ReturnType, returnType)) {
				return null;
			}

			return (OnChangeMethod)Delegate.CreateDelegate(typeof(OnChangeMethod), Owner, method);
		}
	}
}
