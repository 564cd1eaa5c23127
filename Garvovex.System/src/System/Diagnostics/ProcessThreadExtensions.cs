namespace System.Diagnostics
{
    using System.Collections.Generic;

    using Garvovex.Windows;

    /// <summary>
    /// Provides a set of useful and safe extensions for <see cref="ProcessThread"/> class.
    /// </summary>
    public static class ProcessThreadExtensions
    {
        /// <summary>
        /// Enumerates all visible and invisible windows of thread.
        /// </summary>
        /// <returns>
        /// Collection of windows of desktop.
        /// </returns>
        public static ICollection<Window> GetWindows(this ProcessThread @this)
        {
            // Unlike the lock extensions, a null thread here throws ArgumentNullException.
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            // Null predicate and stop callback mean all windows of the thread, with no early stop.
            return Window.GetProcessThreadWindows(@this, null, null);
        }

        /// <summary>
        /// Enumerates all visible and invisible windows of thread.
        /// </summary>
        /// <param name="this">
        /// Process thread instance.
        /// </param>
        /// <param name="predicate">
        /// Predicate that selects what window should be included in result..
        /// </param>
        /// <returns>
        /// Collection of windows of desktop.
        /// </returns>
        public static ICollection<Window> GetWindows(this ProcessThread @this, Func<Window, bool> predicate)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            return Window.GetProcessThreadWindows(@this, predicate, null);
        }

        /// <summary>
        /// Enumerates all visible and invisible windows of thread.
        /// </summary>
        /// <param name="this">
        /// Process thread instance.
        /// </param>
        /// <param name="predicate">
        /// Predicate that selects what window should be included in result..
        /// </param>
        /// <param name="stopEnumeration">
        /// Predicate specifiy whether stop enumeration or not.
        /// </param>
        /// <returns>
        /// Collection of windows of desktop.
        /// </returns>
        public static ICollection<Window> GetWindows(this ProcessThread @this, Func<Window, bool> predicate, Func<Window, bool, bool> stopEnumeration)
        {
            if (@this == null)
            {
                throw new ArgumentNullException(nameof(@this));
            }

            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            if (stopEnumeration == null)
            {
                throw new ArgumentNullException(nameof(stopEnumeration));
            }

            return Window.GetProcessThreadWindows(@this, predicate, stopEnumeration);
        }
    }
}
