/*
 * Proxies a server object known by an integer handle; every request it sends carries that handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using LanriNix.NetClient;

namespace Garvovex.IxroRa11.ServerAPI
{
	internal class HandleProxy : BaseProxy
	{
		protected int handle;

		/// <summary>
		/// The handle attribute is appended after the base elements; for example, handle 12 adds
		/// handle="12" to the request root.
		/// </summary>
		protected override IEnumerable<XObject> CustomRequestElements(IEnumerable<XObject> currentElements)
		{
			var handleAttribute = new XAttribute("handle", handle);
			return base.CustomRequestElements(currentElements).Concat(new[] { handleAttribute });
		}

		/// <param name="qvClient"></param>
		/// <param name="type"></param>
		/// <param name="handle"></param>
		public HandleProxy(QvClient qvClient, Type type, int handle)
			: base(qvClient, type)
		{
			this.handle = handle;
		}
	}
}
