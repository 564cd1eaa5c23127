/*
 * Decides whether a type name taken from a reply names an extended IxroRa interface that equals,
 * or inherits from, a given interface.
 */
using System;
using System.Reflection;

namespace Garvovex.IxroRa11.ServerAPI
{
	internal static class IxroRaTypeHelper
	{
		/// <summary>
		/// True if ixroraType equals anchestor or inherits it through any chain of interfaces.
		/// </summary>
		private static bool IsManagedIxroraType(this Type anchestor, Type ixroraType)
		{
			if (anchestor == ixroraType) return true;

			// The search recurses through every inherited interface, so an indirect descendant
			// also matches.
			foreach (var parentType in ixroraType.GetInterfaces())
			{
				if (anchestor.IsManagedIxroraType(parentType))
					return true;
			}

			return false;
		}

		public static bool IsManagedIxroraType(this Type anchestor, string ixroraTypeName, out Type foundType)
		{
			foundType = null;
			// Only the extended namespace of this assembly is searched; for example, name X
			// resolves to IxroRaExNamespace.X or to nothing.
			var type = Assembly.GetExecutingAssembly().GetType(Constants.IxroRaExNamespace + "." + ixroraTypeName);
			var isManagedIxroraType =
				type != null &&
				type.IsInterface &&
				anchestor.IsManagedIxroraType(type);

			if (isManagedIxroraType)
			{
				foundType = type;
			}

			return isManagedIxroraType;
		}
	}
}
