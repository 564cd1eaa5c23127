/*
 * Marks a field or property as the object that supplies a given interface from the reporting
 * interfaces assembly. The constructor rejects other assemblies and precomputes every reporting
 * interface that type carries. IsValid tells whether a member can hold such an object.
 * GetImplementingObject reads the member from the instance passed in.
 */
using System;
using System.Reflection;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;

namespace JaldaRex.Reporting {
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
	public class ImplementsAttribute : Attribute {
		private readonly Type _implements;
		private readonly Type[] _supportedTypes;
		public ImplementsAttribute(Type reportingInterfaceType) {
			if (reportingInterfaceType == null) {
				throw new ArgumentNullException("reportingInterfaceType");
			}
			if (reportingInterfaceType.Assembly != Constants.ReportingInterfacesAssembly) {
				throw new ArgumentException(string.Format("{0} must be a type of {1}", reportingInterfaceType, Constants.ReportingInterfacesAssembly));
			}
			_implements = reportingInterfaceType;
			_supportedTypes = _implements.GetImplementedReportingInterfacesTypes();
		}

		public Type Implements { get { return _implements; } }
		public Type[] SupportedTypes { get { return _supportedTypes; } }

		public object GetImplementingObject(object @this, FieldInfo fieldInfo) {
			return fieldInfo.GetValue(@this);
		}

		public object GetImplementingObject(object @this, PropertyInfo propertyInfo) {
			return propertyInfo.GetValue(@this);
		}

		public bool IsValid(FieldInfo fieldInfo) {
			if (fieldInfo == null) { return false; }
			// Only non-array class or interface types qualify, so value-type and array fields are
			// rejected.
			return !fieldInfo.FieldType.IsArray && (fieldInfo.FieldType.IsClass || fieldInfo.FieldType.IsInterface);
		}

		public bool IsValid(PropertyInfo propertyInfo) {
			if (propertyInfo == null) { return false; }
			Type propertyType = propertyInfo.PropertyType;

			// Indexed properties are excluded as well, since GetImplementingObject reads
			// properties without index arguments.
			return !propertyType.IsArray && (propertyType.IsClass || propertyType.IsInterface) && propertyInfo.GetIndexParameters().Length == 0;
		}
	}
}
