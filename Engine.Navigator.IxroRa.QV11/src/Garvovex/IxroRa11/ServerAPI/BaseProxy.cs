/*
 * Turns calls on IxroRa interfaces into XML requests sent through a QvClient, and turns the
 * replies back into values or further proxies. A transparent proxy routes each call to Invoke,
 * which sends property accessors to GetProperty and other methods to InvokeFunction.
 * InvokeFunction builds a request from the interface name, a method attribute and one element per
 * argument, then lets subclasses extend it. It executes the request and hands the single reply
 * child to XmlNodeToObject, which yields a scalar, a HandleProxy, an XmlProxy or an XmlArrayProxy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml.Linq;
using LanriNix.NetClient;

namespace Garvovex.IxroRa11.ServerAPI
{
	internal class BaseProxy : RealProxy
	{
		protected QvClient QvClient;

		internal BaseProxy(QvClient qvClient, Type type) : base(type)
		{
			QvClient = qvClient;
		}

		protected object XmlNodeToObject(MethodInfo method, XElement xmlNode)
		{
			// This test runs first, so any interface whose name contains "array" in any letter
			// case becomes an XmlArrayProxy, even for a _retval_ node.
			if (method.ReturnType.IsInterface && method.ReturnType.Name.ToLowerInvariant().Contains("array"))
			{
				return new XmlArrayProxy(QvClient, method.ReturnType, xmlNode).GetTransparentProxy();
			}

			Type type = null;
			if (xmlNode.Name == "_retval_")
			{
				// A handle reply has the form name:number; for example, "X:7" splits into "X" and
				// handle 7.
				var s = xmlNode.Value;
				var components = s.Split(':');
				if (method.ReturnType.IsInterface)
				{
					// Handle<...>
					int handle;
					if (components.Length == 2 && int.TryParse(components[1], out handle))
					{
						// An extended interface named in the reply that is, or derives from, the
						// declared return type is preferred over the declared type.
						if (IxroRaTypeHelper.IsManagedIxroraType(method.ReturnType, components[0], out type))
						{
							return new HandleProxy(QvClient, type, handle).GetTransparentProxy();
						}
						if (components[0] == method.ReturnType.Name)
						{
							return new HandleProxy(QvClient, method.ReturnType, handle).GetTransparentProxy();
						}
					}
					// XML
					else if (xmlNode.Elements().FirstOrDefault() != null)
					{
						return new XmlProxy(QvClient, method.ReturnType, xmlNode).GetTransparentProxy();
					}
				}
				// integer, double, string ...
				else
				{
					// Scalar replies are converted from text with the invariant culture, so decimal
					// separators do not depend on the host locale.
					return Convert.ChangeType(s, method.ReturnType, CultureInfo.InvariantCulture);
				}
			}

			else if
			(method.ReturnType.IsInterface &&
				(
					((XName)method.ReturnType.Name) == xmlNode.Name ||
					method.ReturnType.Name == ("I" + xmlNode.Name) ||
					method.ReturnType.Name == ("i" + xmlNode.Name) ||
					String.Equals("Get" + xmlNode.Name, method.Name) ||
					IxroRaTypeHelper.IsManagedIxroraType(method.ReturnType, xmlNode.Name.ToString(), out type)
				)
			)
			{
				// type is set only when every earlier name test failed and the extended lookup
				// succeeded, because the || chain stops at the first true test.
				if (type != null)
					return new XmlProxy(QvClient, type, xmlNode).GetTransparentProxy();

				return new XmlProxy(QvClient, method.ReturnType, xmlNode).GetTransparentProxy();
			}

			// Reached for a handle whose name matches nothing, a non-handle _retval_ with no child
			// elements, or a node that no name test accepts.
			throw new NotImplementedException($"{method.Name} method unsupported");
		}

		protected virtual object GetProperty(PropertyInfo property, params object[] args)
		{
			return null;
		}

		protected virtual IEnumerable<XObject> CustomRequestElements(IEnumerable<XObject> currentElements)
		{
			return currentElements;
		}

		protected virtual XObject ParameterToXObject(string paramName, object paramValue, Type paramType)
		{
			// Leading underscores are dropped; for example, a parameter named _params is sent as
			// an element named params.
			paramName = paramName.TrimStart('_');
			if (paramValue == null)
				return new XElement(paramName);

			var proxy = RemotingServices.GetRealProxy(paramValue) as BaseProxy;
			if (proxy != null)
				return new XElement(paramName, proxy);

			// string[], List<string>, ...
			if (paramType.IsAssignableTo<IEnumerable<string>>())
			{
				var strings = (IEnumerable<string>)paramValue;
				return new XElement(paramName, strings.Select(s => new XElement("string", s)));
			}
			// An enum goes out as its underlying number, so a member with value 2 becomes "2" and
			// never its name.
			if (paramType.IsEnum)
			{
				return new XElement(paramName,
					Convert.ToInt64(paramValue).ToString("D", CultureInfo.InvariantCulture));
			}

			return new XElement(paramName, paramValue);
		}

		private object InvokeFunction(MethodInfo method, params object[] args)
		{
			var @params = method.GetParameters();
			var parameterElements =
				Enumerable.Range(0, Math.Min(args.Length, @params.Length))
				.Select(i => ParameterToXObject(@params[i].Name, args[i], @params[i].ParameterType));
			var methodAttribute = new XAttribute("method", method.Name);
			var currentElements = parameterElements.Concat(new[] { methodAttribute });

			// The walk also stops at any interface from another assembly, and each local interface
			// on the way needs a base interface, because the first entry is taken by index.
			Type m;
			// Walks up through first base interfaces of local types until reaching the IxroRa
			// namespace; that interface's name becomes the request root element.
			for (m = method.DeclaringType;
				((m != null) && (Assembly.GetExecutingAssembly() == m.Assembly) && (m.Namespace != Constants.IxroRaNamespace));
				m = m.GetInterfaces()[0]) { }

			var element = new XElement(m.Name, CustomRequestElements(currentElements));
			var s = QvClient.Execute(element.ToString());

			var xml = XDocument.Parse(s);

			// A reply whose root name differs from the request root counts as unsupported, and so
			// does a non-void reply with zero or several children.
			if (xml.Root.Name == m.Name)
			{
				if (method.ReturnType != null && method.ReturnType != typeof(void))
				{
					if (xml.Root.Elements().Count() == 1)
					{
						return XmlNodeToObject(method, xml.Root.Elements().FirstOrDefault());
					}
				}
				else
				{
					return null;
				}
			}

			throw new NotImplementedException($"{method.Name} method unsupported");
		}

		public override IMessage Invoke(IMessage msg)
		{
			if (msg is IMethodCallMessage)
			{
				var callMsg = msg as IMethodCallMessage;

				var member = callMsg.MethodBase;

				if (member is MethodInfo)
				{
					var result = (object)null;

					// Setters also land in GetProperty, because ReturnType is typeof(void) for
					// them rather than null.
					var propertyInfo = member.DeclaringType.GetProperties().Where(p => p.GetAccessors().Contains(member)).FirstOrDefault();

					if (propertyInfo != null)
					{
						if ((member as MethodInfo).ReturnType != null)
						{
							result = GetProperty(propertyInfo, callMsg.Args);
						}
					}
					else
					{
						result = InvokeFunction(member as MethodInfo, callMsg.Args);
					}

					return new ReturnMessage(result, null, 0, callMsg.LogicalCallContext, callMsg);
				}
			}

			return null;
		}
	}
}
