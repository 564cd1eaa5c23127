namespace Garvovex.IxroRa11.ServerAPI
{
	internal static class Constants
	{
		/// <summary>
		/// Namespaces of the base and extended interface sets; proxies and type lookups rely on
		/// these to recognise IxroRa types.
		/// </summary>
		public static readonly string IxroRaNamespace = typeof(Global).Namespace;
		public static readonly string IxroRaExNamespace = typeof(GlobalEx).Namespace;
	}
}
