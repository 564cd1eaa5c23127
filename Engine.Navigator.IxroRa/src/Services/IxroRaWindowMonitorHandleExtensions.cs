/*
 * Runs a piece of code with the monitor handle paused, and calls Resume in finally so monitoring
 * restarts even when the code throws.
 */
using System;

namespace Engine.Navigator.IxroRa.Services
{
    public static class IxroRaWindowMonitorHandleExtensions
    {
        public static void ExecuteUnmonitored(this IIxroRaWindowMonitorHandle @this, Action code)
        {
            // The Action overload wraps the code in a Func that returns null, so both overloads
            // share one pause and resume path.
            @this.ExecuteUnmonitored(() =>
                                     {
                                         code();
                                         return (object)null;
                                     });
        }

        /// <summary>
        /// Pause is called before the try block, so if Pause itself throws, Resume is not called.
        /// </summary>
        public static T ExecuteUnmonitored<T>(this IIxroRaWindowMonitorHandle @this, Func<T> code)
        {
            @this.Pause();

            try
            {
                return code();
            }
            finally
            {
                @this.Resume();
            }
        }
    }
}
