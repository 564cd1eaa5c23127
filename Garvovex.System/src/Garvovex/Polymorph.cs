/*
 * Wraps objects in remoting transparent proxies so that one proxy can be cast to, and called
 * through, every type its interceptors can supply. These types include interfaces exposed by
 * values of members marked with ToAttribute. GetPolymorph looks up or creates a Polymorpher (a
 * RealProxy) per object in a weakly held registry. Each Polymorpher owns an InterceptorManager,
 * which asks its interceptors (custom ones first, the default PolymorphInterceptor last) to cast
 * or invoke, and a ComPolymorpher that answers COM queries over a dynamically emitted type. Calls
 * through the proxy arrive as messages and run through delegates compiled per MethodInfo that
 * unwrap proxied arguments and wrap interface or MarshalByRef results; static concurrent caches
 * hold all reflection results, and a background loop prunes registry entries whose objects were
 * collected.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
#pragma warning disable 612

namespace Garvovex
{
	public static class Polymorph
	{
		/// <summary>
		/// Assembly identity given to the dynamic module that holds emitted proxy types;
		/// InitializeModuleBuilder reads the hex text after "PublicKey=" from it to set the
		/// module's public key.
		/// </summary>
		public const string FriendlyAssemblyName = "SolriRex.PolymorphTypes, PublicKey=002400000c800000140100000602000000240000525341310008000001000100613399aff18ef1a2c2514a273a42d9042b72321f1757102df9ebada69923e2738406c21e5b801552ab8d200a65a235e001ac9adc25f2d811eb09496a4c6a59d4619589c69f5baf0c4179a47311d92555cd006acc8b5959f2bd6e10e360c34537a1d266da8085856583c85d81da7f3ec01ed9564c58d93d713cd0172c8e23a10f0239b80c96b07736f5d8b022542a4e74251a5f432824318b3539a5a087f8e53d2f135f9ca47f3bb2e10aff0af0849504fb7cea3ff192dc8de0edad64c68efde34c56d302ad55fd6e80f302d5efcdeae953658d3452561b5f36c542efdbdd9f888538d374cef106acf7d93a4445c3c73cd911f0571aaf3d54da12b11ddec375b3";

		/// <summary>
		/// Marks an instance property or parameterless method whose value the proxy of the
		/// declaring object should expose as the given type; several attributes on one member
		/// expose its value under several types.
		/// </summary>
		[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true, Inherited = true)]
		public class ToAttribute : Attribute
		{
			/// <summary>
			/// Null means the member's own declared type is the exposed type, as resolved by the
			/// GetToTypes overloads.
			/// </summary>
			private readonly Type _interfaceType;

			/// <summary>
			/// True makes the value be computed once per interceptor and cached, and a cast then
			/// returns the same proxy; false makes every cast call the member again and wrap its
			/// value in a proxy of its own.
			/// </summary>
			public bool Aggregate
			{
				get;
				set;
			}

			public ToAttribute(Type interfaceType)
			{
				_interfaceType = interfaceType;
				// Defaults to aggregation, so a plain [To(typeof(IFoo))] adds IFoo to the types
				// the proxy itself answers.
				Aggregate = true;
			}

			/// <summary>
			/// Resolves the exposed type for a property and validates it: indexers are rejected
			/// because the getter is later called with the instance alone, and a non-aggregated
			/// property must be declared as an interface or MarshalByRef type because its value is
			/// handed out through GetPolymorph, which only proxies such objects.
			/// </summary>
			public Type GetToTypes(PropertyInfo propertyInfo)
			{
				var type = propertyInfo.PropertyType;
				var interfaceType = _interfaceType ?? type;

				if (propertyInfo.GetIndexParameters().Length > 0)
				{
					throw new NotSupportedException($"ToAttribute type {interfaceType} has been specified on the unsupported property {propertyInfo}. Property must not have any index parameter.");
				}

				if (!Aggregate && !type.IsInterface && !type.IsAssignableTo<MarshalByRefObject>())
				{
					throw new NotSupportedException($"ToAttribute type {interfaceType} has been specified on the unsupported property {propertyInfo}. Property type must inherit from MarshalByRef or be an interface when not aggregated.");
				}

				return interfaceType;
			}

			/// <summary>
			/// Same rules for a method: it must take no parameters, because it is called like a
			/// getter with the instance only.
			/// </summary>
			private Type GetToTypes(MethodInfo methodInfo)
			{
				var type = methodInfo.ReturnType;
				var interfaceType = _interfaceType ?? type;

				if (methodInfo.GetParameters().Length > 0)
				{
					throw new NotSupportedException($"ToAttribute type {interfaceType} has been specified on the unsupported method {methodInfo}. Method must not have any parameter.");
				}

				if (!Aggregate && !type.IsInterface && !type.IsAssignableTo<MarshalByRefObject>())
				{
					throw new NotSupportedException($"ToAttribute type {interfaceType} has been specified on the unsupported method {methodInfo}. Return type must inherit from MarshalByRef or be an interface when not aggregated.");
				}

				return interfaceType;
			}

			/// <summary>
			/// Cache of ToAttribute entries per type after merging base types; each tuple is
			/// (exposed type, aggregate flag, getter).
			/// </summary>
			private static readonly ConcurrentDictionary<Type, HashSet<Tuple<Type, bool, Func<object, object>>>> PolymorphToTypes = new ConcurrentDictionary<Type, HashSet<Tuple<Type, bool, Func<object, object>>>>();

			/// <summary>
			/// Collects one entry per exposed type from the type's attributed properties and
			/// methods, including non-public ones. Types for which IsPartialGenericTypeDefinition
			/// is true yield an empty set. Two members exposing the same type, for example a
			/// property and a method both marked [To(typeof(IFoo))], throw instead of one being
			/// chosen.
			/// </summary>
			private static HashSet<Tuple<Type, bool, Func<object, object>>> GetSingleTypePolymorphToTypeInfos(Type type)
			{
				if (type.IsPartialGenericTypeDefinition())
				{
					return new HashSet<Tuple<Type, bool, Func<object, object>>>();
				}

				var propertyInfos = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Select(p => new
				{
					Property = p,
					TOs = p.GetCustomAttributes<ToAttribute>(true).ToArray()
				}).Where(mi => mi.TOs.Length > 0).ToArray();

				var methodInfos = type.GetMethods(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Select(m => new
				{
					Method = m,
					Parameters = m.GetParameters(),
					TOs = m.GetCustomAttributes<ToAttribute>(true).ToArray()
				}).Where(mi => mi.TOs.Length > 0).ToArray();

				// Each attribute becomes a (getter, attribute, exposed type) record. A property
				// contributes its get accessor, found even when non-public. Grouping by the
				// exposed type is what detects duplicates.
				var miTosPerIt = propertyInfos.SelectMany(pi => pi.TOs.Select(to => new
				{
					Getter = pi.Property.GetGetMethod(true).CreateDelegate<Func<object, object>>(true),
					To = to,
					IT = to.GetToTypes(pi.Property)
				})).Concat(methodInfos.SelectMany(mi => mi.TOs.Select(to => new
				{
					Getter = mi.Method.CreateDelegate<Func<object, object>>(true),
					To = to,
					IT = to.GetToTypes(mi.Method)
				}))).GroupBy(mito => mito.IT, (interfaceType, mitos) => mitos.ToArray()).ToArray();

				var problemGroup = miTosPerIt.FirstOrDefault(mitos => mitos.Length > 1);

				if (problemGroup != null)
				{
					throw new NotSupportedException($"Interface {problemGroup[0].IT} has been specified more than once.");
				}

				// After the duplicate check each group holds exactly one record, so its first
				// element is the entry.
				return miTosPerIt.Select(mitos => Tuple.Create(mitos[0].IT, mitos[0].To.Aggregate, mitos[0].Getter)).ToHashSet();
			}

			/// <summary>
			/// Merges the type's own entries with those of each type GetAllBaseAndGenericTypes
			/// returns, computed recursively and cached. Grouping keeps the first entry per exposed
			/// type, so the type's own declarations win over inherited ones. Exposed types that are
			/// neither interfaces nor MarshalByRef, or are generic definitions, are dropped.
			/// GetOrAdd may run the factory more than once under contention, but only one result is
			/// stored.
			/// </summary>
			private static HashSet<Tuple<Type, bool, Func<object, object>>> GetPolymorphToTypeInfos(Type type)
			{
				return PolymorphToTypes.GetOrAdd(type, key => GetSingleTypePolymorphToTypeInfos(key).Concat(key
					.GetAllBaseAndGenericTypes()
					.Where(t => !t.IsPartialGenericTypeDefinition())
					.SelectMany(GetPolymorphToTypeInfos))
					.GroupBy(ti => ti.Item1, (ikey, tis) => tis.First())
					.Where(ti => (ti.Item1.IsInterface || ti.Item1.IsMarshalByRef) && !ti.Item1.IsGenericTypeDefinition)
					.ToHashSet());
			}

			/// <summary>
			/// Returns a copy so callers cannot alter the cached set.
			/// </summary>
			public static HashSet<Tuple<Type, bool, Func<object, object>>> GetPolymorphToTypes(Type type)
			{
				return new HashSet<Tuple<Type, bool, Func<object, object>>>(GetPolymorphToTypeInfos(type));
			}
		}

		/// <summary>
		/// MarshalByRefObject together with the types GetAllBaseAndGenericTypes returns for it;
		/// RequirePolymorph consults this so parameters declared as one of these types are wrapped
		/// and unwrapped too.
		/// </summary>
		private static readonly HashSet<Type> MarshalByRefTypes = typeof(MarshalByRefObject).ToEnumerable().Union(typeof(MarshalByRefObject).GetAllBaseAndGenericTypes()).ToHashSet();
		/// <summary>
		/// Registry from target object to its Polymorpher. Both sides are weak: the key lets the
		/// target be collected, and the value lets the Polymorpher go once nothing holds its proxy.
		/// Dead entries stay until CleanExistingPolymorphers removes them.
		/// </summary>
		private static readonly ConcurrentDictionary<PolymorphRef, WeakReference<Polymorpher>> ExistingPolymorphers = new ConcurrentDictionary<PolymorphRef, WeakReference<Polymorpher>>();

		/// <summary>
		/// Starts the self-rescheduling cleanup loop once, when the class is first used.
		/// </summary>
		static Polymorph()
		{
			Task.Factory.StartNew(() =>
			{
				CleanExistingPolymorphers(true);
			});
		}

		/// <summary>
		/// Removes entries whose target object has been collected. Only the key's liveness is
		/// checked, so an entry whose Polymorpher died while its target lives stays and is replaced
		/// by the next GetOrAddExistingPolymorpher. With automatic set, another pass is scheduled
		/// 5000 ms later, forming an endless loop; ReleaseMemory passes false for a single pass.
		/// </summary>
		private static void CleanExistingPolymorphers(bool automatic)
		{
			var prs = ExistingPolymorphers.Select(kv => kv.Key).Where(pr => pr.IsFinalized).ToArray();
			foreach (var pr in prs)
			{
				ExistingPolymorphers.TryRemove(pr, out WeakReference<Polymorpher> ref_);
			}

			if (automatic)
			{
				Task.Delay(5000).ContinueWith((t) =>
				{
					CleanExistingPolymorphers(true);
				});
			}
		}

		/// <summary>
		/// Looks up a live Polymorpher for a plain object without creating one; a missing or
		/// collected entry gives null.
		/// </summary>
		private static Polymorpher GetExistingPolymorpher(object obj)
		{
			// A fresh PolymorphRef matches the stored key when both refer to the same object,
			// since equality compares targets by reference and the hash is the object's own.
			var polyRef = new PolymorphRef(obj);
			if (ExistingPolymorphers.TryGetValue(polyRef, out WeakReference<Polymorpher> polymorpherRef) && polymorpherRef.TryGetTarget(out var polymorpher))
			{
				return polymorpher;
			}
			return null;
		}

		/// <summary>
		/// Returns the object's Polymorpher, creating it when absent or when the stored one was
		/// collected. Custom interceptor definitions only take effect on creation; a caller that
		/// finds an existing Polymorpher gets it with the definitions it was built with.
		/// </summary>
		private static Polymorpher GetOrAddExistingPolymorpher(object obj, InterceptorDefinition[] customInterceptorDefinitions)
		{
			var polyRef = new PolymorphRef(obj);

			if (ExistingPolymorphers.TryGetValue(polyRef, out WeakReference<Polymorpher> polymorpherRef) && polymorpherRef.TryGetTarget(out var polymorpher))
			{
				return polymorpher;
			}

			var spinWait = default(SpinWait);

			// The new Polymorpher is reachable only through the weak reference AddOrUpdate
			// returns, so a collection can empty that reference before TryGetTarget. The loop then
			// calls AddOrUpdate again, whose update branch replaces the dead reference, until a
			// live one is obtained. A live Polymorpher stored meanwhile by another thread is kept
			// and returned.
			while (!ExistingPolymorphers.AddOrUpdate(polyRef, (@ref) => new WeakReference<Polymorpher>(new Polymorpher(obj, customInterceptorDefinitions)), (@ref, cwr) =>
			{
				return cwr.TryGetTarget(out var cPolymorpher) ? cwr : new WeakReference<Polymorpher>(new Polymorpher(obj, customInterceptorDefinitions));
			}).TryGetTarget(out polymorpher))
			{
				spinWait.SpinOnce();
			}

			return polymorpher;
		}

		/// <summary>
		/// RealProxy whose transparent proxy stands for the target object. Casts are answered by
		/// the InterceptorManager through IRemotingTypeInfo, calls arrive in Invoke as messages,
		/// and COM identity is delegated to the paired ComPolymorpher.
		/// </summary>
		private class Polymorpher : RealProxy, IRemotingTypeInfo
		{
			/// <summary>
			/// Setter for RealProxy's private _flags field, used once by the constructor.
			/// </summary>
			private static readonly Action<RealProxy, int> SetFlags = typeof(RealProxy).GetField("_flags", BindingFlags.Instance | BindingFlags.NonPublic).GetSetAction<RealProxy, int>(true);
			/// <summary>
			/// Reads the call type from the runtime's internal message class; Invoke switches on
			/// its low two bits.
			/// </summary>
			private static readonly Func<object, int> GetCallType = Type.GetType("System.Runtime.Remoting.Messaging.Message", throwOnError: true).GetMethod("GetCallType").CreateDelegate<Func<object, int>>(true);
			/// <summary>
			/// Call targets embedded in the expression trees that GetMethodInfoCall compiles.
			/// </summary>
			private static readonly MethodInfo InnerInvokeMethodInfo = ReflectionUtils.GetMedthodInfo<InterceptorManager, object>(null, @this => @this.Invoke(null, null));
			private static readonly MethodInfo GetPolymorphMethodInfo = ((Expression<Func<object>>)(() => Polymorph.GetPolymorph<object>(default(object), default(InterceptorDefinition[])))).GetMedthodInfo();
			private static readonly object[] EmptyArgs = new object[0];
			private static readonly PropertyInfo InterceptorDefinitions = ReflectionUtils.GetPropertyInfo<InterceptorManager, InterceptorDefinition[]>(null, @this => @this.InterceptorDefinitions);
			/// <summary>
			/// One compiled MethodInfoCall per proxied method, shared by all Polymorphers.
			/// </summary>
			private static readonly ConcurrentDictionary<MethodInfo, MethodInfoCall> MethodInfoCalls = new ConcurrentDictionary<MethodInfo, MethodInfoCall>();

			/// <summary>
			/// Compiles, per method, the delegate that carries a proxy call through the
			/// InterceptorManager. It builds dargs from args, unwrapping proxied in and ref
			/// arguments when the signature has such slots. It then calls InterceptorManager.Invoke
			/// with the method and dargs. An interface or MarshalByRef result is wrapped with
			/// GetPolymorph using the manager's definitions, so returned values are proxied the
			/// same way as the target.
			/// </summary>
			private static MethodInfoCall GetMethodInfoCall(MethodInfo methodInfo)
			{
				if (methodInfo == null)
				{
					throw new ArgumentNullException(nameof(methodInfo));
				}

				return MethodInfoCalls.GetOrAdd(methodInfo, key =>
				{
					var pis = key.GetParameters();
					var depolymorphers = Parameters.GetInAndRefParametersDepolymorpher(pis);
					var polymorphers = Parameters.GetOutAndRefParametersPolymorpher(pis);

					var thisParameter = Expression.Parameter(typeof(InterceptorManager), "this");
					var argsParameter = Expression.Parameter(typeof(object[]).MakeByRefType(), "args");
					var interceptorDefinitionsProperty = Expression.Property(thisParameter, InterceptorDefinitions);

					var dargsParameter = Expression.Variable(typeof(object[]), "dargs");

					// Without a depolymorpher, dargs is the very args array, so by-ref values
					// written by the target land in it directly; with one, dargs is a fresh array
					// whose out slots start as null.
					var initDargs = depolymorphers == null
						? Expression.Assign(dargsParameter, argsParameter)
						: Expression.Assign(dargsParameter, Expression.Invoke(Expression.Constant(depolymorphers), argsParameter));

					var innerInvokeCall = Expression.Call(thisParameter, InnerInvokeMethodInfo, Expression.Constant(key), dargsParameter);
					var returnIfRequired = RequirePolymorph(key.ReturnType)
						? Expression.Call(GetPolymorphMethodInfo, innerInvokeCall, interceptorDefinitionsProperty)
						: (Expression)innerInvokeCall;

					// With by-ref parameters, args is replaced in a finally block by the
					// positional array from the polymorpher, which wraps out and ref values read
					// from dargs. Without them, args becomes the shared empty array before the
					// call, so the return message carries no out arguments.
					var call =
						polymorphers != null
						?	Expression.Block(new[] {dargsParameter}, initDargs, Expression.TryFinally(returnIfRequired, Expression.Assign(argsParameter, Expression.Invoke(Expression.Constant(polymorphers), thisParameter, dargsParameter))))
						:	Expression.Block(new[] {dargsParameter}, initDargs, Expression.Assign(argsParameter, Expression.Constant(EmptyArgs)), returnIfRequired)
						;

					var lambda = Expression.Lambda<MethodInfoCall>(call, thisParameter, argsParameter);
					return lambda.Compile();
				});
			}

			/// <summary>
			/// args is passed by reference so the compiled delegate can hand back a different array
			/// holding the outputs.
			/// </summary>
			private delegate object MethodInfoCall(InterceptorManager @this, ref object[] args);

			private readonly object _obj;
			private readonly InterceptorDefinition[] _interceptorDefinitions;
			private readonly InterceptorManager _interceptorManager;
			/// <summary>
			/// Second proxy over a COM-compatible type; GetCOMIUnknown forwards to it.
			/// </summary>
			private readonly ComPolymorpher _aggregated;

			/// <summary>
			/// MarshalByRefObject is only the nominal proxied type; casts to other types are
			/// decided by IRemotingTypeInfo.CanCastTo. The manager is built before the
			/// ComPolymorpher because the latter computes its proxied type from the manager's
			/// aggregated types.
			/// </summary>
			public Polymorpher(object obj, InterceptorDefinition[] interceptorDefinitions = null) : base(typeof(MarshalByRefObject))
			{
				if (obj == null)
				{
					throw new ArgumentNullException(nameof(obj));
				}

				_obj = obj;
				_interceptorDefinitions = interceptorDefinitions;
				_interceptorManager = new InterceptorManager(obj, interceptorDefinitions);
				_aggregated = new ComPolymorpher(this, _interceptorManager);
				SetFlags(this, 1);
			}

			public override IntPtr GetCOMIUnknown(bool fIsMarshalled)
			{
				return _aggregated.GetCOMIUnknown(fIsMarshalled);
			}

			/// <summary>
			/// Runs the compiled delegate for the method on the message's arguments. A thrown
			/// exception is returned inside a ReturnMessage, which the proxy rethrows to the
			/// caller. Otherwise the result and the possibly replaced args array, used as out
			/// arguments, go back in a ReturnMessage, with a count of 0 when args is null.
			/// </summary>
			private ReturnMessage InnerInvoke(IMethodCallMessage callMsg, MethodInfo methodInfo)
			{
				var arguments = callMsg.Args;

				var message = GetMethodInfoCall(methodInfo);

				object result;
				try
				{
					result = message(_interceptorManager, ref arguments);
				}
				catch (Exception exception)
				{
					return new ReturnMessage(exception, callMsg);
				}

				return new ReturnMessage(result, arguments, arguments == null ? 0 : arguments.Length, callMsg.LogicalCallContext, callMsg);
			}

			/// <summary>
			/// Accepts only method-call messages for methods, not constructors. Call type 0 runs
			/// the call inline. Type 1 starts InnerInvoke on a task and returns that task as the
			/// result. Type 2 takes such a task from the first in-argument and blocks on its
			/// Result. Other values throw.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				var callMsg = msg as IMethodCallMessage;

				if (callMsg == null)
				{
					throw new NotSupportedException();
				}

				var methodInfo = callMsg.MethodBase as MethodInfo;

				if (methodInfo == null)
				{
					throw new NotSupportedException();
				}

				var callType = GetCallType(callMsg);

				switch (callType & 3)
				{
					case 0:
						{
							return InnerInvoke(callMsg, methodInfo);
						}

					case 1:
						{
							var task = Task.Factory.StartNew(() => InnerInvoke(callMsg, methodInfo));
							return new ReturnMessage((object)task, null, 0, null, callMsg);
						}

					case 2:
						{
							var task = (Task<ReturnMessage>)callMsg.InArgs[0];
							return task.Result;
						}

					default:
						throw new NotSupportedException();
				}
			}

			/// <summary>
			/// Returns the raw object an interceptor supplies for the type, not wrapped in a proxy;
			/// false when no interceptor succeeds.
			/// </summary>
			public bool TryGetInnerObject(Type type, out object @object)
			{
				return _interceptorManager.CastTo(type, out @object, out bool _);
			}

			/// <summary>
			/// Throws InvalidCastException when no interceptor yields an object of the type;
			/// GetObject relies on this to unwrap arguments.
			/// </summary>
			public object GetInnerObject(Type type)
			{
				object @object;

				if (TryGetInnerObject(type, out @object))
				{
					return @object;
				}

				throw new InvalidCastException();
			}

			public bool TryGetInnerObject<T>(out T @object)
			{
				if (TryGetInnerObject(typeof(T), out var o))
				{
					@object = (T)o;
					return true;
				}

				@object = default(T);
				return false;
			}

			public T GetInnerObject<T>()
			{
				return (T)GetInnerObject(typeof(T));
			}
			/// <summary>
			/// Gives the value a caller should see for a cast. An aggregated type yields the proxy
			/// itself, since that proxy already answers the type. A non-aggregated type yields a
			/// proxy around the separate object obtained from the member.
			/// </summary>
			public bool TryCastTo(Type toType, out object result)
			{
				if (_interceptorManager.CastTo(toType, out var castedObject, out var aggregate))
				{
					result = aggregate ? GetTransparentProxy() : Polymorph.GetPolymorph<object>(castedObject);
					return true;
				}

				result = null;
				return false;
			}

			/// <summary>
			/// Remoting consults this when code casts the transparent proxy; the cast succeeds
			/// whenever some interceptor produces a non-null object for the type.
			/// </summary>
			bool IRemotingTypeInfo.CanCastTo(Type fromType, object o)
			{
				return _interceptorManager.CastTo(fromType, out var obj, out var aggregate);
			}

			/// <summary>
			/// Reports the proxied type's assembly-qualified name; setting a new name is rejected.
			/// </summary>
			string IRemotingTypeInfo.TypeName
			{
				get
				{
					return GetProxiedType().AssemblyQualifiedName;
				}
				set
				{
					throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// RealProxy used for COM interop. Its proxied type comes from MakeComCompatibleType. COM
		/// QueryInterface is answered from the interceptors through SupportsInterface and the
		/// ICustomQueryInterface message, while every other call is forwarded to the owning
		/// Polymorpher.
		/// </summary>
		private class ComPolymorpher : RealProxy, IRemotingTypeInfo
		{
			/// <summary>
			/// The interface method ICustomQueryInterface.GetInterface, captured through an
			/// expression so the implementing method of a proxied type can be found in its
			/// interface map.
			/// </summary>
			private static readonly MethodInfo GetInterfaceMethodInfo = ReflectionUtils.GetMedthodInfo<ICustomQueryInterface, CustomQueryInterfaceResult>(null, (cqi, args) => cqi.GetInterface(ref args.ArgByRef<Guid>().Arg, out args.ArgByRef<IntPtr>().Arg));
			private static readonly ConcurrentDictionary<Type, MethodInfo> GetInterfaceMethodInfos = new ConcurrentDictionary<Type, MethodInfo>();

			/// <summary>
			/// Finds, per type and cached, the method implementing
			/// ICustomQueryInterface.GetInterface, or null when the type does not implement that
			/// interface; HandleSpecialMessages compares incoming calls against it.
			/// </summary>
			private static MethodInfo GetGetInterfaceMethodInfo(Type type)
			{
				return GetInterfaceMethodInfos.GetOrAdd(type, key =>
				{
					if (!typeof(ICustomQueryInterface).IsAssignableFrom(key))
					{
						return null;
					}

					var interfaceMap = key.GetInterfaceMap(typeof(ICustomQueryInterface));
					var index = Array.IndexOf(interfaceMap.InterfaceMethods, GetInterfaceMethodInfo);
					return interfaceMap.TargetMethods[index];
				});
			}

			private readonly Polymorpher _polymorpher;
			private readonly InterceptorManager _interceptorManager;
			private readonly MethodInfo _getInterfaceMethodInfo;

			/// <summary>
			/// Chooses the proxied type from the manager's aggregated types, using the first as the
			/// base. If every other type is among the first's base and generic types, the first
			/// alone suffices. Otherwise ProxyTypes emits an abstract type deriving from the first
			/// that also implements ICustomQueryInterface and the remaining interfaces. Example:
			/// aggregated types [Target, IFoo], where IFoo is not among Target's base and generic
			/// types, give an emitted type over Target with ICustomQueryInterface and IFoo.
			/// </summary>
			private static Type MakeComCompatibleType(InterceptorManager interceptor)
			{
				if (interceptor == null)
				{
					throw new ArgumentNullException(nameof(interceptor));
				}

				var types = interceptor.GetAggregatedTypes();
				var first = types.First();
				var rest = types.Skip(1).ToArray();

				if (!rest.Except(first.GetAllBaseAndGenericTypes()).Any())
				{
					return first;
				}

				return ProxyTypes.GetType(first, new[]
				{
					typeof (ICustomQueryInterface)
				}.Concat(rest));
			}

			/// <summary>
			/// The base constructor needs the type, so it is computed before any field is set;
			/// _getInterfaceMethodInfo stays null when that type does not implement
			/// ICustomQueryInterface.
			/// </summary>
			public ComPolymorpher(Polymorpher polymorpher, InterceptorManager interceptorManager) : base(MakeComCompatibleType(interceptorManager))
			{
				_polymorpher = polymorpher;
				_interceptorManager = interceptorManager;
				_getInterfaceMethodInfo = GetGetInterfaceMethodInfo(GetProxiedType());
			}

			public Polymorpher Polymorpher => _polymorpher;

			/// <summary>
			/// Resolves a COM interface id through the manager's GUID map. The object is then
			/// mapped as in Polymorpher.TryCastTo: the proxy itself for an aggregated type,
			/// otherwise a proxy around the separate object.
			/// </summary>
			private bool TryCastTo(ref Guid iid, out Type type, out object castedObject, out bool aggregate)
			{
				object object_;

				if (_interceptorManager.CastTo(ref iid, out type, out object_, out aggregate))
				{
					castedObject = aggregate ? GetTransparentProxy() : Polymorph.GetPolymorph<object>(object_);
					return true;
				}

				// Outputs are reset because the manager may have set the type before answering
				// false.
				type = null;
				castedObject = null;
				aggregate = false;
				return false;
			}

			/// <summary>
			/// COM asks here for an interface pointer by IID. Known IIDs get a COM interface for
			/// the mapped object under the resolved type; unknown ones fall back to RealProxy's
			/// default answer.
			/// </summary>
			public override IntPtr SupportsInterface(ref Guid iid)
			{
				Type type;
				object castedObject;
				bool aggregate;

				if (!TryCastTo(ref iid, out type, out castedObject, out aggregate))
				{
					return base.SupportsInterface(ref iid);
				}

				return Marshal.GetComInterfaceForObject(aggregate ? GetTransparentProxy() : Polymorph.GetPolymorph<object>(castedObject), type);
			}

			/// <summary>
			/// Special messages are answered here; everything else goes to the Polymorpher, so both
			/// proxies share one call path.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				var returnMessage = HandleSpecialMessages(msg);
				return returnMessage ?? _polymorpher.Invoke(msg);
			}

			/// <summary>
			/// Only a call to the proxied type's GetInterface implementation is special. It answers
			/// NotHandled when the IID maps to an object, so the runtime continues with its default
			/// QueryInterface handling, and Failed otherwise; the returned interface pointer is
			/// always zero. Every other call yields null.
			/// </summary>
			private IMessage HandleSpecialMessages(IMessage msg)
			{
				var methodCallMessage = msg as IMethodCallMessage;

				if (methodCallMessage == null)
				{
					throw new NotSupportedException();
				}

				var methodInfo = methodCallMessage.MethodBase as MethodInfo;

				if (methodInfo == null)
				{
					throw new NotSupportedException();
				}

				if (methodInfo == _getInterfaceMethodInfo)
				{
					var iid = (Guid)methodCallMessage.Args[0];

					Type type;
					object castedObject;
					bool aggregate;

					var castOk = TryCastTo(ref iid, out type, out castedObject, out aggregate);

					return new ReturnMessage(castOk ? CustomQueryInterfaceResult.NotHandled : CustomQueryInterfaceResult.Failed, new object[] { iid, IntPtr.Zero }, 2, methodCallMessage.LogicalCallContext, methodCallMessage);
				}

				return null;
			}

			/// <summary>
			/// Cast checks and the type name come from the Polymorpher, so both proxies agree on
			/// the castable types.
			/// </summary>
			bool IRemotingTypeInfo.CanCastTo(Type fromType, object o)
			{
				return ((IRemotingTypeInfo)_polymorpher).CanCastTo(fromType, o);
			}

			string IRemotingTypeInfo.TypeName
			{
				get
				{
					return ((IRemotingTypeInfo)_polymorpher).TypeName;
				}
				set
				{
					((IRemotingTypeInfo)_polymorpher).TypeName = value;
				}
			}
		}

		/// <summary>
		/// Emits and caches abstract types in one dynamic, run-only assembly; they serve only as
		/// proxied types for ComPolymorpher.
		/// </summary>
		private static class ProxyTypes
		{
			/// <summary>
			/// Created on first use. The dictionaries hold one Lazy per name or per type list, so
			/// concurrent callers share one builder and one created type; type lists compare by
			/// content and order.
			/// </summary>
			private static readonly Lazy<ModuleBuilder> ModuleBuider = LazyFactory.New(InitializeModuleBuilder, true);
			private static readonly ConcurrentDictionary<string, Lazy<TypeBuilder>> TypeBuilders = new ConcurrentDictionary<string, Lazy<TypeBuilder>>(StringComparer.Ordinal);
			private static readonly ConcurrentDictionary<Type[], Lazy<Type>> Types = new ConcurrentDictionary<Type[], Lazy<Type>>(StructuralEqualityComparer<Type[]>.Default);

			/// <summary>
			/// Builds the dynamic module. The public key is parsed from the hex text after
			/// "PublicKey=" in FriendlyAssemblyName, two characters per byte, so a text "ab12"
			/// would give the bytes 0xAB, 0x12.
			/// </summary>
			private static ModuleBuilder InitializeModuleBuilder()
			{
				var assemblyName = new AssemblyName(FriendlyAssemblyName);
				var publicKeyString = FriendlyAssemblyName
					.Split(new[]
					{
						',',
						' '
					})
					.First(s => s.StartsWith("PublicKey"))
					.Split('=')
					.Last();

				var publicKey = Enumerable
					.Range(0, publicKeyString.Length)
					.Where(x => x % 2 == 0)
					.Select(x => Convert.ToByte(publicKeyString.Substring(x, 2), 16))
					.ToArray();

				assemblyName.SetPublicKey(publicKey);

				var domain = AppDomain.CurrentDomain;
				var assemblyBuilder = domain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
				return assemblyBuilder.DefineDynamicModule(assemblyName.Name, false);
			}

			/// <summary>
			/// Returns the TypeBuilder for the requested proxy type. For a nested parent, the local
			/// function calls itself to emit the declaring type as an interface-free container with
			/// the NestedContainer suffix and defines the proxy type nested inside it. A top-level
			/// parent gives a module type named from the parent's assembly name, its full name and
			/// the Polymorpher suffix.
			/// </summary>
			private static TypeBuilder DefineTypeBuilder(ModuleBuilder moduleBuilder, Type parentType, Type[] interfaceTypes)
			{
				// Redeclares every public abstract instance method of the parent and the
				// interfaces with the same name, attributes and signature, and adds constructors
				// that forward to the parent's.
				Action<TypeBuilder> decorateTypeBuilder = (typeBuilder) =>
				{
					var allTypes = new[] { parentType }.Union(interfaceTypes);

					var methods = allTypes
						.SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance))
						.Where(m => m.IsAbstract);

					foreach (var method in methods)
					{
						typeBuilder.DefineMethod(method.Name, method.Attributes, method.CallingConvention, method.ReturnType, method.GetParameters().Select(p => p.ParameterType).ToArray());
					}

					CreatePassThroughConstructors(typeBuilder, parentType);
				};

				Func<Type, Type[], bool, TypeBuilder> defineTypeBuilder = null;

				defineTypeBuilder = (iParentType, iInterfaceTypes, nestedContainer) =>
				{
					var prefix = nestedContainer ? "NestedContainer" : "Polymorpher";
					// Containers implement no interfaces; only the requested proxy type takes
					// them.
					iInterfaceTypes = nestedContainer ? null : iInterfaceTypes;
					iInterfaceTypes = iInterfaceTypes ?? new Type[0];

					if (iParentType.IsNested)
					{
						var containingType = iParentType.DeclaringType;
						var containingTypeBuilder = defineTypeBuilder(containingType, null, true);
						var nestedTypeName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", iParentType.Name, prefix);
						var fullTypeName = string.Format(CultureInfo.InvariantCulture, "{0}+{1}", containingTypeBuilder.FullName, nestedTypeName);

						// The Lazy stored per name ensures a single definition even when GetOrAdd
						// runs its factory twice.
						return TypeBuilders.GetOrAdd(fullTypeName, (key) => LazyFactory.New(() =>
						{
							var typeBuilder = containingTypeBuilder.DefineNestedType(nestedTypeName,
								TypeAttributes.Public | TypeAttributes.NestedPublic | TypeAttributes.Abstract | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit,
								iParentType, iInterfaceTypes);

							decorateTypeBuilder(typeBuilder);
							return typeBuilder;
						}, true)).Value;
					}

					var fullNameWithPrefix = string.Format(CultureInfo.InvariantCulture, "{0}.{1}{2}", iParentType.Assembly.GetName().Name, iParentType.FullName, prefix);

					return TypeBuilders.GetOrAdd(fullNameWithPrefix, key => LazyFactory.New(() =>
					{
						var typeBuilder = moduleBuilder.DefineType(key, TypeAttributes.Abstract | TypeAttributes.AutoClass | TypeAttributes.BeforeFieldInit, iParentType, iInterfaceTypes);
						decorateTypeBuilder(typeBuilder);

						// Containers are completed here; the requested proxy type is completed
						// later by GetType.
						if (nestedContainer)
						{
							typeBuilder.CreateType();
						}

						return typeBuilder;
					}, true)).Value;
				};

				return defineTypeBuilder(parentType, interfaceTypes, false);
			}

			/// <summary>
			/// A null interface sequence means none.
			/// </summary>
			public static Type GetType(Type parentType, IEnumerable<Type> interfaces)
			{
				return GetType(parentType, (interfaces ?? Enumerable.Empty<Type>()).ToArray());
			} 

			/// <summary>
			/// Keeps only distinct non-null interfaces and puts the parent first, the order
			/// DefineTypeBuilder reads back. If emission throws TypeLoadException, the parent type
			/// itself is cached and returned for that list, so the caller proxies only the parent.
			/// </summary>
			public static Type GetType(Type parentType, params Type[] interfaces)
			{
				if (parentType == null)
				{
					throw new ArgumentNullException(nameof(parentType));
				}

				interfaces = (interfaces ?? new Type[0]).Where(t => t != null && t.IsInterface).Distinct().ToArray();
				var all = new[] { parentType }.Concat(interfaces).Distinct().ToArray();

				if (all.Length == 0)
				{
					throw new ArgumentException("types");
				}

				var lazyType = Types.GetOrAdd(all, (key) => LazyFactory.New(() =>
				{
					var moduleBuilder = ModuleBuider.Value;

					try
					{
						var typeBuilder = DefineTypeBuilder(moduleBuilder, key.First(), key.Skip(1).ToArray());

						return typeBuilder.CreateType();
					}
					catch (TypeLoadException)
					{
						return parentType;
					}
				}, true));

				return lazyType.Value;
			}

			/// <summary>
			/// Adds one public constructor per instance constructor of the base, public or not.
			/// Each copy keeps the parameter types, custom modifiers, names, defaults and
			/// attributes, and its body loads this and all arguments and calls the base
			/// constructor. Constructors ending in a params array are skipped.
			/// </summary>
			private static void CreatePassThroughConstructors(TypeBuilder builder, Type baseType)
			{
				foreach (var con in baseType.GetConstructors(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
				{
					var parameters = con.GetParameters();

					if (parameters.Length > 0 && parameters.Last().IsDefined(typeof(ParamArrayAttribute), false))
					{
						continue;
					}

					var paramTypes = parameters.Select(p => p.ParameterType).ToArray();
					var reqModifiers = parameters.Select(p => p.GetRequiredCustomModifiers()).ToArray();
					var optModifiers = parameters.Select(p => p.GetOptionalCustomModifiers()).ToArray();

					var ctor = builder.DefineConstructor(MethodAttributes.Public, con.CallingConvention, paramTypes, reqModifiers, optModifiers);

					for (var i = 0; i < parameters.Length; i++)
					{
						var p = parameters[i];
						// Parameter positions start at 1 because position 0 stands for the return
						// value.
						var param = ctor.DefineParameter(i + 1, p.Attributes, p.Name);

						if ((p.Attributes & ParameterAttributes.HasDefault) != 0)
						{
							param.SetConstant(p.RawDefaultValue);
						}

						foreach (var attrBuilder in BuildCustomAttributes(p.GetCustomAttributesData()))
						{
							param.SetCustomAttribute(attrBuilder);
						}
					}

					foreach (var attrBuilder in BuildCustomAttributes(con.GetCustomAttributesData()))
					{
						ctor.SetCustomAttribute(attrBuilder);
					}

					var il = ctor.GetILGenerator();
					il.Emit(OpCodes.Nop);
					il.Emit(OpCodes.Ldarg_0);

					// Argument 0 is this, so the parameters are loaded from 1 up to their count.
					for (var i = 1; i <= parameters.Length; i++)
					{
						il.Emit(OpCodes.Ldarg, i);
					}

					il.Emit(OpCodes.Call, con);
					il.Emit(OpCodes.Ret);
				}
			}

			/// <summary>
			/// Recreates each attribute from its metadata: constructor arguments in order, and
			/// named arguments split into properties and fields, each paired with its values in the
			/// same order.
			/// </summary>
			private static CustomAttributeBuilder[] BuildCustomAttributes(IEnumerable<CustomAttributeData> customAttributes)
			{
				return customAttributes
					.Select(attribute => new
					{
						Ctor = attribute.Constructor,
						CtorArgs = attribute.ConstructorArguments.Select(a => a.Value).ToArray(),
						Properties =
							attribute.NamedArguments == null
								? new PropertyInfo[0]
								: attribute.NamedArguments.Select(a => a.MemberInfo).OfType<PropertyInfo>().ToArray(),
						PropertyValues =
							attribute.NamedArguments == null
								? new object[0]
								: attribute.NamedArguments.Where(a => a.MemberInfo is PropertyInfo).Select(a => a.TypedValue.Value).ToArray(),
						Fields = attribute.NamedArguments == null
							? new FieldInfo[0]
							: attribute.NamedArguments.Select(a => a.MemberInfo).OfType<FieldInfo>().ToArray(),
						FieldValues =
							attribute.NamedArguments == null
								? new object[0]
								: attribute.NamedArguments.Where(a => a.MemberInfo is FieldInfo).Select(a => a.TypedValue.Value).ToArray()
					})
					.Select(t => new CustomAttributeBuilder(t.Ctor, t.CtorArgs, t.Properties, t.PropertyValues, t.Fields, t.FieldValues))
					.ToArray();
			}
		}

		/// <summary>
		/// Builds and caches compiled delegates that convert argument arrays between proxies and
		/// inner objects. They are keyed by the parameter type list, so methods with equal
		/// signatures share one delegate.
		/// </summary>
		private static class Parameters
		{
			/// <summary>
			/// Targets for the compiled calls: GetObject unwraps a proxy to a parameter type,
			/// GetPolymorph wraps an output.
			/// </summary>
			private static readonly MethodInfo GetObjectMethodInfo =
				((Expression<Func<object>>)
					(() => GetObject(default(object), default(Type)))).
					GetMedthodInfo();

			private static readonly MethodInfo GetPolymorphMethodInfo =
				((Expression<Func<object>>)
					(() => default(object).GetPolymorph<object>(default(InterceptorDefinition[])))).
					GetMedthodInfo();

			private static readonly PropertyInfo InterceptorDefinitions =
				ReflectionUtils.GetPropertyInfo<InterceptorManager, InterceptorDefinition[]>(null,
					@this => @this.InterceptorDefinitions);

			private static readonly ConcurrentDictionary<Type[], Func<object[], object[]>> Depolymorphers = new ConcurrentDictionary<Type[], Func<object[], object[]>>(StructuralEqualityComparer<Type[]>.Default);
			private static readonly ConcurrentDictionary<Type[], Func<InterceptorManager, object[], object[]>> Polymorphers = new ConcurrentDictionary<Type[], Func<InterceptorManager, object[], object[]>>(StructuralEqualityComparer<Type[]>.Default);

			/// <summary>
			/// Returns null when the method has no by-ref parameters, which tells GetMethodInfoCall
			/// to clear args instead.
			/// </summary>
			public static Func<InterceptorManager, object[], object[]> GetOutAndRefParametersPolymorpher(ParameterInfo[] parameterInfos)
			{
				if (parameterInfos == null)
				{
					throw new ArgumentNullException(nameof(parameterInfos));
				}

				// Only by-ref slots keep a type; the values in the other slots are passed back as
				// they stand.
				var outAndRefTypes = parameterInfos.Select(p => p.ParameterType).Select(t => t.IsByRef ? t.GetElementType() : null).ToArray();
				return Polymorphers.GetOrAdd(outAndRefTypes, key =>
				{
					var idx = Array.FindIndex(key, t => t != null);
					if (idx == -1)
					{
						return null;
					}

					var thisParameter = Expression.Parameter(typeof (InterceptorManager), "interceptionManager");
					var argsParameter = Expression.Parameter(typeof(object[]), "args");
					var interceptorDefinitionsProperty = Expression.Property(thisParameter, InterceptorDefinitions);
					// The produced array is positional, one entry per parameter, as the return
					// message expects. For parameters (int a, ref IFoo b, out int c) it has three
					// entries: a unchanged, b wrapped as a proxy and c unchanged.
					var arrayInit =
						Expression.NewArrayInit(
							typeof(object),
							key
								.Select((parameterType, i) => new
								{
									parameterType,
									argsIndex = i
								})
								.Select
								(
									pi => 
									{
										var arrayAccess = Expression.ArrayAccess(argsParameter, Expression.Constant(pi.argsIndex));

										// Only by-ref slots of interface, MarshalByRef or related
										// types are wrapped. The wrap uses the manager's
										// interceptor definitions, so outputs are proxied the same
										// way as the target.
										return
											pi.parameterType != null && RequirePolymorph(pi.parameterType)
											? Expression.Call(GetPolymorphMethodInfo, arrayAccess, interceptorDefinitionsProperty)
											: (Expression)arrayAccess;
									}
								)
						);

					var lambda = Expression.Lambda<Func<InterceptorManager, object[], object[]>>(arrayInit, thisParameter, argsParameter);
					return lambda.Compile();
				});
			}

			/// <summary>
			/// Maps proxied arguments to what the target expects. Out slots stay null since the
			/// target assigns them. In and ref slots whose type needs it go through GetObject,
			/// which unwraps a proxy into the inner object for that type. Returns null when no slot
			/// needs this, so the caller keeps the original array. For (string s, IFoo f, out int
			/// n) the key is [string, IFoo, null], idx is 1, and the result is [args[0],
			/// GetObject(args[1], IFoo), null].
			/// </summary>
			public static Func<object[], object[]> GetInAndRefParametersDepolymorpher(ParameterInfo[] parameterInfos)
			{
				if (parameterInfos == null)
				{
					throw new ArgumentNullException(nameof(parameterInfos));
				}

				var inAndRefTypesWithNulls = parameterInfos.Select(p => p.IsOut ? null : p.ParameterType).Select(t => t == null ? null : t.IsByRef ? t.GetElementType() : t).ToArray();

				return Depolymorphers.GetOrAdd(inAndRefTypesWithNulls, key =>
				{
					var idx = Array.FindIndex(key, t => t != null && RequirePolymorph(t));
					if (idx == -1)
					{
						return null;
					}
					
					var argsParameter = Expression.Parameter(typeof(object[]), "args");
					// Slots before idx need no conversion and are copied, or nulled for out slots.
					// From idx on each slot is checked, and i + idx restores its real position in
					// args.
					var allArgsAccess = key.Take(idx).Select((t, i) => t == null ? (Expression)Expression.Constant(null) : Expression.ArrayAccess(argsParameter, Expression.Constant(i))).Concat(key.Skip(idx).Select
					(
						(t, i) => 
						{
							if(t == null)
							{
								return (Expression)Expression.Constant(null);
							}

							var arrayAccess = Expression.ArrayAccess(argsParameter, Expression.Constant(i + idx));
							
							return
								RequirePolymorph(t)
								? Expression.Call(GetObjectMethodInfo, arrayAccess, Expression.Constant(t))
								: (Expression)arrayAccess;
						}	
					));
					var arrayInit = Expression.NewArrayInit(typeof(object), allArgsAccess);
					var lambda = Expression.Lambda<Func<object[], object[]>>(arrayInit, argsParameter);
					return lambda.Compile();
				});
			}
		}

		/// <summary>
		/// Dictionary key that refers to a target object weakly. The hash is taken at construction
		/// so it stays available after the target is collected, which lets the cleanup loop still
		/// find and remove the entry. Equality compares targets by reference, so objects with an
		/// overridden Equals are still told apart.
		/// </summary>
		private class PolymorphRef
		{
			private readonly WeakReference _wr;
			private readonly int _hashCode;

			public PolymorphRef(object @object)
			{
				_wr = new WeakReference(@object);
				_hashCode = @object.GetHashCode();
			}

			public bool IsFinalized => !_wr.IsAlive;

			public override int GetHashCode()
			{
				return _hashCode;
			}

			public override bool Equals(object obj)
			{
				var rhs = obj as PolymorphRef;
				return rhs != null && ReferenceEquals(rhs._wr.Target, _wr.Target);
			}
		}

		/// <summary>
		/// Tells InterceptorManager how to combine an interceptor's aggregated types with the
		/// earlier ones. Merge adds them and continues. ReturnThis adds them and ignores all later
		/// interceptors. DiscardThis skips them.
		/// </summary>
		public enum MergableResult
		{
			Merge,
			ReturnThis,
			DiscardThis
		}

		/// <summary>
		/// Factory for interceptors; InterceptorManager asks each definition for one interceptor
		/// over the target. The base version gives a plain Interceptor, and Default gives a
		/// PolymorphInterceptor, which every manager places after the custom definitions.
		/// </summary>
		public abstract class InterceptorDefinition
		{
			private static readonly InterceptorDefinition DefaultField = new PolymorphInterceptorDefinition();

			public static InterceptorDefinition Default => DefaultField;

			public virtual Interceptor GetInterceptor(object @object)
			{
				return new Interceptor(@object);
			}
		}

		private sealed class PolymorphInterceptorDefinition : InterceptorDefinition
		{
			public override Interceptor GetInterceptor(object @object)
			{
				return new PolymorphInterceptor(@object);
			}
		}

		/// <summary>
		/// An interceptor's answer: NotHandled lets InterceptorManager ask the next interceptor,
		/// while Success and Failed end the search.
		/// </summary>
		public enum Result
		{
			NotHandled,
			Success,
			Failed
		}

		/// <summary>
		/// Interceptor over one object. It supplies the object's type, and the types
		/// GetAllBaseAndGenericTypes returns for it, as aggregated casts mapping to the object
		/// itself. Subclasses change the castable set through GetAllTypes or override the cast and
		/// invoke steps.
		/// </summary>
		public class Interceptor
		{
			private static readonly ConcurrentDictionary<Type, IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>>> AllTypesPerType = new ConcurrentDictionary<Type, IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>>>();

			/// <summary>
			/// Per-type cache mapping each castable type to (aggregate, getter). Every entry here
			/// is aggregated with a null getter, which CastTo reads as the object itself.
			/// </summary>
			protected static IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>> GetAllTypes(Type type)
			{
				return AllTypesPerType.GetOrAdd(type, key => new ReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>>(key.ToEnumerable().Concat(key.GetAllBaseAndGenericTypes())
						.Where(t => !t.IsPartialGenericTypeDefinition())
						.Select(t => Tuple.Create(t, true, (Func<object, object>)null))
						.GroupBy(t => t.Item1, (type_, ts) => ts.First())
						.ToDictionary(t => t.Item1, t => Tuple.Create(t.Item2, t.Item3))));
			}

			/// <summary>
			/// Values produced by aggregated getters, one per getter for this interceptor, so
			/// repeated casts return the same object.
			/// </summary>
			private readonly ConcurrentDictionary<Func<object, object>, object> _aggregatedObjects = new ConcurrentDictionary<Func<object, object>, object>();
			private static readonly ConcurrentDictionary<MethodInfo, Func<object, object[], object>> MethodInfoInvokes = new ConcurrentDictionary<MethodInfo, Func<object, object[], object>>();

			/// <summary>
			/// Compiles, per method and cached, a delegate that invokes the method on an instance
			/// with an argument array, converting the instance to the declaring type and each
			/// argument to its parameter type. By-ref parameters go through locals: ref ones are
			/// loaded from the array, out ones are not, and all are written back in a finally
			/// block. For M(int a, ref string b, out int c) the body sets b from args[1], calls
			/// M((int)args[0], b, c), then stores b and c into args[1] and args[2]. A void method
			/// yields null.
			/// </summary>
			protected static Func<object, object[], object> GetMethodInvoke(MethodInfo methodInfo)
			{
				return MethodInfoInvokes.GetOrAdd(methodInfo, key =>
				{
					var thisParameter = Expression.Parameter(typeof(object), "this");
					var argsParameter = Expression.Parameter(typeof(object[]), "args");

					var type = key.DeclaringType ?? typeof(object);
					var instanceCast = Expression.Convert(thisParameter, type);

					var pis = key.GetParameters();
					Expression body;

					if (pis.Length > 0)
					{
						var byRefVars = new ParameterExpression[pis.Length];
						var byRefInits = new BinaryExpression[pis.Length];
						var allArgs = new Expression[pis.Length];
						var byRefWriteBacks = new BinaryExpression[pis.Length];
						var byRefCount = 0;
						var allArgCount = 0;
						var index = 0;

						foreach (var pi in pis)
						{
							var argAccess = Expression.ArrayAccess(argsParameter, Expression.Constant(index));

							var t = pi.ParameterType;

							if (t.IsByRef)
							{
								t = t.GetElementType();
								var byRefVar = Expression.Variable(t);
								byRefVars[byRefCount] = byRefVar;

								if (!pi.IsOut)
								{
									byRefInits[allArgCount++] = Expression.Assign(byRefVar, Expression.Convert(argAccess, t));
								}

								byRefWriteBacks[byRefCount++] = Expression.Assign(argAccess, byRefVar);
								allArgs[index++] = byRefVar;
							}
							else
							{
								allArgs[index++] = Expression.Convert(argAccess, t);
							}
						}

						var methodCall = Expression.Call(instanceCast, key, allArgs);

						body = byRefCount == 0 && allArgCount == 0
							? methodCall
							: Expression.Block(byRefVars.Take(byRefCount), byRefInits.Take(allArgCount).ContinueWith<Expression>(Expression.TryFinally(methodCall, Expression.Block(byRefWriteBacks.Take(byRefCount)))));
					}
					else
					{
						body = Expression.Call(instanceCast, key);
					}

					var returnBody =
						methodInfo.ReturnType == typeof (void)
						? (Expression)Expression.Block(body, Expression.Constant(null))
						: Expression.Convert(body, typeof (object));

					var lambda = Expression.Lambda<Func<object, object[], object>>(returnBody, thisParameter, argsParameter);

					return lambda.Compile();
				});
			}

			private readonly object _object;
			/// <summary>
			/// Built on first use from the virtual GetAllTypes, so subclasses decide the castable
			/// set.
			/// </summary>
			private readonly Lazy<IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>>> _castableTypes;
			/// <summary>
			/// The object's runtime type followed by every castable type marked aggregated.
			/// </summary>
			private readonly Lazy<Type[]> _aggregatedTypes;
			/// <summary>
			/// Maps each castable type's GUID to the type for COM lookups; when types share a GUID,
			/// the first one found is kept.
			/// </summary>
			private readonly Lazy<IReadOnlyDictionary<Guid, Type>> _guidToType;

			/// <summary>
			/// Null targets are rejected; the lazy fields defer all reflection until the first
			/// cast.
			/// </summary>
			public Interceptor(object @object)
			{
				if (@object == null)
				{
					throw new ArgumentNullException(nameof(@object));
				}

				_object = @object;

				// The method group binds the virtual GetAllTypes, so a subclass override is used
				// even though the delegate is created in the base constructor.
				_castableTypes = LazyFactory.New(GetAllTypes, true);
				_aggregatedTypes = LazyFactory.New(() => _object.GetType().ToEnumerable().Union(_castableTypes.Value.Where(kv => kv.Value.Item1).Select(kv => kv.Key)).ToArray(), true);
				_guidToType = new Lazy<IReadOnlyDictionary<Guid, Type>>(() => _castableTypes.Value.GroupBy(kv => kv.Key.GUID, (guid, kvs) => new { guid, kv = kvs.First().Key }).ToDictionary(kvi => kvi.guid, kvi => kvi.kv));
			}

			protected virtual IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>> GetAllTypes()
			{
				return GetAllTypes(ObjectType);
			}

			protected object Object => _object;
			protected Type ObjectType => _object.GetType();

			/// <summary>
			/// This interceptor always answers ReturnThis, so interceptors after it add no
			/// aggregated types.
			/// </summary>
			public virtual MergableResult GetAggregatedTypes(out Type[] types)
			{
				types = _aggregatedTypes.Value;
				return MergableResult.ReturnThis;
			}

			/// <summary>
			/// Looks the type up in the castable map. An unknown type gives Failed, not NotHandled,
			/// so this interceptor ends InterceptorManager's search. A null getter yields the
			/// object itself. An aggregated getter's value is cached; when missing, the getter runs
			/// under a lock on its delegate, which is shared by all interceptors over that type. A
			/// non-aggregated getter runs on every cast. A null value gives Failed.
			/// </summary>
			public virtual Result CastTo(Type toType, out object castedObject, out bool aggregate)
			{
				if (_object == null)
				{
					castedObject = null;
					aggregate = false;
					return Result.Failed;
				}

				Tuple<bool, Func<object, object>> tuple;

				if (!_castableTypes.Value.TryGetValue(toType, out tuple))
				{
					castedObject = null;
					aggregate = false;
					return Result.Failed;
				}

				aggregate = tuple.Item1 || tuple.Item2 == null;

				if (aggregate)
				{
					if (tuple.Item2 == null)
					{
						castedObject = _object;
						return castedObject == null ? Result.Failed : Result.Success;
					}

					if (_aggregatedObjects.TryGetValue(tuple.Item2, out castedObject))
					{
						return castedObject == null ? Result.Failed : Result.Success;
					}

					Func<object, object> key = null;
					var lockTaken = false;
					try
					{
						Monitor.Enter(key = tuple.Item2, ref lockTaken);
						return (castedObject = _aggregatedObjects.GetOrAdd(tuple.Item2, key_ => key_(_object))) == null ? Result.Failed : Result.Success;
					}
					finally
					{
						if (lockTaken) Monitor.Exit(key);
					}
				}

				castedObject = tuple.Item2(_object);
				return castedObject == null ? Result.Failed : Result.Success;
			}

			/// <summary>
			/// COM lookup: maps the interface id to a castable type through the GUID map, then
			/// casts as above; an unknown id gives Failed with a null type.
			/// </summary>
			public virtual Result CastTo(ref Guid iid, out Type toType, out object castedObject, out bool aggregate)
			{
				if (_guidToType.Value.TryGetValue(iid, out toType))
				{
					return CastTo(toType, out castedObject, out aggregate);
				}

				castedObject = null;
				aggregate = false;
				return Result.Failed;
			}

			/// <summary>
			/// Override point for how a method is invoked on the casted instance.
			/// </summary>
			protected virtual Func<object, object[], object> BuildInvoke(MethodInfo methodInfo)
			{
				return GetMethodInvoke(methodInfo);
			}

			protected virtual Result CastedInvoke(MethodInfo methodInfo, object instance, object[] arguments, out object result)
			{
				var invoke = BuildInvoke(methodInfo);

				result = invoke(instance, arguments);
				return Result.Success;
			}

			/// <summary>
			/// Casts the target to the method's declaring type first. Interface methods therefore
			/// run on whatever object the interceptor supplies for that interface, which may be a
			/// member's value rather than the target. A failed cast returns its result without
			/// invoking.
			/// </summary>
			public virtual Result Invoke(MethodInfo methodInfo, object[] arguments, out object result, out object methodInstance, out bool aggregate)
			{
				var castToResult = CastTo(methodInfo.DeclaringType, out methodInstance, out aggregate);

				if (castToResult != Result.Success)
				{
					result = null;
					return castToResult;
				}

				return CastedInvoke(methodInfo, methodInstance, arguments, out result);
			}
		}

		/// <summary>
		/// Interceptor that also exposes the types declared with ToAttribute on the object's type
		/// and its base types, each with its attribute's aggregate flag and getter.
		/// </summary>
		public class PolymorphInterceptor : Interceptor
		{
			private static readonly ConcurrentDictionary<Type, IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>>> PolymorphToAndAllTypesPerType = new ConcurrentDictionary<Type, IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>>>();

			/// <summary>
			/// Combines three sources in order: the ToAttribute entries, then the base and generic
			/// types of each exposed type carrying that entry's flag and getter, then the object's
			/// own types from the base class. For example, when GetAllBaseAndGenericTypes returns
			/// IBar for IFoo, [To(typeof(IFoo))] on a property also makes IBar castable through
			/// that same property.
			/// </summary>
			private static IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>> GetPolymorphToAndAllTypes(Type type)
			{
				var types = PolymorphToAndAllTypesPerType.GetOrAdd(type, key => new ReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>>(ToAttribute.GetPolymorphToTypes(key)
					.Concat(ToAttribute.GetPolymorphToTypes(key).SelectMany((tuple) => tuple.Item1.GetAllBaseAndGenericTypes()
						.Where(t => !t.IsPartialGenericTypeDefinition())
						.Select(t => Tuple.Create(t, tuple.Item2, tuple.Item3))))
					.Concat(GetAllTypes(key).Select(kv => Tuple.Create(kv.Key, kv.Value.Item1, kv.Value.Item2)))
					.GroupBy(t => t.Item1, (type_, ts) => ts.First()) // first is the one defined in the ToAttribute
					.ToDictionary(t => t.Item1, t => Tuple.Create(t.Item2, t.Item3))));

				return types;
			}

			public PolymorphInterceptor(object @object) : base(@object)
			{
			}

			protected override IReadOnlyDictionary<Type, Tuple<bool, Func<object, object>>> GetAllTypes()
			{
				return GetPolymorphToAndAllTypes(ObjectType);
			}
		}

		/// <summary>
		/// Holds the interceptors for one target in priority order and asks them in turn for casts
		/// and calls; the first answer other than NotHandled decides.
		/// </summary>
		private class InterceptorManager
		{
			private readonly Interceptor[] _interceptors;
			private readonly Lazy<Type[]> _allPossibleTypes;
			private readonly InterceptorDefinition[] _interceptorDefinitions;

			public InterceptorManager(object @object, IEnumerable<InterceptorDefinition> interceptorDefinitions)
			{
				// Custom definitions come first and Default last. Grouping by definition type
				// keeps the first of each type, so passing Default again, or two definitions of
				// one class, adds nothing.
				_interceptorDefinitions = (interceptorDefinitions ?? Enumerable.Empty<InterceptorDefinition>()).Union(InterceptorDefinition.Default.ToEnumerable()).GroupBy(id => id.GetType(), (t, ids) => ids.First()).ToArray();
				// Interceptors are also deduplicated by their own runtime type.
				_interceptors = _interceptorDefinitions.NotNull(interceptor => interceptor.GetInterceptor(@object)).GroupBy(cast => cast.GetType(), (key, gcast) => gcast.First()).ToArray();

				// Folds each interceptor's aggregated types according to its MergableResult,
				// starting in Merge. Example: interceptors answering Merge {IA}, ReturnThis {T,
				// IT} and Merge {IC} give {IA, T, IT}, because once ReturnThis is reached later
				// interceptors are ignored.
				_allPossibleTypes = LazyFactory.New(() =>
				{
					var aggregate =
						_interceptors
							.Select(ac =>
							{
								Type[] types;
								var result = ac.GetAggregatedTypes(out types);

								return new
								{
									result,
									types
								};
							})
							.Aggregate(new
							{
								result = MergableResult.Merge,
								types = Enumerable.Empty<Type>()
							},
							(aggr, curr) =>
							{
								switch (aggr.result)
								{
									case MergableResult.Merge:
										switch (curr.result)
										{
											case MergableResult.Merge:
												return new
												{
													curr.result,
													types = aggr.types.Concat(curr.types)
												};

											case MergableResult.ReturnThis:
												return new
												{
													curr.result,
													types = aggr.types.Concat(curr.types)
												};

											case MergableResult.DiscardThis:
												return aggr;

											default:
												throw new ArgumentOutOfRangeException();
										}

									case MergableResult.ReturnThis:
										return aggr;

									case MergableResult.DiscardThis:
										throw new InvalidOperationException();

									default:
										throw new ArgumentOutOfRangeException();
								}
							});

					return aggregate.types.Distinct().ToArray();
				}, true);
			}

			/// <summary>
			/// Read by the compiled delegates so outputs are wrapped with the same definitions.
			/// </summary>
			public InterceptorDefinition[] InterceptorDefinitions => _interceptorDefinitions;

			public Type[] GetAggregatedTypes()
			{
				return _allPossibleTypes.Value;
			}

			/// <summary>
			/// A by-ref type from a ref parameter is reduced to its element type first. The answer
			/// is true only for Success with a non-null object.
			/// </summary>
			public bool CastTo(Type toType, out object castedObject, out bool aggregate)
			{
				toType = toType.IsByRef ? toType.GetElementType() : toType;

				foreach (var cast in _interceptors)
				{
					var result = cast.CastTo(toType, out castedObject, out aggregate);

					if (result != Result.NotHandled)
					{
						return result == Result.Success && castedObject != null;
					}
				}

				castedObject = null;
				aggregate = false;
				return false;
			}

			/// <summary>
			/// COM variant: outputs start cleared, the first interceptor that handles the id
			/// decides, and the answer is whether it supplied an object.
			/// </summary>
			public bool CastTo(ref Guid iid, out Type toType, out object castedObject, out bool aggregate)
			{
				toType = null;
				castedObject = null;
				aggregate = false;

				foreach (var cast in _interceptors)
				{
					var result = cast.CastTo(ref iid, out toType, out castedObject, out aggregate);

					if (result != Result.NotHandled)
					{
						return castedObject != null;
					}
				}

				return false;
			}

			/// <summary>
			/// Runs the method through the first interceptor that handles it. Success returns its
			/// result, and Failed throws MissingMethodException. If every interceptor answers
			/// NotHandled, InvalidOperationException is thrown.
			/// </summary>
			public object Invoke(MethodInfo methodInfo, object[] args)
			{
				foreach (var eactCast in _interceptors)
				{
					object result;
					object instance;
					bool aggregate;

					var callById = eactCast.Invoke(methodInfo, args, out result, out instance, out aggregate);

					switch (callById)
					{
						case Result.NotHandled:
							continue;

						case Result.Success:
							return result;

						case Result.Failed:
							throw new MissingMethodException();

						default:
							throw new ArgumentOutOfRangeException();
					}
				}

				throw new InvalidOperationException();
			}
		}

		/// This thing does not take type, only the instance itself
		public static T GetPolymorph<T>(this T @this)
		{
			return @this.GetPolymorph<T>((InterceptorDefinition[]) null);
		}

		/// <summary>
		/// Materializes the sequence so the params overload receives an array or null.
		/// </summary>
		public static T GetPolymorph<T>(this T @this, IEnumerable<InterceptorDefinition> customInterceptorDefinitions)
		{
			return @this.GetPolymorph<T>(customInterceptorDefinitions?.ToArray());
		}

		/// <summary>
		/// Null gives default. An object that already is a proxy, or already has a registered
		/// Polymorpher, gets the Polymorpher's proxy; a ComPolymorpher proxy maps to its owner's
		/// proxy. Otherwise only an interface or MarshalByRef runtime type gets a new proxy, and
		/// any other object is returned unchanged. The cast to T succeeds through CanCastTo
		/// whenever an interceptor supplies T.
		/// </summary>
		public static T GetPolymorph<T>(this T @this, params InterceptorDefinition[] customInterceptorDefinitions)
		{
			if (@this == null)
			{
				return default(T);
			}

			var polymorpher = GetPolymorpher(@this);

			if (polymorpher != null)
			{
				return (T)polymorpher.GetTransparentProxy();
			}

			var type = @this.GetType();

			if (type.IsInterface || type.IsMarshalByRef)
			{
				return (T)GetOrAddExistingPolymorpher(@this, customInterceptorDefinitions).GetTransparentProxy();
			}

			return @this;
		}

		public static T GetPolymorph<T>(this T @this, bool justInterfaces)
		{
			return @this.GetPolymorph(justInterfaces, (InterceptorDefinition[]) null);
		}

		public static T GetPolymorph<T>(this T @this, bool justInterfaces, IEnumerable<InterceptorDefinition> customInterceptorDefinitions)
		{
			return @this.GetPolymorph(justInterfaces, customInterceptorDefinitions?.ToArray());
		}

		public static T GetPolymorph<T>(this T @this, bool justInterfaces, params InterceptorDefinition[] customInterceptorDefinitions)
		{
			if (@this == null)
			{
				return default(T);
			}

			var polymorpher = GetPolymorpher(@this);

			if (polymorpher != null)
			{
				return (T)polymorpher.GetTransparentProxy();
			}

			var type = @this.GetType();

			if (type.IsInterface || type.IsMarshalByRef)
			{
				return (T)GetOrAddExistingPolymorpher(@this, customInterceptorDefinitions).GetTransparentProxy();
			}

			return @this;
		}

		/// <summary>
		/// Finds the Polymorpher behind a value: plain objects through the registry, Polymorpher
		/// proxies directly, and ComPolymorpher proxies through their owner. Other remoting proxies
		/// give null.
		/// </summary>
		private static Polymorpher GetPolymorpher(object @this)
		{
			if (@this == null)
			{
				return null;
			}

			if (!RemotingServices.IsTransparentProxy(@this))
			{
				return GetExistingPolymorpher(@this);
			}

			var realProxy = RemotingServices.GetRealProxy(@this);

			var polymorpher = realProxy as Polymorpher;

			if (polymorpher != null)
			{
				return polymorpher;
			}

			var comPolymorpher = realProxy as ComPolymorpher;

			if (comPolymorpher == null)
			{
				return null;
			}

			return comPolymorpher.Polymorpher;
		}

		/// <summary>
		/// True only for transparent proxies of the two proxy classes; a plain object with a
		/// registered Polymorpher gives false.
		/// </summary>
		public static bool IsPolymorph(this object @this)
		{
			if (@this == null)
			{
				return false;
			}

			if (!RemotingServices.IsTransparentProxy(@this))
			{
				return false;
			}

			var realProxy = RemotingServices.GetRealProxy(@this);
			return realProxy is Polymorpher || realProxy is ComPolymorpher;
		}

		/// <summary>
		/// Casts through the proxy when there is one, giving either the same proxy or a proxy
		/// around a member's value. Without a proxy, or when no interceptor supplies T, it falls
		/// back to a plain as-cast.
		/// </summary>
		public static T As<T>(this object @this) where T : class
		{
			var polymorpher = GetPolymorpher(@this);

			object obj;
			if (polymorpher != null && polymorpher.TryCastTo(typeof(T), out obj))
			{
				return (T)obj;
			}

			return @this as T;
		}

		/// <summary>
		/// Returns the unwrapped inner object that supplies T. For a plain object without a
		/// registered Polymorpher, GetPolymorph runs first, so an interface or MarshalByRef object
		/// gets a Polymorpher registered as a side effect. Other objects fall back to an as-cast.
		/// The result is null when the proxy has no supplier for T.
		/// </summary>
		public static T AsImplementer<T>(this object @this) where T : class
		{
			var polymorpher = GetPolymorpher(@this) ?? GetPolymorpher(@this.GetPolymorph<object>());

			if (polymorpher != null)
			{
				T @object;
				return polymorpher.TryGetInnerObject(out @object) ? @object : (T)null;
			}

			return @this as T;
		}

		/// <summary>
		/// Decides whether a value of this declared type is wrapped on the way out and unwrapped on
		/// the way in; by-ref types are judged by their element type.
		/// </summary>
		private static bool RequirePolymorph(Type type)
		{
			if (type.IsByRef)
			{
				return RequirePolymorph(type.GetElementType());
			}

			return type.IsMarshalByRef || type.IsInterface || MarshalByRefTypes.Contains(type);
		}

		/// <summary>
		/// Unwraps an argument for the target. A proxy, or an object with a registered Polymorpher,
		/// becomes the inner object for the type, and InvalidCastException is thrown if none
		/// exists. Other values pass unchanged.
		/// </summary>
		private static object GetObject(object @this, Type type)
		{
			var polymorpher = GetPolymorpher(@this);

			if (polymorpher != null)
			{
				return polymorpher.GetInnerObject(type);
			}

			return @this;
		}

		/// <summary>
		/// Runs one cleanup pass now instead of waiting for the background loop.
		/// </summary>
		public static void ReleaseMemory()
		{
			CleanExistingPolymorphers(false);
		}

		/// <summary>
		/// Counts registry entries, including those whose objects were collected but not yet
		/// removed.
		/// </summary>
		public static int TrackedPolymorphers => ExistingPolymorphers.Count;
	}
}
