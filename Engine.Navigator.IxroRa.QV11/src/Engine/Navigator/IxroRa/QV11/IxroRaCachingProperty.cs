/*
 * Guards the creation of caching properties. Every New overload first rejects a type T that is
 * declared in the same assembly as Global, unless T is a primitive or an enum. Otherwise it passes
 * its delegates unchanged to the CP.New overload with the same parameter list and returns that
 * result. The test reads typeof(T) only, so it fails at creation time, before any get, map, unmap,
 * set or save delegate runs. Its outcome is fixed for each generic instantiation.
 */
using Engine.Navigator.IxroRa.QV11.Exceptions;
using Garvovex;
using Garvovex.IxroRa11;
using CP = Garvovex.CachingProperty;

namespace Engine.Navigator.IxroRa.QV11
{
    /// <summary>
    /// Holds no state, and each overload is an independent static factory. The overloads differ
    /// only in which CP delegate types they accept, so C# overload resolution picks the variant
    /// from the delegates a caller passes.
    /// </summary>
    public static class IxroRaCachingProperty
    {
        public static IReadProperty<T> New<T>(CP.GetFunc<T> get)
        {
            // Worked cases: an enum declared in Global's assembly passes through IsEnum, and a
            // class or non-primitive struct from that assembly throws. A type from any other
            // assembly, such as string, passes because the first operand is false.
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            // Reached only when the check passes. Nothing is wrapped here, so the caller gets
            // exactly what CP.New returns.
            return CP.New(get);
        }
        /// <summary>
        /// Same guard as the read-only overload, placed before delegation so a rejected T never
        /// reaches CP.New even when a setter is supplied.
        /// </summary>
        public static IReadWriteProperty<T> New<T>(CP.GetFunc<T> get, CP.SetAction<T> set)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(get, set);
        }
        public static IReadProperty<TCache, T> New<TCache, T>(CP.GetFunc<TCache> get, CP.MapFunc<TCache, T> map)
        {
            // The check is on the mapped type T, not on TCache. For example, a TCache declared in
            // Global's assembly with T = string is accepted.
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(get, map);
        }
        public static IReadProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map)
        {
            // TContext and TCache are not examined here. Only the mapped result type T decides
            // whether creation is refused.
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, get, map);
        }
        /// <summary>
        /// There is no map step in this overload, so the context reads and writes T directly, and
        /// the guarded type is also the type stored through setInContext.
        /// </summary>
        public static IReadWriteProperty<T> New<TContext, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, T> getFromContext,
            CP.SetInContextAction<TContext, T> setInContext,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, getFromContext, setInContext, saveContext);
        }
        /// <summary>
        /// Overloads from here on pair a map with an unmap and a setter. They share one guard and
        /// differ only in the unmap and set delegate types.
        /// </summary>
        public static IReadWriteProperty<TCache, T> New<TCache, T>(
            CP.GetFunc<TCache> get, CP.MapFunc<TCache, T> map, CP.UnmapFunc<TCache, T> unmap, CP.SetAction<TCache> set)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(get, map, unmap, set);
        }
        /// <summary>
        /// Identical to the previous overload except that it takes UnmapFuncEx2, which selects the
        /// matching CP.New overload.
        /// </summary>
        public static IReadWriteProperty<TCache, T> New<TCache, T>(
            CP.GetFunc<TCache> get, CP.MapFunc<TCache, T> map, CP.UnmapFuncEx2<TCache, T> unmap, CP.SetAction<TCache> set)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(get, map, unmap, set);
        }
        /// <summary>
        /// The context-based read-write overloads below take six delegates in this fixed order and
        /// forward them in the same order. Only the unmap and set delegate types vary between them.
        /// </summary>
        public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map,
            CP.UnmapFunc<TCache, T> unmap,
            CP.SetInContextAction<TContext, TCache> set,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, get, map, unmap, set, saveContext);
        }
        /// <summary>
        /// Takes UnmapFuncEx with the plain SetInContextAction. The guard still checks T alone,
        /// whatever TContext and TCache are.
        /// </summary>
        public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map,
            CP.UnmapFuncEx<TCache, T> unmap,
            CP.SetInContextAction<TContext, TCache> set,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, get, map, unmap, set, saveContext);
        }
        public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map,
            CP.UnmapFuncEx2<TCache, T> unmap,
            CP.SetInContextAction<TContext, TCache> set,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, get, map, unmap, set, saveContext);
        }
        /// <summary>
        /// Takes UnmapFuncEx3. Apart from that delegate type, the body matches the neighbouring
        /// overloads line for line.
        /// </summary>
        public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map,
            CP.UnmapFuncEx3<TCache, T> unmap,
            CP.SetInContextAction<TContext, TCache> set,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, get, map, unmap, set, saveContext);
        }
        /// <summary>
        /// Takes UnmapFuncEx4, the last unmap variant paired with the plain SetInContextAction.
        /// </summary>
        public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map,
            CP.UnmapFuncEx4<TCache, T> unmap,
            CP.SetInContextAction<TContext, TCache> set,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, get, map, unmap, set, saveContext);
        }
        /// <summary>
        /// From here on the setter is SetInContextActionEx, combined with each unmap variant in
        /// turn. The guard and the forwarding are unchanged.
        /// </summary>
        public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map,
            CP.UnmapFunc<TCache, T> unmap,
            CP.SetInContextActionEx<TContext, TCache> set,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, get, map, unmap, set, saveContext);
        }
        public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map,
            CP.UnmapFuncEx<TCache, T> unmap,
            CP.SetInContextActionEx<TContext, TCache> set,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            return CP.New(newContext, get, map, unmap, set, saveContext);
        }
        /// <summary>
        /// Last variant: UnmapFuncEx2 with SetInContextActionEx.
        /// </summary>
        public static IReadWriteProperty<TCache, T> New<TContext, TCache, T>(
            CP.NewContextFunc<TContext> newContext,
            CP.GetFromContextFunc<TContext, TCache> get,
            CP.MapFunc<TCache, T> map,
            CP.UnmapFuncEx2<TCache, T> unmap,
            CP.SetInContextActionEx<TContext, TCache> set,
            CP.SaveContextAction<TContext> saveContext)
        {
            if (typeof(T).Assembly == typeof(Global).Assembly && !(typeof(T).IsPrimitive || typeof(T).IsEnum))
                throw Exceptions.ExceptionManager.CachingPropertyShouldNotCacheIxroRaTypes();
            // As in every overload, the delegates are passed through without being invoked, so any
            // failure inside them surfaces only later, from the returned property.
            return CP.New(newContext, get, map, unmap, set, saveContext);
        }
    }
}
