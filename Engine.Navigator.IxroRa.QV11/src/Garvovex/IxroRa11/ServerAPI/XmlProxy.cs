using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LanriNix.NetClient;

namespace Garvovex.IxroRa11.ServerAPI
{
	internal class XmlProxy : BaseProxy
	{
		protected readonly XElement Xml;

		/// <param name="property"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		protected override object GetProperty(PropertyInfo property, params object[] args)
		{
			// A property maps to the first child element with the same name; absence yields null
			// rather than an error.
			var xml = Xml.Elements(property.Name).FirstOrDefault();
			if (xml == null)
				return null;

			// IxroRa interfaces are those in either the base or the extended namespace.
			Func<Type, bool> isQvType = t => t.IsInterface && (String.Equals(t.Namespace, Constants.IxroRaExNamespace) || String.Equals(t.Namespace, Constants.IxroRaNamespace));
			if (isQvType(property.PropertyType)) {
				return new XmlProxy(QvClient, property.PropertyType, xml).GetTransparentProxy();
			}
			else if (property.PropertyType.IsArray && isQvType(property.PropertyType.GetElementType())) {
				var elemType = property.PropertyType.GetElementType();
				var target = xml.Elements(elemType.Name).
					Select(n => new XmlProxy(QvClient, elemType, n).GetTransparentProxy()).ToArray();
				// A typed array is built because the proxies come out as object[], which cannot be
				// returned for a typed array property.
				var arr = Array.CreateInstance(elemType, target.Length);
				for (var i = 0; i < arr.Length; ++i)
					arr.SetValue(target[i], i);
				return arr;
			}
			// Remaining properties are converted from element text with the invariant culture.
			return Convert.ChangeType(xml.Value, property.PropertyType, CultureInfo.InvariantCulture);
		}

		/// <param name="qvClient"></param>
		/// <param name="type"></param>
		/// <param name="xml"></param>
		internal XmlProxy(QvClient qvClient, Type type, XElement xml)
			: base(qvClient, type)
		{
			Xml = xml;
		}
	}
}
