namespace System.Diagnostics
{
    using System.Threading;

    /// <summary>
    /// Provides a set of useful and safe extensions for <see cref="Stopwatch"/> class.
    /// </summary>
    public static class StopwatchExtensions
    {
        /// <summary>
        /// Counts spent ticks of specified code.
        /// </summary>
        /// <typeparam name="T">
        /// Type of the result of the code.
        /// </typeparam>
        /// <param name="ticksVariable">
        /// Variable to store counted ticks.
        /// </param>
        /// <param name="code">
        /// Code to execute.
        /// </param>
        public static T CountTicks<T>(this Stopwatch @this, ref long ticksVariable, Func<T> code)
        {
            // Starting an already running stopwatch has no effect, so nested or repeated calls
            // share one running clock.
            @this.Start();

            // Only the difference around the code is added, so earlier elapsed time on the
            // stopwatch is not counted. For example, 500 before and 800 after adds 300.
            var prev = @this.ElapsedTicks;
            var result = code();
            // If the code throws, nothing is added.
            ticksVariable += @this.ElapsedTicks - prev;

            return result;
        }

        /// <summary>
        /// Counts spent ticks of specified code.
        /// </summary>
        /// <param name="ticksVariable">
        /// Variable to store counted ticks.
        /// </param>
        /// <param name="code">
        /// Code to execute.
        /// </param>
        public static void CountTicks(this Stopwatch @this, ref long ticksVariable, Action code)
        {
            @this.Start();

            var prev = @this.ElapsedTicks;
            code();
            ticksVariable += @this.ElapsedTicks - prev;
        }

        /// <summary>
        /// Counts spent ticks of specified code (Thread-safe).
        /// </summary>
        /// <typeparam name="T">
        /// Type of the result of the code.
        /// </typeparam>
        /// <param name="ticksVariable">
        /// Variable to store counted ticks.
        /// </param>
        /// <param name="code">
        /// Code to execute.
        /// </param>
        public static T InterlockedCountTicks<T>(this Stopwatch @this, ref long ticksVariable, Func<T> code)
        {
            @this.Start();

            var prev = @this.ElapsedTicks;
            var result = code();
            // The addition is atomic, so several threads can add to the same counter. Each
            // thread's difference is read from the one shared stopwatch.
            Interlocked.Add(ref ticksVariable, @this.ElapsedTicks - prev);

            return result;
        }

        /// <summary>
        /// Counts spent ticks of specified code (Thread-safe).
        /// </summary>
        /// <param name="ticksVariable">
        /// Variable to store counted ticks.
        /// </param>
        /// <param name="code">
        /// Code to execute.
        /// </param>
        public static void InterlockedCountTicks(this Stopwatch @this, ref long ticksVariable, Action code)
        {
            @this.Start();

            var prev = @this.ElapsedTicks;
            code();
            Interlocked.Add(ref ticksVariable, @this.ElapsedTicks - prev);
        }
    }
}
