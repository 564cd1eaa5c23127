/*
 * Holds the assembly that defines the reporting interfaces, for type checks elsewhere.
 */
using System.Reflection;
using JaldaRex.Reporting.Interfaces;

namespace JaldaRex.Reporting {
	internal static class Constants {
		public static readonly Assembly ReportingInterfacesAssembly = typeof(IDataObj).Assembly;
	}
}
