/*
 * Extension method that runs Enumerate on each linker in order, passing one shared mapping array
 * along the chain.
 */
using System.Collections.Generic;

namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    internal static class LinkerHelper
    {
        public static void CreateAll(this IEnumerable<Report.Linker> linkers)
        {
            // The array starts null and goes by ref, so each linker sees, and may replace,
            // whatever the previous linker left; reordering the linkers changes what each one
            // receives.
            int[] mapping = null;
            foreach (var linker in linkers)
                linker.Enumerate(ref mapping);
        }
    }
}
