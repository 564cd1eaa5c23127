/*
 * Declares, on a class, a helper class that supplies reporting interfaces for it, and creates that
 * helper on demand. Both constructors require a class type and collect the reporting interfaces it
 * implements. The two-argument form also demands that the named interface be among them; the
 * one-argument form demands at least one. GetImplementingObject builds a new helper, passing the
 * target to its constructor.
 */
using System;
using System.Linq;
using System.Reflection;
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.Support;

namespace JaldaRex.Reporting {
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public class SupportsAttribute : Attribute {
		private static readonly Assembly ReportingInterfacesAssembly = typeof(IUnknownEx).Assembly;
		private readonly Type _implementingType;
		private readonly Type[] _reportingInterfacesTypes;

		public SupportsAttribute(Type reportingInterfacesType, Type implementingType) {
			if (reportingInterfacesType == null) {
				throw new ArgumentNullException("reportingInterfacesType");
			}
			if (implementingType == null) {
				throw new ArgumentNullException("implementingType");
			}

			if (!implementingType.IsClass) {
				throw new ArgumentException("implementingType must be a class type", "implementingType");
			}

			// The stored list is the helper's full set, not just the named interface, e.g. a
			// helper with three reporting interfaces advertises all three.
			Type[] availableReportingInterfacesTypes = GetReportingInterfacesType(implementingType);
			if (!availableReportingInterfacesTypes.Contains(reportingInterfacesType)) {
				throw new ArgumentException(string.Format("{1} must implement or support {0}", reportingInterfacesType, implementingType));
			}

			_reportingInterfacesTypes = availableReportingInterfacesTypes;
			_implementingType = implementingType;
		}

		public SupportsAttribute(Type implementingType) {
			if (implementingType == null) {
				throw new ArgumentNullException("implementingType");
			}

			if (!implementingType.IsClass) {
				throw new ArgumentException("implementingType must be a class type", "implementingType");
			}

			Type[] availableReportingInterfacesTypes = GetReportingInterfacesType(implementingType);
			if (availableReportingInterfacesTypes.Length == 0) {
				throw new ArgumentException(string.Format("implementingType must implement or support at least one {0} interface type", ReportingInterfacesAssembly.FullName), "implementingType");
			}

			_implementingType = implementingType;
			_reportingInterfacesTypes = availableReportingInterfacesTypes;
		}

		private static Type[] GetReportingInterfacesType(Type implementingType) {
			return implementingType.GetImplementedReportingInterfacesTypes();
		}

		public Type[] SupportedTypes { get { return _reportingInterfacesTypes; } }

		/// <summary>
		/// A new instance is created on each call; Activator throws MissingMethodException when the
		/// helper has no constructor accepting the target.
		/// </summary>
		public object GetImplementingObject(object target) {
			return Activator.CreateInstance(_implementingType, target);
		}
	}
}
