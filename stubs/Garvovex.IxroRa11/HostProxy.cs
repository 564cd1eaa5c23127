// Stands in for the IxroRa host's COM objects: each document, sheet, sheet object, field and
// variable of the stand-in host is a transparent proxy over a plain object of this assembly. A call
// of an interface member runs the object's public member of that name (properties by their get_/set_
// methods); a member the object doesn't have throws NotImplementedException, as no job reaches it.
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Garvovex.IxroRa11
{
    internal abstract class HostObject
    {
        private object _proxy;
        private HostObject _properties;

        /// <summary>The interfaces of the type library that this object answers for.</summary>
        protected abstract Type[] Interfaces { get; }

        public object Proxy => _proxy ?? (_proxy = new HostProxy(this).GetTransparentProxy());

        public static T As<T>(HostObject target) where T : class => (T)target?.Proxy;

        /// <summary>Fills an object's properties when they are first read (all defaults unless the object knows better).</summary>
        protected virtual void FillProperties(HostBag properties) { }

        /// <summary>A value of the type library (properties, layouts, cells): its properties in a dictionary.</summary>
        internal sealed class HostBag : HostObject
        {
            private readonly Type[] _interfaces;
            public readonly System.Collections.Generic.Dictionary<string, object> Values = new System.Collections.Generic.Dictionary<string, object>();

            public HostBag(Type type, params (string Name, object Value)[] values)
            {
                _interfaces = new[] { type };
                foreach (var value in values)
                    Values[value.Name] = value.Value;
            }

            protected override Type[] Interfaces => _interfaces;

            public static T New<T>(params (string Name, object Value)[] values) where T : class => As<T>(new HostBag(typeof(T), values));
        }

        private sealed class HostProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly HostObject _target;

            public HostProxy(HostObject target) : base(target.Interfaces[0])
            {
                _target = target;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
                => fromType == typeof(object) || _target.Interfaces.Any(fromType.IsAssignableFrom);

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var args = call.Args;
                var method = _target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == call.MethodName && m.GetParameters().Length == args.Length);
                if (method == null && _target is HostBag bag && call.MethodName.Length > 4 && call.MethodName[3] == '_')
                {
                    var name = call.MethodName.Substring(4);
                    if (call.MethodName.StartsWith("set_"))
                    {
                        bag.Values[name] = args[0];
                        return new ReturnMessage(null, args, args.Length, call.LogicalCallContext, call);
                    }
                    var type = ((MethodInfo)call.MethodBase).ReturnType;
                    if (!bag.Values.TryGetValue(name, out var value) && type != typeof(void))
                        value = type.IsValueType ? Activator.CreateInstance(type) : type.IsInterface ? bag.Values[name] = new HostBag(type) : type == typeof(string) ? "" : null;
                    return new ReturnMessage(value is HostObject held ? held.Proxy : value, args, args.Length, call.LogicalCallContext, call);
                }
                // An object's properties are kept as they were last set (all defaults at first).
                if (method == null && call.MethodName == "GetProperties" && _target._properties == null)
                    _target.FillProperties((HostBag)(_target._properties = new HostBag(((MethodInfo)call.MethodBase).ReturnType)));
                if (method == null && call.MethodName == "GetProperties")
                    return new ReturnMessage(_target._properties.Proxy, args, args.Length, call.LogicalCallContext, call);
                if (method == null && call.MethodName == "SetProperties")
                {
                    _target._properties = (HostObject)((HostProxy)RemotingServices.GetRealProxy(args[0]))._target;
                    return new ReturnMessage(null, args, args.Length, call.LogicalCallContext, call);
                }
                if (method == null)
                    return new ReturnMessage(new NotImplementedException(call.MethodBase.DeclaringType.Name + "." + call.MethodName), call);
                try
                {
                    var result = method.Invoke(_target, args);
                    return new ReturnMessage(result is HostObject host ? host.Proxy : result, args, args.Length, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
            }
        }
    }
}
