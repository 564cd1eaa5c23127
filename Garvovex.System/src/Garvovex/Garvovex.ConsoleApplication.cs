using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using Kernel32 = Garvovex.Windows.Win32.NativeMethods.Kernel32;

namespace Garvovex
{
    /// <summary>
    /// Helper class to run a console application.
    /// </summary>
    public static class ConsoleApplication
    {
        /// <summary>
        /// Execute the function <paramref name="code"/> within a running console.
        /// </summary>
        /// <param name="code">Callback function.</param>
        /// <exception cref="Win32Exception">Failed to attach console.</exception>
        public static void Run(Action code)
        {
            Run(() =>
            {
                // Wraps the action as a function returning 0, so both overloads share one allocate
                // and free path.
                code();
                return 0;
            });
        }

        /// <summary>
        /// Execute the function <paramref name="code"/> within a running console.
        /// </summary>
        /// <param name="code">Callback function.</param>
        /// <returns>Return value of <paramref name="code"/>.</returns>
        /// <exception cref="Win32Exception">Failed to attach or detach console.</exception>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "No need to ignore method result.")]
        public static int Run(Func<int> code)
        {
            // AllocConsole fails when the process already has a console, so a caller that is
            // already attached gets a Win32Exception here.
            if (!Kernel32.AllocConsole())
            {
                // The Win32Exception picks up the last Win32 error set by the failed call.
                throw new Win32Exception();
            }

            try
            {
                return code();
            }
            finally
            {
                // The console is freed even if code throws. If FreeConsole then fails as well, its
                // exception replaces the one thrown by code.
                if (!Kernel32.FreeConsole())
                {
                    throw new Win32Exception();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a console is currently attached.
        /// </summary>
        public static bool IsConsoleAttached => Kernel32.GetConsoleWindow() != IntPtr.Zero;
    }
}
