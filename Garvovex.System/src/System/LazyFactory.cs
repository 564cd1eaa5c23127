/*
 * Creates Lazy<T> through generic methods so that T is inferred from the factory delegate. Each
 * overload passes its thread-safety option straight to the matching Lazy<T> constructor.
 */
using System.Threading;

namespace System
{
    public static class LazyFactory
    {
        public static Lazy<T> New<T>(Func<T> valueFactory)
        {
            return new Lazy<T>(valueFactory);
        }

        public static Lazy<T> New<T>(Func<T> valueFactory, LazyThreadSafetyMode mode)
        {
            return new Lazy<T>(valueFactory, mode);
        }

        public static Lazy<T> New<T>(Func<T> valueFactory, bool isThreadSafe)
        {
            return new Lazy<T>(valueFactory, isThreadSafe);
        }
    }
}
