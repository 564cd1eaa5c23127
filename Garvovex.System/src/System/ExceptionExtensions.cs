using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Serialization;
using System.Text;

using JetBrains.Annotations;

namespace System
{
    /// <summary>
    ///     Contains extension methods for working with <see cref="Exception" /> exception types.
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        ///     Contains a concatenated list of stack frames that have been captured by each call to the 'throw action' using the
        ///     <see cref="Throw.Again" /> methods.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods",
                                                         Justification = "Dynamic type is used specifically.")]
        public static class Throw
        {
            /// <summary>
            ///     A "deserializing" constructor for an exception.
            /// </summary>
            [NotNull]
            [ItemNotNull]
            private static readonly ConstructorInfo DeserializingCtor;

            /// <summary>
            ///     A flag indicating whether we need to compare file info when getting stack trace.
            /// </summary>
            private static readonly bool NeedFileInfo;

            /// <summary>
            ///     A reference to the exception for the thread currently being handled.
            /// </summary>
            [ThreadStatic]
            [CanBeNull]
            private static ExceptionDispatchInfo CurrentException;

            /// <summary>
            ///     A reference to a stack of stack frames that have been gathered by queueing in a subset of thrown exceptions.
            /// </summary>
            [ThreadStatic]
            [CanBeNull]
            [ItemNotNull]
            private static StackFrame[] CapturedStackFrames;

            /// <summary>
            ///     A flag indicating whether or not we are handling the first chance exception being thrown.
            /// </summary>
            [ThreadStatic]
            private static bool Handling;

            /// <summary>
            ///     Initializes the <see cref="Throw" /> class.
            /// </summary>
            static Throw()
            {
                // Looks up the protected (SerializationInfo, StreamingContext) constructor of
                // Exception. HandleFirstChanceException invokes it on an existing instance to
                // overwrite that instance's serialized fields in place.
                DeserializingCtor = typeof(Exception)
                    .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance |
                                    BindingFlags.Public, null,
                                    new[]
                                    {
                                        typeof(SerializationInfo),
                                        typeof(StreamingContext)
                                    },
                                    null);
                Handling = false;
                // Throws a NullReferenceException and catches it, so the probe has a real stack
                // trace to compare against.
                try { throw null; }
                catch (Exception testEx)
                {
                    // Detect if file info was returned or not.
                    var traceString = new StackTrace(testEx, true).ToString().TrimEnd();
                    // NeedFileInfo is true only when a StackTrace built with file info prints
                    // exactly like Exception.StackTrace and that text has line numbers. When it is
                    // false, frames are written with native offsets instead.
                    NeedFileInfo = String.Equals(traceString, testEx.StackTrace, StringComparison.Ordinal) &&
                                   testEx.StackTrace.Contains("line");
                }

                AppDomain.CurrentDomain.FirstChanceException += HandleFirstChanceException;
            }

            /// <summary>
            ///     Handles the first chance exception.
            /// </summary>
            /// <param name="sender">An object representing the sender of the event.</param>
            /// <param name="eventArgs">An object representing the arguments of the event.</param>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static void
                HandleFirstChanceException([NotNull] object sender, [NotNull] FirstChanceExceptionEventArgs eventArgs)
            {
                // Guards against handling a nested first chance event while this thread is already
                // inside the handler. The flag is per thread.
                if (Handling) return;

                // New exception
                if (CurrentException == null || !ReferenceEquals(CurrentException.SourceException, eventArgs.Exception))
                {
                    // This is a new exception for the thread. Its frames start a fresh capture:
                    // the exception's own frames, then the caller frames that sit above this
                    // handler.
                    CurrentException = ExceptionDispatchInfo.Capture(eventArgs.Exception);

                    // Skipping two frames leaves out this handler and the runtime frame that
                    // raised the event. The captured list therefore goes on from the throw site to
                    // the outer callers.
                    CapturedStackFrames =
                        (new StackTrace(CurrentException.SourceException, NeedFileInfo).GetFrames() ??
                         new StackFrame[0]).
                            Concat(new StackTrace(2, NeedFileInfo).GetFrames() ?? new StackFrame[0])
                                              .ToArray();

                    // Nothing is rewritten on first sight. Only a later first chance event for the
                    // same instance, which is a rethrow, merges its frames.
                    return;
                }

                // The same instance is being thrown again. Its current trace is compared with the
                // captured frames.
                var stackTrace  = new StackTrace(CurrentException.SourceException, NeedFileInfo);
                var stackFrames = stackTrace.GetFrames() ?? new StackFrame[0];

                // Find matching traces, append any different traces.
                var sameLength = stackFrames.Zip(CapturedStackFrames, (cur, cap) => new
                                                     {
                                                         cur,
                                                         cap
                                                     })
                                            .TakeWhile(f =>
                                                           String.Equals(f.cur.ToString(), f.cap.ToString(),
                                                                         StringComparison.Ordinal))
                                            .Count();
                // Frames are compared by their printed text. The leading run that matches is
                // dropped and the rest is appended. For example, with 3 captured frames and a
                // current trace of 5 whose first 2 match, 3 are appended and the total becomes 6.
                CapturedStackFrames = CapturedStackFrames.Concat(stackFrames.Skip(sameLength)).ToArray();

                // The exception's state is round-tripped through serialization. This is how its
                // stack trace string is replaced without touching private fields directly.
                var formatter = new FormatterConverter();
                var info      = new SerializationInfo(CurrentException.SourceException.GetType(), formatter);
                CurrentException.SourceException.GetObjectData(info, default(StreamingContext));

                var newInfo = new SerializationInfo(CurrentException.SourceException.GetType(), formatter);
                foreach (var entry in info)
                {
                    // Every field except "StackTraceString" is copied unchanged, along with its
                    // declared type.
                    if (!String.Equals(entry.Name, "StackTraceString", StringComparison.Ordinal))
                    {
                        newInfo.AddValue(entry.Name, entry.Value, entry.ObjectType);
                        continue;
                    }

                    var builder = new StringBuilder();

                    // Each frame becomes a one-frame StackTrace so that it prints in the runtime's
                    // usual format.
                    if (NeedFileInfo)
                    {
                        foreach (var frame in CapturedStackFrames)
                            builder.Append(new StackTrace(frame));
                    }
                    else
                    {
                        // Without file info, the native offset is appended to each frame so that
                        // frames stay apart in the text.
                        foreach (var frame in CapturedStackFrames)
                        {
                            builder
                                .AppendFormat("{0}:offset {1}", new StackTrace(frame).ToString().TrimEnd(),
                                              frame.GetNativeOffset())
                                .AppendLine();
                        }
                    }

                    // The trailing newline is trimmed so that the combined trace ends like a
                    // runtime-produced one.
                    newInfo.AddValue(entry.Name, builder.ToString().TrimEnd(), entry.ObjectType);
                }

                // Calls the base constructor again on the live instance. This replaces its fields,
                // including the merged stack trace string, so that references already held see the
                // change.
                DeserializingCtor.Invoke(CurrentException.SourceException, new object[]
                                             {
                                                 newInfo,
                                                 default(StreamingContext)
                                             });
            }

            /// <summary>
            ///     Throws the exception again, automatically adjusting its internal stack trace.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [NotNull]
            public static Exception Again()
            {
                // Throws through ExceptionDispatchInfo, which keeps the existing trace. If nothing
                // was captured on this thread, CurrentException is null and the call fails with
                // NullReferenceException. The return statement below is never reached. It exists
                // so that callers can write "throw Throw.Again()".
                ExceptionDispatchInfo.Capture(CurrentException.SourceException).Throw();

                // ReSharper disable once AssignNullToNotNullAttribute
                return null;
            }

            /// <summary>
            ///     Initializes all internal state. Only required once at the start of a given app session.
            /// </summary>
            public static void Initialize() {}
        }

        /// <summary>
        ///     Contains a concurrent list of factories registered via <see cref="RegisterInnerExceptionEnumerableFactory{TException}" />
        ///     and used when calling <see cref="GetInnerExceptions" />.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        private static readonly ConcurrentDictionary<Type, Func<Exception, IEnumerable<Exception>>> InnerExceptionEnumerableFactories = new ConcurrentDictionary<Type, Func<Exception, IEnumerable<Exception>>>();

        /// <summary>
        ///     Contains a concurrent list of factories registered via <see cref="RegisterExceptionSimplifier{TException}" /> and
        ///     used when calling <see cref="SimplifyException" />.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        private static readonly ConcurrentDictionary<Type, Func<Exception, Exception>> ExceptionSimplifiers = new ConcurrentDictionary<Type, Func<Exception, Exception>>();

        /// <summary>
        ///     A delegate featuring the special 'Exception.PrepForRemoting' method, allowing us to fake throwing an exception
        ///     again without losing stack
        ///     information.
        /// </summary>
        [NotNull]
        private static readonly Func<Exception, Exception> PrepForRemoting;

        /// <summary>
        ///     Initializes the <see cref="ExceptionExtensions" /> class.
        /// </summary>
        static ExceptionExtensions()
        {
            // Setup fake 'prep for remoting' func. We'll call this to make sure we can preserve inner exceptions and ensure hidden AggregateException types are thrown
            // within InnerRethrow.
            PrepForRemoting =
                (Func<Exception, Exception>)
                Delegate.CreateDelegate(typeof(Func<Exception, Exception>),
                                        typeof(Exception).GetMethod("PrepForRemoting",
                                                                    BindingFlags.Instance | BindingFlags.NonPublic));

            // Initialize our threaded 'throw action' routine.
            Throw.Initialize();

            // Add exception enumerable factories.
            RegisterInnerExceptionEnumerableFactory<AggregateException>(
                                                                        e =>
                                                                        {
                                                                            // Receives any exception that was looked up under
                                                                            // the AggregateException key. Anything else yields
                                                                            // an empty sequence instead of throwing.
                                                                            var ae = e as AggregateException;
                                                                            return ae == null
                                                                                       ? Enumerable.Empty<Exception>()
                                                                                       : ae.InnerExceptions;
                                                                        });

            // Do aggregate simplifier.
            RegisterExceptionSimplifier<AggregateException>(e =>
            {
                // The direct cast holds because this simplifier is registered only under the exact
                // AggregateException type.
                var ae = (AggregateException) e;

                // Null entries are dropped, and each inner exception is simplified recursively
                // through the registered simplifiers.
                var exceptions =
                    ae
                        .InnerExceptions
                        .Where(ie => ie != null)
                        .Select(SimplifyException)
                        .ToList();

                // If exceptions differ following simplification, or there's only one exception left wrap things up. Otherwise we will just
                // single flatten if require.
                if (!ae.InnerExceptions.SequenceEqual(exceptions))
                    ae = new AggregateException(ae.Message, exceptions).Flatten();
                else if (ae.InnerExceptions.OfType<AggregateException>().Any())
                    ae = ae.Flatten();

                // When only one inner exception remains, it is returned in place of the wrapper.
                // For example, Aggregate(Aggregate(X)) flattens and then becomes X.
                if (ae.InnerExceptions.Count == 1)
                    return ae.InnerException;

                return ae;
            });
        }

        /// <summary>
        ///     Registers an <see cref="Exception" /> inner exception enumerable factory.
        /// </summary>
        /// <typeparam name="TException">The type of exceptions to register a factory for.</typeparam>
        /// <param name="enumerableFactory">The delegate used to create the enumerable of exceptions for the specified type.</param>
        /// <exception cref="ArgumentException">
        ///     A factory with the specified type, <typeparamref name="TException" />, has already
        ///     been registered.
        /// </exception>
        public static void RegisterInnerExceptionEnumerableFactory<TException>(
            [NotNull] Func<Exception, IEnumerable<Exception>> enumerableFactory)
            where TException : Exception
        {
            // Registration is keyed by exact type, and the first factory registered wins. A second
            // registration for the same type throws instead of replacing the first.
            if (!InnerExceptionEnumerableFactories.TryAdd(typeof(TException), enumerableFactory))
                throw new ArgumentException("Duplicate enumerator already registered", nameof(TException));
        }

        /// <summary>
        ///     Tries to registers an <see cref="Exception" /> simplifier, returning a boolean signifying success.
        /// </summary>
        /// <remarks>
        ///     Use this method if you're specifically trying to catch
        ///     <see cref="InvalidOperationException" />'s or
        ///     things of that nature, ensuring the simplification of don't trample on exceptions they aren't supposed
        ///     to. If in doubt, you should probably just use the <see cref="Exception" /> generic type.
        /// </remarks>
        /// <typeparam name="TException">
        ///     The type of exceptions to register a simplifier for. Use with care. Generally you should
        ///     use the <see cref="Exception" /> type in preference of a specific exception type.
        /// </typeparam>
        /// <param name="exceptionSimplifier">The delegate used to try simplify an exception of the specified type.</param>
        public static bool TryRegisterExceptionSimplifier<TException>(
            [NotNull] Func<Exception, Exception> exceptionSimplifier)
            where TException : Exception
        {
            // The wrapper turns a null result or a thrown exception into the original exception.
            // Because of this, simplification never loses the input.
            return ExceptionSimplifiers
                .TryAdd(
                        typeof(TException),
                        e =>
                        {
                            // The bare catch also swallows failures inside the user's simplifier.
                            try { return exceptionSimplifier(e) ?? e; }
                            catch { return e; }
                        });
        }

        /// <summary>
        ///     Registers an <see cref="Exception" /> simplifier.
        /// </summary>
        /// <remarks>
        ///     Use this method if you're specifically trying to catch
        ///     <see cref="InvalidOperationException" />'s or
        ///     things of that nature, ensuring the simplification of don't trample on exceptions they aren't supposed
        ///     to. If in doubt, you should probably just use the <see cref="Exception" /> generic type.
        /// </remarks>
        /// <typeparam name="TException">
        ///     The type of exceptions to register a simplifier for. Use with care. Generally you should
        ///     use the <see cref="Exception" /> type in preference of a specific exception type.
        /// </typeparam>
        /// <param name="exceptionSimplifier">The delegate used to simplify an exception of the specified type.</param>
        /// <exception cref="ArgumentException">A simplifier with the specified type, <typeparamref name="TException" />, has already been registered.</exception>
        public static void RegisterExceptionSimplifier<TException>(
            [NotNull] Func<Exception, Exception> exceptionSimplifier)
            where TException : Exception
        {
            // Goes through the Try variant, so the simplifier is wrapped in the same way. A
            // duplicate type raises an ArgumentException.
            if (!TryRegisterExceptionSimplifier<TException>(exceptionSimplifier))
                throw new ArgumentException("Duplicate simplifier already registered", nameof(TException));
        }

        /// <summary>
        ///     Returns an enumerable of <see cref="Exception" /> objects that are considered to be inner exceptions.
        /// </summary>
        /// <param name="this">The exception to get inner exceptions for.</param>
        [NotNull]
        [Pure]
        [ItemNotNull]
        private static IEnumerable<Exception> GetInnerExceptions([CanBeNull] this Exception @this)
        {
            // A null input yields an empty sequence, so recursive callers need no null checks.
            if (ReferenceEquals(@this, null)) return Enumerable.Empty<Exception>();

            // Capture AggregateExceptions and shortcut to their InnerExceptions.
            // ReSharper disable once AssignNullToNotNullAttribute
            Func<Exception, IEnumerable<Exception>> factory;
            // The lookup is by exact runtime type, so a subclass of a registered type falls back
            // to the plain InnerException.
            if (InnerExceptionEnumerableFactories.TryGetValue(@this.GetType(), out factory))
                // ReSharper disable once PossibleNullReferenceException
                return factory(@this);

            // Return InnerException as an enumerable.
            if (@this.InnerException == null) return Enumerable.Empty<Exception>();
            // ReSharper disable once AssignNullToNotNullAttribute
            return new[]
                   {
                       @this.InnerException
                   };
        }

        /// <summary>
        ///     Inner rethrows the specified exception.
        /// </summary>
        /// <param name="this">The exception to rethrow inner.</param>
        [NotNull]
        private static Exception InnerRethrow([NotNull] Exception @this)
        {
            // PrepForRemoting marks the exception's current trace as from the server side. The
            // trace is then kept and prefixed when the exception is thrown again.
            return PrepForRemoting(@this);
        }

        /// <summary>
        ///     Rethrows the exception if our instance is non-null. Primarily allowing for throwing of exceptions without
        ///     operating on it directly.
        /// </summary>
        /// <param name="this">
        ///     The exception to throw. This parameter is only referenced if it is a non-null value and
        ///     operated on directly.
        /// </param>
        /// <exception cref="ArgumentNullException">This parameter is null, not exceptions can be thrown with a null reference.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("this:null => stop")]
        [ContractAnnotation("notnull => halt")]
        [NotNull]
        public static Exception
            Rethrow([CanBeNull] this Exception @this)
        {
            // A null argument gives an ArgumentNullException, not a NullReferenceException from
            // the "throw" below.
            if (ReferenceEquals(@this, null))
                throw new ArgumentNullException(nameof(@this));

            // This method always throws. The return type exists so that callers can write "throw
            // ex.Rethrow()" and satisfy flow analysis.
            throw InnerRethrow(@this);
        }

        /// <summary>
        ///     Inner rethrows the inner exception of the specified exception, optionally rethrowing the exception itself
        ///     if the inner exception is null.
        /// </summary>
        /// <param name="this"></param>
        /// <param name="ifInnerExceptionIsNullRethrowThis">
        ///     true to rethrow the exception itself, if the inner exception is null; otherwise <see cref="NullReferenceException" /> is thrown.
        /// </param>
        [NotNull]
        private static Exception
            InnerRethrowInnerException([NotNull] Exception @this,
                                       bool                ifInnerExceptionIsNullRethrowThis)
        {
            // An aggregate is flattened first, so its InnerException is the first leaf and not a
            // nested aggregate.
            var single = ((@this as AggregateException)?.Flatten()) ?? @this;

            // Only the first inner exception is rethrown. Any further inner exceptions of an
            // aggregate are dropped.
            if (single.InnerException != null)
                return InnerRethrow(single.InnerException);
            // A new NullReferenceException is returned here for the caller to throw. It has no
            // message and no link to the original.
            if (!ifInnerExceptionIsNullRethrowThis)
                return new NullReferenceException();
            // With no inner exception and the flag set, the exception itself is rethrown with its
            // trace kept.
            return InnerRethrow(single);
        }

        /// <summary>
        ///     Inner rethrows the inner exception of the specified exception, optionally rethrowing the exception itself
        ///     if the inner exception is null.
        /// </summary>
        /// <param name="this">The exception to rethrow the inner exception of.</param>
        /// <param name="ifInnerExceptionIsNullRethrowThis">
        ///     Whether or not to rethrow the exception itself, if the inner exception is null; otherwise <see cref="NullReferenceException" /> is thrown.
        /// </param>
        /// <exception cref="ArgumentNullException">This parameter is null, not exceptions can be thrown with a null reference.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("this:null => stop")]
        [ContractAnnotation("notnull => halt")]
        public static void
            RethrowInnerException([CanBeNull] this Exception @this, bool ifInnerExceptionIsNullRethrowThis = true)
        {
            // Same contract as Rethrow: a null argument throws ArgumentNullException, and
            // otherwise the method always throws.
            if (ReferenceEquals(@this, null))
                throw new ArgumentNullException(nameof(@this));

            // The returned exception is thrown here. When it is the new NullReferenceException, it
            // gets this call site's trace.
            throw InnerRethrowInnerException(@this, ifInnerExceptionIsNullRethrowThis);
        }

        /// <summary>
        ///     Inner rethrows the inner exceptions of the specified single inner exception (<paramref name="firstException" /> is
        ///     true), or each of the exceptions in the <see cref="System.AggregateException.InnerExceptions" /> list. By default
        ///     the <see cref="Flatten" />
        ///     exception object overload is also called, restructuring the object such that any broken nested 'AggregatException'
        ///     exceptions are reconstructed in full.
        /// </summary>
        /// <param name="this">The object to rethrow the inner exceptions of.</param>
        /// <param name="firstException">
        ///     Whether or not to 'unwrap' the <paramref name="this" /> exception and only rethrow the first
        ///     exception found within the <see cref="System.AggregateException.InnerExceptions" /> list, if present.
        /// </param>
        /// <param name="flatten">Whether or not to make the call to <see cref="Flatten" /> prior to rethrowing any inner exceptions.</param>
        /// <param name="ifInnerExceptionIsNullRethrowThis">
        ///     true to rethrow the exception itself, if the inner exception is null; otherwise
        ///     a <see cref="NullReferenceException" /> is thrown.
        /// </param>
        [NotNull]
        private static Exception
            InnerRethrowInnerException([NotNull] this AggregateException @this,
                                       bool firstException = false,
                                       bool flatten = true,
                                       bool ifInnerExceptionIsNullRethrowThis = true)
        {
            // Flattening before the count check means that nested aggregates count as their
            // leaves. For example, Aggregate(Aggregate(A,B)) has 2 leaves, so the whole aggregate
            // is rethrown.
            var single = flatten ? @this.Flatten() : @this;

            // With zero or one inner exception, or when asked for the first one, that single
            // exception is unwrapped.
            if (firstException || single.InnerExceptions.Count <= 1)
                return InnerRethrowInnerException((Exception)single, ifInnerExceptionIsNullRethrowThis);

            // With two or more inner exceptions, the whole aggregate is rethrown so that none of
            // them are lost.
            return InnerRethrow(single);
        }

        /// <summary>
        ///     Inner rethrows the inner exceptions of the specified single inner exception (<paramref name="firstException" /> is
        ///     <code>true</code>), or each of the exceptions in the <see cref="AggregateException.InnerExceptions" /> list. By
        ///     default
        ///     the <see cref="Flatten" />
        ///     exception object overload is also called, restructuring the object such that any broken nested <see cref="AggregateException" />
        ///     's are reconstructed in full.
        /// </summary>
        /// <param name="this">The object to rethrow the inner exceptions of.</param>
        /// <param name="firstException">
        ///     Whether or not to 'unwrap' the aggregate exception and only rethrow the first exception
        ///     within the list, if present.
        /// </param>
        /// <param name="flatten">Whether or not to make the call to <see cref="AggregateException.Flatten()" /> prior rethrowing any inner exceptions.</param>
        /// <param name="ifInnerExceptionIsNullRethrowThis">
        ///     Whether or not to rethrow the exception itself, if the inner exception is null; otherwise <see cref="NullReferenceException" /> is thrown.
        /// </param>
        /// <exception cref="ArgumentNullException">This parameter is null, not exceptions can be thrown with a null reference.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("this:null => stop")]
        [ContractAnnotation("notnull => halt")]
        [NotNull]
        public static Exception
            RethrowInnerException([CanBeNull] this AggregateException @this,
                                  bool firstException = false,
                                  bool flatten = true,
                                  bool ifInnerExceptionIsNullRethrowThis = true)
        {
            // A null aggregate throws ArgumentNullException. The Exception overload is not used
            // here.
            if (ReferenceEquals(@this, null))
                throw new ArgumentNullException(nameof(@this));

            // Always throws, so the declared return value is never produced.
            throw InnerRethrowInnerException(@this, firstException, flatten, ifInnerExceptionIsNullRethrowThis);
        }

        /// <summary>
        ///     Runs the specified code within a callback that flattens any outgoing <see cref="AggregateException" />'s and auto
        ///     rethrows inner exceptions.
        /// </summary>
        /// <param name="code">The code to run.</param>
        [AssertionMethod]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void
            SimplifyExceptions([NotNull] this Action code)
        {
            // Only AggregateException is intercepted. Any other exception passes through
            // unchanged.
            try { code(); }
            catch (AggregateException e) { throw InnerRethrowInnerException(e, false, true); }
        }

        /// <summary>
        ///     Runs the specified code within a callback that flattens any outgoing <see cref="AggregateException" />'s and auto
        ///     rethrows inner exceptions.
        /// </summary>
        /// <param name="code">The code to run.</param>
        /// <returns>
        ///     T. The delegate result.
        /// </returns>
        [AssertionMethod]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T
            SimplifyExceptions<T>([NotNull] this Func<T> code)
        {
            // Same as the Action overload. A delegate result is returned only when no
            // AggregateException is raised.
            try { return code(); }
            catch (AggregateException e) { throw InnerRethrowInnerException(e, false, true); }
        }

        /// <summary>
        ///     Simplifies the specified exception if it is either an <see cref="AggregateException" /> or a custom simplified type.
        /// </summary>
        /// <param name="this">The exception to simplify.</param>
        /// <returns>The simplified exception.</returns>
        [NotNull]
        [ContractAnnotation("this:null => null")]
        [ContractAnnotation("notnull => notnull")]
        public static Exception SimplifyException([CanBeNull] this Exception @this)
        {
            // Null passes through as null, as the contract annotations state.
            if (ReferenceEquals(@this, null))
                return null;

            // If we haven't registered this exception type for simplification, return it immediately.
            Func<Exception, Exception> simplifier;
            // Types with no registered simplifier are returned as the same instance.
            if (!ExceptionSimplifiers.TryGetValue(@this.GetType(), out simplifier))
                return @this;

            // The simplified result goes through PrepForRemoting, so its current trace is kept if
            // it is thrown later.
            return InnerRethrow(simplifier(@this));
        }

        /// <summary>
        ///     Runs the specified action without throwing any exceptions.
        /// </summary>
        /// <param name="code">The action to run.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void
            SwallowExceptions([NotNull] this Action code)
        {
            // Every exception derived from Exception is discarded.
            try { code(); }
            catch (Exception) {}
        }

        /// <summary>
        ///     Runs the specified action, discarding only exceptions of type <typeparamref name="TException" /> (and of
        ///     types derived from it when <paramref name="includeDerivedTypes" /> is true); any other exception goes on.
        /// </summary>
        /// <param name="code">The action to run.</param>
        /// <param name="includeDerivedTypes">Whether exceptions derived from <typeparamref name="TException" /> are discarded too.</param>
        public static void SwallowExceptions<TException>([NotNull] this Action code, bool includeDerivedTypes)
            where TException : Exception
        {
            try { code(); }
            catch (Exception e) when (includeDerivedTypes ? e is TException : e.GetType() == typeof(TException)) {}
        }

        /// <summary>
        ///     Runs the specified function without throwing any exceptions and capturing the result.
        /// </summary>
        /// <param name="code">The function to run.</param>
        /// <returns>
        ///     T. The delegate result.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CanBeNull]
        public static T SwallowExceptionsAndReturn<T>([NotNull] this Func<T> code)
        {
            // When any exception is thrown, the default of T is returned, which is null for
            // reference types and zero for value types.
            try { return code(); }
            catch (Exception) { return default(T); }
        }

        /// <summary>
        ///     Attempts to rethrow a simplified or otherwise modified exception based on the given exception.
        /// </summary>
        /// <param name="this">The source exception.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool
            TryRethrowSimplifiedException([CanBeNull] this Exception @this)
        {
            // Returns false only for non-aggregate input, including null. For an aggregate it
            // never returns, because it always throws.
            var ae = @this as AggregateException;
            if (ae == null) return false;
            // Uses the defaults: the aggregate is flattened, and a single leaf is unwrapped.
            throw InnerRethrowInnerException(ae, false);
        }

        /// <summary>
        ///     Simplifies the specified exception and throws it.
        /// </summary>
        /// <param name="this">The exception to simplify before throw.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ContractAnnotation("=> halt")]
        [CanBeNull]
        public static Exception RethrowSimplifiedException([NotNull] this Exception @this)
        {
            // Simplification may replace an aggregate with its only inner exception before the
            // rethrow.
            var ae = SimplifyException(@this);
            // Rethrow always throws. A null input makes SimplifyException return null, so Rethrow
            // then throws ArgumentNullException.
            throw ae.Rethrow();
        }

        /// <summary>
        ///     Recursively traverses this instance and all inner exceptions, enumerating any that match the specified generic type
        ///     <typeparamref name="TException" />.
        /// </summary>
        /// <typeparam name="TException">The type to retrieve all inner exceptions for.</typeparam>
        /// <param name="this">The this exception instance to enumerate.</param>
        [NotNull]
        [Pure]
        public static IEnumerable<TException> OfType<TException>(
            [CanBeNull] this Exception @this)
            where TException : Exception
        {
            // A null exception yields nothing.
            var first = ReferenceEquals(@this, null);
            if (first) yield break;

            // The root is yielded before its descendants, so results come in depth-first,
            // pre-order order.
            var thisAsT = @this as TException;
            if (!ReferenceEquals(thisAsT, null))
                yield return thisAsT;

            // Self-references and duplicates are skipped at each level. Descendants reached
            // through more than one path are reported once per subtree. There is no guard against
            // longer cycles.
            foreach (var t in @this.GetInnerExceptions()
                                   .Where(e => !ReferenceEquals(e, @this))
                                   .Distinct()
                                   .SelectMany(OfTypeDistinctInternal<TException>)
                                   .Distinct())
                yield return t;
        }

        /// <summary>
        ///     Builds an error message for the specified exception, optionally prefixed with a custom message.
        /// </summary>
        /// <param name="ex">The exception to get a message for.</param>
        /// <param name="customMessage">An optional custom message prefix.</param>
        /// <param name="includeExceptionDetails">
        ///     Whether or not to use the standard <c>ToString</c> overload (not to be confused
        ///     with the overload with specified arguments).
        /// </param>
        [NotNull]
        [PublicAPI]
        [Pure]
        public static string BuildErrorMessage([CanBeNull] Exception ex,
                                               [CanBeNull] string customMessage = null,
                                               bool includeExceptionDetails = true)
        {
            // With no exception, the result is the custom message, or an empty string when that
            // message is blank.
            if (ex == null) return string.IsNullOrWhiteSpace(customMessage) ? string.Empty : customMessage;
            // A blank custom message means there is no prefix text, only "ERROR: ".
            var sb = string.IsNullOrWhiteSpace(customMessage)
                         ? new StringBuilder("ERROR: ")
                         : new StringBuilder(customMessage + ". ERROR: ");
            // Inner exception messages are always included. includeExceptionDetails only decides
            // whether type and stack text are added.
            sb.Append(ex.ToString(includeExceptionDetails, true));

            return sb.ToString();
        }

        /// <summary>
        ///     Builds an error message for the specified
        ///     <paramref name="ex">exception instance</paramref>, optionally prefixed with a custom message.
        /// </summary>
        /// <param name="ex">The exception to get a message for.</param>
        /// <param name="customMessage">An optional custom message prefix.</param>
        /// <param name="includeExceptionDetails">
        ///     Whether or not to use the standard <c>ToString</c> overload (not to be confused
        ///     with the overload with specified arguments).
        /// </param>
        [NotNull]
        [PublicAPI]
        [Pure]
        public static string GetErrorMessage([NotNull] this Exception ex,
                                             [CanBeNull] string customMessage = null,
                                             bool includeExceptionDetails = true)
        {
            return BuildErrorMessage(ex, customMessage, includeExceptionDetails);
        }

        /// <summary>
        ///     Returns a string representation of the specified exception, optionally including the exception details
        ///     (type and stack trace) or the messages of its inner exceptions.
        /// </summary>
        /// <param name="this">The exception to describe.</param>
        /// <param name="withExceptionDetails">Whether or not to include the exception type and stack trace.</param>
        /// <param name="withInnerExceptions">Whether or not to include the messages of inner exceptions.</param>
        /// <param name="emptyMessageDefault">The text used when an exception message is empty.</param>
        [NotNull]
        [Pure]
        public static string ToString([NotNull] this Exception @this,
                                      bool withExceptionDetails,
                                      bool withInnerExceptions,
                                      [CanBeNull] string emptyMessageDefault = null)
        {
            // A null argument throws explicitly here, since a null this can reach an extension
            // method.
            if (ReferenceEquals(@this, null))
                throw new NullReferenceException();

            // When both flags are the same, the result is either the full standard text or only
            // the message, with no inner exceptions listed.
            if (withExceptionDetails == withInnerExceptions)
            {
                // The standard ToString already includes inner exceptions and traces.
                if (withExceptionDetails)
                    return @this.ToString().TrimEnd();

                // With no default given, the message is returned even when it is blank.
                if (string.IsNullOrWhiteSpace(emptyMessageDefault))
                    return @this.Message.TrimEnd();

                var message = @this.Message;
                return string.IsNullOrWhiteSpace(message) ? emptyMessageDefault : message.TrimEnd();
            }

            var builder = new StringBuilder();
            if (withExceptionDetails)
            {
                // Details mode lists only this exception's type, message and trace. Inner
                // exceptions are left out.
                var typeName = @this.GetType().ToString();
                builder.Append(typeName);

                var message = @this.Message;
                // A message equal to the type name is not repeated.
                if (!string.IsNullOrWhiteSpace(message) && !message.Equals(typeName))
                    builder.Append(": ").Append(message.TrimEnd());

                var stackTrace = @this.StackTrace;
                if (!string.IsNullOrWhiteSpace(stackTrace))
                    builder.AppendLine().Append(stackTrace.TrimEnd());

                return builder.ToString();
            }

            // Inner exceptions come from the registered factories, so an aggregate lists all of
            // its children.
            var innerExceptions = @this.GetInnerExceptions().ToArray();
            // The own message is taken without details, so this exception's blank-message default
            // applies here too.
            var ownMessage      = @this.ToString(false, false, emptyMessageDefault);
            if (innerExceptions.Length == 0)
                return ownMessage;

            builder.Append(ownMessage);
            if (innerExceptions.Length == 1)
            {
                // One child is chained inline, and each further level is added recursively in the
                // same format.
                builder.Append(" ---> ").Append(innerExceptions[0].ToString(false, true, emptyMessageDefault));
            }
            else
            {
                for (var index = 0; index < innerExceptions.Length; index++)
                {
                    // A newline separates entries. It is left out before the first entry when the
                    // own message is blank, so the text does not start with an empty line.
                    if (index != 0 || !string.IsNullOrWhiteSpace(ownMessage))
                        builder.AppendLine();

                    // The index is zero-based, so entries read "#0", "#1" and so on.
                    builder.AppendFormat("---> (Inner Exception #{0}) {1}<---", index,
                                         innerExceptions[index].ToString(false, true, emptyMessageDefault));
                }
            }

            return builder.ToString();
        }

        /// <summary>
        ///     A generator method used to retrieve all instances of a specified generic type
        ///     <typeparamref name="TException" /> from a given <paramref name="this">object instance</paramref>.
        /// </summary>
        /// <typeparam name="TException">The type to retrieve all inner exceptions for.</typeparam>
        /// <param name="this">The this exception instance to enumerate.</param>
        [NotNull]
        private static IEnumerable<TException> OfTypeDistinctInternal<TException>(
            [CanBeNull] Exception @this) where TException : Exception
        {
            // Exists to give a method group for SelectMany, and recurses into the public OfType.
            return @this.OfType<TException>();
        }

        /// <summary>
        ///     Recursively traverses this instance and all inner exceptions, enumerating any that match any of the specified
        ///     <paramref name="exceptionTypes" />.
        /// </summary>
        /// <param name="this">The this exception instance to enumerate.</param>
        /// <param name="exceptionTypes">
        ///     The types of exceptions to filter on. The returned result will only contain exceptions
        ///     of these types. If the this instance does not contain any inner exceptions of these types it will not be returned.
        /// </param>
        [PublicAPI]
        [Pure]
        public static IEnumerable<Exception>
            OfType([CanBeNull] this Exception @this,
                   [NotNull] [ItemNotNull] params Type[] exceptionTypes)
        {
            // A null exception or an empty type list yields nothing. Because of deferred
            // execution, the type check below runs only when enumeration starts.
            if (ReferenceEquals(@this, null) || exceptionTypes == null || exceptionTypes.Length == 0)
                yield break;

            // ToHashSet here is an extension not shown. The set is used for exact-type lookups.
            var set = exceptionTypes.ToHashSet();

            foreach (var t in set)
            {
                // Any type that does not derive from Exception fails the whole enumeration before
                // any item is yielded.
                if (!typeof(Exception).IsAssignableFrom(t))
                    throw new ArgumentException($"{t} does not inherit from {typeof(Exception)}", nameof(exceptionTypes));
            }

            // Matching is by exact runtime type, so subclasses of a listed type are not returned.
            foreach (var ie in @this.OfType<Exception>())
                if (set.Contains(ie.GetType()))
                    yield return ie;
        }

        /// <summary>
        ///     Flattens the specified instance of <see cref="AggregateException" />, returning the single inner exception
        ///     (<paramref name="returnInnerExceptionIfOneOrLess" /> is true and there is a single inner exception), or the full
        ///     aggregate exception itself. If no inner exceptions are present null is returned.
        /// </summary>
        /// <param name="this">This instance of <see cref="AggregateException" /> being operated on.</param>
        /// <param name="returnInnerExceptionIfOneOrLess">
        ///     A boolean indicating whether or not to return the inner exception
        ///     if there are less than two inner exceptions in the outgoing aggregate exception.
        /// </param>
        [PublicAPI]
        [Pure]
        [ContractAnnotation("this:null => null")]
        [ContractAnnotation("returnInnerExceptionIfOneOrLess:true => canbenull")]
        [ContractAnnotation("returnInnerExceptionIfOneOrLess:false => notnull")]
        [CanBeNull]
        public static Exception Flatten([CanBeNull] this AggregateException @this,
                                        bool returnInnerExceptionIfOneOrLess)
        {
            // A null this makes this call throw NullReferenceException, despite the annotation
            // that null yields null.
            var ae = @this.Flatten();
            if (!returnInnerExceptionIfOneOrLess) return ae;
            // With zero inner exceptions, InnerException is null. With exactly one, that exception
            // is returned.
            return ae.InnerExceptions.Count > 1 ? ae : ae.InnerException;
        }

        /// <summary>
        ///     Converts the specified collection of exceptions to an instance of <see cref="AggregateException" />, or null if the
        ///     collection is empty, or a single instance of <see cref="Exception" /> if there's only one item in the collection.
        /// </summary>
        /// <typeparam name="TExceptions">The type of the exeption collection.</typeparam>
        /// <param name="this">This instance of IEnumerable.</param>
        [ContractAnnotation("this:null => null")]
        [CanBeNull]
        [Pure]
        public static Exception ToAggregateExceptionOrDefault<TExceptions>([CanBeNull] this TExceptions @this)
            where TExceptions : IEnumerable<Exception>
        {
            if (ReferenceEquals(@this, null)) return null;

            // Read-only collections are counted directly. Other inputs use ICollection if
            // possible, and otherwise are buffered once so that they are enumerated only one time.
            var   collection = @this as IReadOnlyCollection<Exception>;
            var   wrappers   = collection == null ? @this as ICollection<Exception> ?? @this.ToArray() : null;
            var   enumerable = (IEnumerable<Exception>) collection ?? wrappers;
            // If collection is null, wrappers is always assigned, so the count never comes from a
            // null reference.
            switch (collection?.Count ?? wrappers.Count)
            {
                // An empty input gives null, not an empty aggregate.
                case 0:  return null;
                // A single item is returned unwrapped.
                case 1:  return enumerable.First();
                default: return new AggregateException(enumerable);
            }
        }
    }
}
