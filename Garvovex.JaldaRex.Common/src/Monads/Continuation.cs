/*
 * Wraps a function that takes the rest of a computation and produces the final answer, and adds
 * Select and SelectMany so LINQ query syntax can chain steps. The static Continuation class builds
 * instances from a value, a deferred function or a raw function, and its Compose overloads chain
 * either instances or bare functions the same way.
 */
using System;

namespace Garvovex.JaldaRex.Common.Monads
{
    /// <summary>
    /// This class represents a Continuation Monad for C#
    /// </summary>
    public class Continuation<T, TAnswer>
    {
        public readonly Func<Func<T, TAnswer>, TAnswer> Value;

        public Continuation(Func<Func<T, TAnswer>, TAnswer> func)
        {
            Value = func;
        }

        public TAnswer Run(Func<T, TAnswer> k)
        {
            return Value(k);
        }

        public Continuation<TB, TAnswer> Select<TB>(Func<T, TB> selector)
        {
            // For example, ToContinuation<int, string>(3).Select(x => x + 1).Run(x =>
            // x.ToString()) runs k => k(3) with p => c(p + 1) and yields "4".
            return Continuation.ToContinuation<TB, TAnswer>(c => Value(p => c(selector(p))));
        }

        public Continuation<TB, TAnswer> SelectMany<TB>(Func<T, Continuation<TB, TAnswer>> selector)
        {
            return Continuation.ToContinuation<TB, TAnswer>(c => Value(a => selector(a).Value(c)));
        }

        public Continuation<TC, TAnswer> SelectMany<TB, TC>(Func<T, Continuation<TB, TAnswer>> selector, Func<T, TB, TC> func)
        {
            // Lets a query with two from clauses combine both values without nesting.
            return SelectMany(a => selector(a).Select(b => func(a, b)));
        }
    }

    public static class Continuation
    {
        public static Continuation<T, TAnswer> ToContinuation<T, TAnswer>(T t)
        {
            return ToContinuation<T, TAnswer>(k => k(t));
        }

        public static Continuation<T, TAnswer> ToContinuation<T, TAnswer>(Func<T> func)
        {
            // func is not called here; it is called each time the continuation runs.
            return ToContinuation<T, TAnswer>(k => k(func()));
        }

        public static Continuation<T, TAnswer> ToContinuation<T, TAnswer>(Func<Func<T, TAnswer>, TAnswer> func)
        {
            return new Continuation<T, TAnswer>(func);
        }

        public static Continuation<TB, TAnswer> Compose<TA, TB, TAnswer>(this Continuation<TA, TAnswer> monad, Func<TA, Continuation<TB, TAnswer>> linkingFunc)
        {
            Func<Func<TB, TAnswer>, TAnswer> value = c => monad.Value(x => linkingFunc(x).Value(c));
            return new Continuation<TB, TAnswer>(value);
        }

        public static Func<Func<TB, TAnswer>, TAnswer> Compose<TA, TB, TAnswer>(this Func<Func<TA, TAnswer>, TAnswer> id, Func<TA, Func<Func<TB, TAnswer>, TAnswer>> k)
        {
            return c => id(x => k(x)(c));
        }
    }
}
