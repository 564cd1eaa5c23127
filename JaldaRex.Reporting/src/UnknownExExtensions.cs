/*
 * Answers whether an object supports an interface from the reporting interfaces assembly, and
 * which object implements it, given a generic type, a `Type` or a GUID. There are four routes: a
 * plain `is`/`as` test, an `IUnknownEx` answering by GUID, COM `QueryInterface`, and delegation
 * declared through `SupportsAttribute` on the class and `ImplementsAttribute` on its fields and
 * properties. The public entry points feed two `InnerSupports` overloads: one takes a yes/no
 * predicate, the other a setter callback that records the cast candidate in the caller's local.
 * The overloads share three pieces of static state: a lazily built GUID-to-types map, a per-type
 * cache of is/as delegates, and the set of classes whose `Implements` attributes have passed
 * validation.
 */
namespace JaldaRex.Reporting
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using JaldaRex.Reporting.Interfaces;
    public static class UnknownExExtensions
    {
        /// <summary>
        /// Only interfaces declared in this assembly count as reporting interfaces.
        /// </summary>
        private static readonly Assembly ReportingInterfacesAssembly = typeof(IDataEntity).Assembly;
        /// <summary>
        /// Grouped by GUID, so a GUID shared by several types maps to all of them; the assembly is
        /// scanned once, on first use.
        /// </summary>
        private static readonly Lazy<Dictionary<Guid, Type[]>> ReportingInterfacesTypeGuids = new Lazy<Dictionary<Guid, Type[]>>(() => typeof(IDataEntity).Assembly.GetTypes().GroupBy(t => t.GUID).ToDictionary(g => g.Key, g => g.ToArray()));
        /// <summary>
        /// Classes whose `Implements` attributes passed validation. `HashSet` is not thread-safe,
        /// so every access takes a lock on it.
        /// </summary>
        private static readonly HashSet<Type> CheckedImplements = new HashSet<Type>();
        /// <summary>
        /// One is/as delegate pair per target type, built once through `MakeFuncs&lt;T&gt;` and
        /// shared by the generic and `Type`-based getters.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Tuple<Func<object, bool>, Func<object, object>>> Funcs = new ConcurrentDictionary<Type, Tuple<Func<object, bool>, Func<object, object>>>();
        /// <summary>
        /// The open generic `MakeFuncs`, closed over a runtime `Type` by the non-generic getters.
        /// </summary>
        private static readonly MethodInfo MakeFuncsMethodInfo = typeof(UnknownExExtensions).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).First(m => m.IsGenericMethod && m.Name == nameof(MakeFuncs));
        private static Tuple<Func<object, bool>, Func<object, object>> MakeFuncs<T>() where T : class
        {
            // `Item1` tests `is T`. `Item2` casts with `as T`, giving null when the object is not
            // a `T`.
            return new Tuple<Func<object, bool>, Func<object, object>>(obj => obj is T, obj => obj as T);
        }
        private static Func<object, bool> GetIsFunc(Type isType)
        {
            // Reflection path for a type known only at runtime. `MakeGenericMethod` checks the
            // `class` constraint and throws for a value type.
            return Funcs.GetOrAdd(isType, key => (Tuple<Func<object, bool>, Func<object, object>>)MakeFuncsMethodInfo.MakeGenericMethod(key).Invoke(null, null)).Item1;
        }
        private static Func<object, bool> GetIsFunc<T>() where T : class
        {
            return Funcs.GetOrAdd(typeof(T), key => MakeFuncs<T>()).Item1;
        }

        private static Func<object, object> GetAsFunc(Type isType)
        {
            return Funcs.GetOrAdd(isType, key => (Tuple<Func<object, bool>, Func<object, object>>)MakeFuncsMethodInfo.MakeGenericMethod(key).Invoke(null, null)).Item2;
        }

        private static Func<object, T> GetAsFunc<T>() where T : class
        {
            var asFunc = Funcs.GetOrAdd(typeof(T), key => MakeFuncs<T>()).Item2;
            // The typed cast cannot fail, because the cached delegate returns either a `T` or
            // null.
            return obj => (T)asFunc(obj);
        }

        private static bool IsReportingInterfacesValidType(this Type @this)
        {
            // Null, classes, and interfaces from other assemblies all fail this test.
            return @this != null && @this.IsInterface && @this.Assembly == ReportingInterfacesAssembly;
        }

        /// <summary>
        /// Returns deferred factories; each yields a candidate object that may implement the
        /// requested interface.
        /// </summary>
        private static IEnumerable<Func<object>> CollectPartialCasts(this object @this, Type reportingInterfacesType, bool skipStandardInheritance = false)
        {
            if (@this == null)
            {
                return new Func<object>[0];
            }

            // Plain inheritance answers with the object itself, unless the caller asks to look
            // only at declared delegation.
            if (!skipStandardInheritance && reportingInterfacesType.IsInstanceOfType(@this))
            {
                return new[] { new Func<object>(() => @this) };
            }

            var type = @this.GetType();
            // Deferred query: each `SupportsAttribute` on the class that lists the interface
            // yields whatever object it produces for this instance.
            var supportedByType = from x in type.GetCustomAttributes(typeof(SupportsAttribute)).Cast<SupportsAttribute>() where x.SupportedTypes.Contains(reportingInterfacesType) select new Func<object>(() => x.GetImplementingObject(@this));
            bool check;
            // Only reads the flag here; the class is recorded further down, after both fields and
            // properties have validated.
            lock (CheckedImplements)
            {
                check = !CheckedImplements.Contains(type);
            }

            var fields = type.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SelectMany(f => f.GetCustomAttributes(typeof(ImplementsAttribute), true).Select(ia => new { attribute = (ImplementsAttribute)ia, field = f }));

            if (check)
            {
                // Materialised so that validation and the later query share the same attribute
                // instances. When `check` is false, the query stays lazy.
                fields = fields.ToArray();
                foreach (var x in fields)
                {
                    if (!x.attribute.IsValid(x.field))
                    {
                        // The throw escapes before the class is recorded, so the same validation
                        // runs again on the next call.
                        throw new ArgumentException($"Field {x.field} of type {type} does not support one of the Implements specified");
                    }
                }
            }

            var properties = type.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SelectMany(p => p.GetCustomAttributes(typeof(ImplementsAttribute), true).Select(ia => new { attribute = (ImplementsAttribute)ia, property = p }));
            if (check)
            {
                properties = properties.ToArray();
                foreach (var x in properties)
                {
                    if (!x.attribute.IsValid(x.property))
                    {
                        throw new ArgumentException($"Property {x.property} of type {type} does not support one of the Implements specified");
                    }
                }

                lock (CheckedImplements)
                {
                    CheckedImplements.Add(type);
                }
            }

            // Only fields and properties whose attribute lists the requested interface produce a
            // factory.
            var implementedByFields = from fa in fields where fa.attribute.SupportedTypes.Contains(reportingInterfacesType) select new Func<object>(() => fa.attribute.GetImplementingObject(@this, fa.field));
            var implementedByProperties = from pa in properties where pa.attribute.SupportedTypes.Contains(reportingInterfacesType) select new Func<object>(() => pa.attribute.GetImplementingObject(@this, pa.property));
            // Class-level delegation comes first, then fields, then properties. Callers stop at
            // the first success, so this order decides which object wins.
            return supportedByType.Concat(implementedByFields).Concat(implementedByProperties);
        }

        /// <summary>
        /// Asks the `IUnknownEx` for an implementing object by GUID. Failure records null.
        /// </summary>
        private static bool SupportExx(this IUnknownEx @this, Type reportingInterfacesType, Func<object, object> setImplementingObject)
        {
            if (!@this.SupportExx(reportingInterfacesType.GUID, out object implementingObject))
            {
                setImplementingObject(null);
                return false;
            }
            else
            {
                // When another object is returned, resolution restarts on that object, which may
                // itself be an `IUnknownEx`. When the object returns itself (compared with
                // `Equals`), the setter records it directly.
                return !object.Equals(@this, implementingObject) ? InnerSupports(implementingObject, reportingInterfacesType, setImplementingObject, ignorethisIUnknownEx: false) : setImplementingObject(implementingObject) != null;
            }
        }

        /// <summary>
        /// Predicate overload, trying routes in this order: non-reporting type, own `IUnknownEx`,
        /// COM or `Polymorph` object, then attribute delegation.
        /// </summary>
        private static bool InnerSupports(this object @this, Type type, Func<object, bool> implements, bool ignorethisIUnknownEx)
        {
            if (@this == null)
            {
                return false;
            }

            if (!IsReportingInterfacesValidType(type))
            {
                // For a type outside the reporting assembly only the plain predicate applies.
                return implements(@this);
            }

            if (!ignorethisIUnknownEx)
            {
                if (@this is IUnknownEx e)
                {
                    // An `IUnknownEx` decides for itself by GUID, unless the caller set
                    // `ignorethisIUnknownEx`.
                    return e.SupportEx(type.GUID);
                }
            }

            if (Marshal.IsComObject(@this) || Garvovex.Polymorph.IsPolymorph(@this))
            {
                return implements(@this);
            }

            // Quick reject: if the static scan of the class does not list the type, no attribute
            // factories are run.
            if (!GetImplementedReportingInterfacesTypes(@this.GetType()).Contains(type))
            {
                return false;
            }

            // `skipStandardInheritance` is true, so only declared delegates are collected, not the
            // object itself.
            var collectedPartialCasts = @this.CollectPartialCasts(type, skipStandardInheritance: true).ToArray();
            // Each factory's object is passed to `Y` with a step that collects that object's own
            // partial casts; any resulting `IUnknownEx` answers by GUID, other objects by the
            // predicate. With no factories, the object itself is tested, e.g. a class implementing
            // the interface directly with no attributes.
            return collectedPartialCasts.Length > 0 ? collectedPartialCasts.Any(c => c().Y(obj => obj.CollectPartialCasts(type).Select(ic => ic())).Any(obj => obj is IUnknownEx uex ? uex.SupportEx(type.GUID) : implements(obj))) : implements(@this);
        }

        /// <summary>
        /// Setter overload. The setter receives a candidate, returns its cast (null on failure),
        /// and as a side effect stores that result in the caller's local, so the last call made
        /// decides the value the caller keeps.
        /// </summary>
        private static bool InnerSupports(this object @this, Type type, Func<object, object> setImplementingObject, bool ignorethisIUnknownEx)
        {
            if (@this == null)
            {
                setImplementingObject(null);
                return false;
            }

            if (!IsReportingInterfacesValidType(type))
            {
                return setImplementingObject(@this) != null;
            }

            if (!ignorethisIUnknownEx)
            {
                if (@this is IUnknownEx e)
                {
                    return SupportExx(e, type, setImplementingObject);
                }
            }

            if (Marshal.IsComObject(@this) || Garvovex.Polymorph.IsPolymorph(@this))
            {
                return setImplementingObject(@this) != null;
            }

            if (!GetImplementedReportingInterfacesTypes(@this.GetType()).Contains(type))
            {
                setImplementingObject(null);
                return false;
            }

            var collectedPartialCasts = @this.CollectPartialCasts(type, skipStandardInheritance: true).ToArray();
            // `Any` stops at the first non-null cast, so the setter's last call, and the caller's
            // stored value, belong to the successful candidate.
            return collectedPartialCasts.Length > 0 ? collectedPartialCasts.SelectMany(c => c().Y(obj => obj.CollectPartialCasts(type, skipStandardInheritance: false).Select(ic => ic())).Select(obj =>
            {
                if (obj is IUnknownEx next)
                {
                    object dummy = null;
                    // `dummy` catches the cast made inside the nested `SupportExx`. That call also
                    // records null on failure, which this branch then returns.
                    return SupportExx(next, type, toCast => dummy = setImplementingObject(toCast)) ? dummy : null;
                }
                else
                {
                    return setImplementingObject(obj);
                }
            })).Any(intf => intf != null) : setImplementingObject(@this) != null;
        }

        public static bool UnknownIs<T>(this object @this) where T : class
        {
            return @this.InnerSupports(typeof(T), GetIsFunc<T>(), ignorethisIUnknownEx: false);
        }

        public static bool UnknownIs(this object @this, Type reportingInterfacesType)
        {
            return @this.InnerSupports(reportingInterfacesType, GetIsFunc(reportingInterfacesType), ignorethisIUnknownEx: false);
        }

        /// <summary>
        /// GUIDs of reporting types go through the `Type` overload for each type that shares the
        /// GUID; any GUID else is checked structurally or through COM.
        /// </summary>
        public static bool UnknownIs(this object @this, Guid iid)
        {
            if (@this == null)
            {
                return false;
            }

            var tt = iid.GetReportingTypes();
            if (tt != null)
            {
                return tt.Any(@this.UnknownIs);
            }

            if (!Marshal.IsComObject(@this) && !Garvovex.Polymorph.IsPolymorph(@this))
            {
                // Managed, non-COM objects: compares the GUID against the runtime type, what `Y`
                // yields from its `BaseType` chain, and every implemented interface.
                return @this.GetType().Y(t => t.BaseType.E()).Union(@this.GetType().GetInterfaces()).Any(t => t.GUID == iid);
            }

            var iunknownFromObject = Marshal.GetIUnknownForObject(@this);
            try
            {
                // A nonzero HRESULT means the interface is not supported.
                if (Marshal.QueryInterface(iunknownFromObject, ref iid, out var queriedInterface) != 0)
                {
                    return false;
                }
                else
                {
                    // A successful query adds a reference to the returned pointer; only the yes/no
                    // answer is needed, so it is released at once.
                    Marshal.Release(queriedInterface);
                    return true;
                }
            }
            finally
            {
                // Releases the reference taken by `GetIUnknownForObject`, on both outcomes.
                Marshal.Release(iunknownFromObject);
            }
        }

        public static bool UnknownSupports<T>(this object @this, out T implementingObject) where T : class
        {
            var casted = default(T);
            var asFunc = GetAsFunc<T>();
            var r = @this.InnerSupports(typeof(T), toCast => casted = asFunc(toCast), ignorethisIUnknownEx: false);
            // A false result yields null even if the setter stored a non-null value earlier in the
            // walk.
            implementingObject = r ? casted : null;
            return implementingObject != null;
        }

        public static bool UnknownSupports(this object @this, Type reportingInterfacesType, out object implementingObject)
        {
            object casted = null;
            var asFunc = GetAsFunc(reportingInterfacesType);
            var r = @this.InnerSupports(reportingInterfacesType, toCast => casted = asFunc(toCast), ignorethisIUnknownEx: false);
            return (implementingObject = r ? casted : null) != null;
        }

        public static bool UnknownSupports(this object @this, Guid iid, out object implementingObject)
        {
            if (@this == null)
            {
                implementingObject = null;
                return false;
            }

            var tt = iid.GetReportingTypes();
            if (tt != null)
            {
                object dummy = null;
                // `Any` stops at the first type that succeeds, so `dummy` holds that type's
                // object. If none succeed, each failed attempt has written null.
                var r = tt.Any(t => @this.UnknownSupports(t, out dummy));
                implementingObject = dummy;
                return r;
            }

            var r2 = @this.UnknownIs(iid);
            // Outside the reporting assembly the object itself is the answer when the GUID
            // matches.
            implementingObject = r2 ? @this : null;
            return r2;
        }

        public static T UnknownAs<T>(this object obj) where T : class
        {
            return obj.UnknownSupports<T>(out var casted) ? casted : null;
        }

        public static T UnknownCast<T>(this object obj) where T : class
        {
            // A null input gives null; a non-null object that is not supported throws
            // `InvalidCastException`.
            return obj.UnknownSupports<T>(out var casted) ? casted : obj == null ? (T)null : throw new InvalidCastException();
        }

        public static Type GetReportingType(this Guid iid)
        {
            // When several types share the GUID, the first of that group is returned.
            return iid.GetReportingTypes().N().FirstOrDefault();
        }

        private static IEnumerable<Type> GetReportingTypes(this Guid iid)
        {
            // Gives null, not an empty sequence, so callers can tell an unknown GUID apart from a
            // reporting one.
            return !ReportingInterfacesTypeGuids.Value.TryGetValue(iid, out var tt) ? null : tt;
        }

        /// <summary>
        /// Collects reporting interfaces from the class's own interfaces, from its `Supports`
        /// attributes, and from `Implements` on non-array, reference-typed fields and non-indexed
        /// properties. It then recurses into each interface reached only through attributes, to
        /// pick up that interface's own bases.
        /// </summary>
        public static Type[] GetImplementedReportingInterfacesTypes(this Type implementingType)
        {
            Func<Type, Type[], Type[]> getTypes = null;
            getTypes = (currentType, ignoreTypes) =>
            {
                var thisTypeInterfaces = (currentType.IsInterface ? currentType.E().Union(currentType.GetInterfaces()) : (IEnumerable<Type>)currentType.GetInterfaces()).Where(IsReportingInterfacesValidType).ToArray();
                // Attributes are always read from `implementingType`, so deeper steps see the same
                // types again, and `ignoreTypes` filters them out.
                var supportedTypes = from sa in implementingType.GetCustomAttributes(typeof(SupportsAttribute)).Cast<SupportsAttribute>() from rt in sa.SupportedTypes select rt;
                var implementedTypes = from ia in implementingType.GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Where(f => !f.FieldType.IsArray && (f.FieldType.IsClass || f.FieldType.IsInterface)).SelectMany(f => f.GetCustomAttributes(typeof(ImplementsAttribute))).Union(implementingType.GetProperties(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Where(p => !p.PropertyType.IsArray && (p.PropertyType.IsClass || p.PropertyType.IsInterface) && p.GetIndexParameters().Length == 0).SelectMany(p => p.GetCustomAttributes(typeof(ImplementsAttribute)))).Cast<ImplementsAttribute>() from rt in ia.SupportedTypes select rt;
                var addedTypes = thisTypeInterfaces.Union(supportedTypes).Union(implementedTypes).Where(IsReportingInterfacesValidType).Except(ignoreTypes.N()).ToArray();
                // Growing `ignoreTypes` keeps a type from being added or recursed into twice.
                ignoreTypes = ignoreTypes.Union(addedTypes).ToArray();
                // Example: class C has a field marked `[Implements(IA)]`, where IA : IB. The first
                // pass adds IA; the recursion on IA adds IB, since IA was not among C's own
                // interfaces.
                return addedTypes.Union(addedTypes.Except(thisTypeInterfaces).SelectMany(t => getTypes(t, ignoreTypes))).ToArray();
            };
            return getTypes(implementingType, new Type[0]);
        }

        /// <summary>
        /// Meant to be called from an `IUnknownEx`'s own lookup; passing true keeps that object's
        /// `SupportEx` from being re-entered.
        /// </summary>
        public static bool StandardSupportEx(this IUnknownEx @this, Guid iid)
        {
            if (!ReportingInterfacesTypeGuids.Value.TryGetValue(iid, out var tt))
            {
                // GUIDs outside the reporting assembly are rejected, since only attribute-based
                // resolution is available here.
                throw new NotSupportedException($"This can be used just for types of assembly {typeof(IDataEntity).Assembly.FullName}");
            }

            return tt.Any(t => @this.InnerSupports(t, GetIsFunc(t), true));
        }

        public static bool StandardSupportExx(this IUnknownEx @this, Guid iid, out object implementingObject)
        {
            if (!ReportingInterfacesTypeGuids.Value.TryGetValue(iid, out var tt))
            {
                throw new NotSupportedException($"This can be used just for types of assembly {typeof(IDataEntity).Assembly.FullName}");
            }

            object casted = null;
            var r = tt.Any(t =>
            {
                var asFunc = GetAsFunc(t);
                return @this.InnerSupports(t, toCast => casted = asFunc(toCast), true);
            });
            // `Any` stops at the first success, so `casted` holds that type's cast. The result
            // also requires it to be non-null.
            implementingObject = casted;
            return r && implementingObject != null;
        }
    }
}
