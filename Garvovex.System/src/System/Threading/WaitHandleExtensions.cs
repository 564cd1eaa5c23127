namespace System.Threading
{
    using System.Threading.Tasks;

    /// <summary>
    /// Provides a set of useful and safe extensions for <see cref="WaitHandle"/> class.
    /// </summary>
    public static class WaitHandleExtensions
    {
        /// <summary>
        /// Asynchronously waits for signal on specifed wait handle.
        /// </summary>
        /// <returns>
        /// True if got the signal whereas false if time-out occured.
        /// </returns>
        public static Task WaitAsync(this WaitHandle @this)
            => @this.WaitAsync(Timeout.InfiniteTimeSpan, CancellationToken.None);

        /// <summary>
        /// Asynchronously waits for signal on specifed wait handle.
        /// </summary>
        /// <param name="cancellationToken">
        /// Cancellation token.
        /// </param>
        /// <returns>
        /// True if got the signal whereas false if time-out occured.
        /// </returns>
        public static Task<bool> WaitAsync(this WaitHandle @this, CancellationToken cancellationToken)
            => @this.WaitAsync(Timeout.InfiniteTimeSpan, cancellationToken);

        /// <summary>
        /// Asynchronously waits for signal on specifed wait handle.
        /// </summary>
        /// <param name="millisecondsTimeout">
        /// The number of milliseconds to wait, min -1 for infinite waiting.
        /// </param>
        /// <returns>
        /// True if got the signal whereas false if time-out occured.
        /// </returns>
        public static Task<bool> WaitAsync(this WaitHandle @this, int millisecondsTimeout)
            => @this.WaitAsync(TimeSpan.FromMilliseconds(millisecondsTimeout), CancellationToken.None);

        /// <summary>
        /// Asynchronously waits for signal on specifed wait handle.
        /// </summary>
        /// <param name="millisecondsTimeout">
        /// The number of milliseconds to wait, min -1 for infinite waiting.
        /// </param>
        /// <param name="cancellationToken">
        /// Cancellation token.
        /// </param>
        /// <returns>
        /// True if got the signal whereas false if time-out occured.
        /// </returns>
        public static Task<bool> WaitAsync(this WaitHandle @this, int millisecondsTimeout, CancellationToken cancellationToken)
            => @this.WaitAsync(TimeSpan.FromMilliseconds(millisecondsTimeout), cancellationToken);
        
        /// <summary>
        /// Asynchronously waits for signal on specifed wait handle.
        /// </summary>
        /// <param name="timeout">
        /// The time-out value expresses in <see cref="TimeSpan"/>, min -1 milliseconds for infinite waiting.
        /// </param>
        /// <returns>
        /// True if got the signal whereas false if time-out occured.
        /// </returns>
        public static Task<bool> WaitAsync(this WaitHandle @this, TimeSpan timeout)
            => @this.WaitAsync(timeout, CancellationToken.None);

        /// <summary>
        /// Asynchronously waits for signal on specifed wait handle.
        /// </summary>
        /// <param name="timeout">
        /// The time-out value expresses in <see cref="TimeSpan"/>, min -1 milliseconds for infinite waiting.
        /// </param>
        /// <param name="cancellationToken">
        /// Cancellation token.
        /// </param>
        /// <returns>
        /// True if got the signal whereas false if time-out occured.
        /// </returns>
        public static async Task<bool> WaitAsync(this WaitHandle @this, TimeSpan timeout, CancellationToken cancellationToken)
        {
            // Matches instance-call semantics on null, as in the lock extensions.
            if (@this == null)
            {
                throw new NullReferenceException();
            }

            // Only InfiniteTimeSpan or 0 to int.MaxValue milliseconds is accepted, which is the
            // range RegisterWaitForSingleObject takes.
            if (timeout != Timeout.InfiniteTimeSpan && (timeout < TimeSpan.Zero || timeout.TotalMilliseconds > int.MaxValue))
            {
                throw new ArgumentOutOfRangeException(nameof(timeout));
            }

            // An already cancelled token throws before any wait is registered.
            cancellationToken.ThrowIfCancellationRequested();
            var taskSource = new TaskCompletionSource<bool>();
            // Cancellation completes the task as cancelled, so the await below throws
            // OperationCanceledException. The registration is disposed when the method ends.
            using (cancellationToken.Register(() => taskSource.TrySetCanceled()))
            {
                RegisteredWaitHandle registeredWaitHandle = null;
                WaitOrTimerCallback callback = null;
                var timedout = false;
                // The callback gets true for a timeout, so the task result is inverted: true means
                // the handle was signalled.
                callback = (state, timedoutFlag) => taskSource.TrySetResult(!timedoutFlag);
                // executeOnlyOnce is true, so the callback fires at most once, either on signal or
                // on timeout.
                registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(@this, callback, null, timeout, true);
                try
                {
                    var result = await taskSource.Task;
                    timedout = result;
                    return timedout;
                }
                finally
                {
                    // Unregisters in every outcome, including cancellation, so the thread pool
                    // stops tracking the handle.
                    registeredWaitHandle.Unregister(null);
                }
            }
        }
    }
}
