using System;

namespace Telmerio.NET.Converters
{
    /// <summary>
    /// Hands a value to a function inside a call chain.
    /// </summary>
    internal static class PipeExtension
    {
        public static R Pipe<T, R>(this T value, Func<T, R> func)
            => func(value);
    }
}
