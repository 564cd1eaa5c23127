using System.Threading;

namespace System
{
    /// <summary>
    /// Static Func Factory Extension class
    /// </summary>
    public static class FuncFactory
    {
        /// <summary>
        /// Create a fast Func instance
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="func"></param>
        /// <returns></returns>
        public static Func<TResult> New<TResult>(Func<TResult> func)
        {
            return func;
        }

        /// <summary>
        /// Create a fast Func instance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="func"></param>
        /// <returns></returns>
        public static Func<T, TResult> New<T, TResult>(Func<T, TResult> func)
        {
            return func;
        }

        /// <summary>
        /// Create a fast Func instance
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="func"></param>
        /// <returns></returns>
        public static Func<T1, T2, TResult> New<T1, T2, TResult>(Func<T1, T2, TResult> func)
        {
            return func;
        }

        /// <summary>
        /// Create a Lazily loaded fast Func instance
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Func<TResult> NewLazy<TResult>(Func<Func<TResult>> target)
        {
            // ExecutionAndPublication means the target factory runs at most once, even when the
            // first calls come from several threads at once.
            var lazy = LazyFactory.New(target, LazyThreadSafetyMode.ExecutionAndPublication);

            // Caching the delegate in a closure lets later calls skip the Lazy lookup; if two
            // threads both fill it they write the same value from lazy.Value.
            Func<TResult> func = null;

            return () => (func ?? (func = lazy.Value))();
        }

        /// <summary>
        /// Create a Lazily loaded fast Func instance
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Func<T, TResult> NewLazy<T, TResult>(Func<Func<T, TResult>> target)
        {
            // Same pattern as the parameterless overload: the factory runs once and the inner
            // delegate is cached after the first call.
            var lazy = LazyFactory.New(target, LazyThreadSafetyMode.ExecutionAndPublication);

            Func<T, TResult> func = null;

            return (param) => (func ?? (func = lazy.Value))(param);
        }
    }
}
