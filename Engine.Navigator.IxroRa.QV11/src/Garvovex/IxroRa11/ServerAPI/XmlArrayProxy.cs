/*
 * Reads array-like IxroRa interfaces from reply XML: the indexer walks child elements, and Count
 * counts child nodes.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LanriNix.NetClient;
using Object = System.Object;

namespace Garvovex.IxroRa11.ServerAPI
{
	internal class XmlArrayProxy : XmlProxy
	{
		internal XmlArrayProxy(QvClient qvClient, Type type, XElement xml)
			: base(qvClient, type, xml)
		{
		}

		/// <param name="property"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		protected override Object GetProperty(PropertyInfo property, params Object[] args)
		{
			switch (property.Name)
			{
				case "Item":
					{
						if (property.GetIndexParameters().Length != args.Length)
							break;
						int[] indexes;
						try {
							indexes = args.Select(Convert.ToInt32).ToArray();
						}catch
						{
							break;
						}

						var xml = Xml;
						foreach (var index in indexes)
						{
							// Each index descends one level; for example, indexes (1, 0) pick the
							// second child and then its first child, and an out-of-range index
							// throws.
							xml = xml.Elements().ElementAt(index);
						}
						return XmlNodeToObject(property.GetGetMethod(), xml);
					}
				case "Count":
					if (property.PropertyType == typeof(int) && args.Length == 0) {
						// Nodes() also counts text and comment nodes, while the indexer steps
						// through elements only.
						return Xml.Nodes().Count();
					}
					break;
			}

			return base.GetProperty(property, args);
		}
	}
}
