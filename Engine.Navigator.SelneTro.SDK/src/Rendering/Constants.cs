/*
 * Holds fixed prefixes and defaults, plus properties that read limits from the application's
 * appSettings on every access, with no caching. Each property falls back to its default when the
 * key is missing or fails to parse, then clamps the parsed value to a minimum, and for the
 * percentage also to a maximum.
 */
using System;
using System.Configuration;
using System.Globalization;

namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    internal static class Constants
    {
        /// <summary>
        /// Each prefix is one letter followed by a backslash.
        /// </summary>
        public const string GenericObjectPrefix = "O\\";
        public const string FieldPrefix = "F\\";
        public const string BookmarkPrefix = "B\\";
        public const string SheetPrefix = "S\\";
        public const string SnapshotPrefix = "I\\";

        /// <summary>
        /// Used when tabPerCore or tabPerGb is missing or fails to parse; both already meet the
        /// minimum of 1.
        /// </summary>
        public const int DefaultTabPerCore = 2;
        public const int DefaultTabPerGb = 1;

        /// <summary>
        /// Equals the upper clamp bound of TabMemoryPercentage.
        /// </summary>
        public const double DefaultTabMemoryPercentage = 1.0;

        /// <summary>
        /// int.MaxValue leaves the tab count effectively unbounded unless maximumTabs is set.
        /// </summary>
        public const int DefaultMaximumTabs = int.MaxValue;
        public const int DefaultMaximumZoom = 5;

        public const int MaxImageSizeForBestDownscaleOptimization = 15000000;
        public const int MaxImageSizeForMinimumDownscaleOptimization = 25000000;

        public static int TabPerCore
        {
            get
            {
                var tabPerCoreString = ConfigurationManager.AppSettings["tabPerCore"];

                int result;
                // NumberStyles.Any with the invariant culture also accepts forms such as " 3 " or
                // "1,000".
                if (string.IsNullOrEmpty(tabPerCoreString) || // tabPerCore not set
                    (!int.TryParse(tabPerCoreString, NumberStyles.Any, CultureInfo.InvariantCulture, out result))) // wrong format
                    return DefaultTabPerCore;

                // Zero or negative settings become 1, e.g. "0" or "-3" gives 1.
                return Math.Max(result, 1);
            }
        }

        public static int TabPerGb
        {
            get
            {
                var tabPerGbString = ConfigurationManager.AppSettings["tabPerGb"];

                int result;
                if (string.IsNullOrEmpty(tabPerGbString) || // tabPerGb not set
                    (!int.TryParse(tabPerGbString, NumberStyles.Any, CultureInfo.InvariantCulture, out result))) // wrong format
                    return DefaultTabPerGb;

                return Math.Max(result, 1);
            }
        }

        public static double TabMemoryPercentage
        {
            get
            {
                var tabPerCoreString = ConfigurationManager.AppSettings["tabPerCore"];

                double result;
                if (string.IsNullOrEmpty(tabPerCoreString) || // tabPerCore not set
                    (!double.TryParse(tabPerCoreString, NumberStyles.Any, CultureInfo.InvariantCulture, out result))) // wrong format
                    return DefaultTabMemoryPercentage;

                // Clamped to between 0.10 and 1.0: 0.05 gives 0.10 and 2 gives 1.0.
                return Math.Min(1.0, Math.Max(result, 0.10));
            }
        }

        public static int MaximumTabs
        {
            get
            {
                var maximumTabsString = ConfigurationManager.AppSettings["maximumTabs"];

                int result;
                if (string.IsNullOrEmpty(maximumTabsString) || // maximumTabs not set
                    (!int.TryParse(maximumTabsString, NumberStyles.Any, CultureInfo.InvariantCulture, out result))) // wrong format
                    return DefaultMaximumTabs;

                return Math.Max(result, 2); // at least 2
            }
        }

        public static int MaximumZoom
        {
            get
            {
                var maximumZoomString = ConfigurationManager.AppSettings["maximumZoom"];

                int result;
                if (string.IsNullOrEmpty(maximumZoomString) || // maximumZoom not set
                    (!int.TryParse(maximumZoomString, NumberStyles.Any, CultureInfo.InvariantCulture, out result))) // wrong format
                    return DefaultMaximumZoom;

                // Unlike the others, no clamp: zero or negative values pass through unchanged.
                return result;
            }
        }
    }
}
