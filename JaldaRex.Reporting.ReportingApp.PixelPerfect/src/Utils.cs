/*
 * Normalizes names and converts between dotted ID paths and arrays of their parts.
 */
using Aspose.Cells;
using System;
using System.Collections.Generic;
using System.Linq;


namespace JaldaRex.Reporting.ReportingApp.PixelPerfect
{
    static class Utils
    {
        public static string CorrectName(string Name)
        {
            string s = Name.Replace('.', '_').Replace("{", "").Replace("}", "").Replace(']'.ToString(), "").Replace('['.ToString(), "").Replace('!', '_').Trim();

            var len = 0;
            var slen = s.Length;

            // Collapses runs of underscores, repeating until a pass no longer shortens the string.
            // Example: "Sheet1!.A" becomes "Sheet1__A" and then "Sheet1_A".
            while (len != slen)
            {
                s = s.Replace("__", "_");
                len = slen;
                slen = s.Length;
            }

            return s;

        }

        public static string[] StringToIDs(string concatenatedIDs)
        {
            // Null or empty input gives no IDs, which lets IDsToString drop empty parts.
            return string.IsNullOrEmpty(concatenatedIDs) ? new string[0] : concatenatedIDs.Split(new[] { '.' });
        }

        public static string IDsToString(IEnumerable<string> parentIDs, params string[] childRelativeIDs)
        {
            return IDsToString(parentIDs.Concat(childRelativeIDs));
        }

        public static string IDsToString(IEnumerable<string> parentIDs, IEnumerable<string> childRelativeIDs)
        {
            return IDsToString(parentIDs.Concat(childRelativeIDs));
        }

        public static string IDsToString(IEnumerable<string> ids)
        {
            // Each entry is split on dots before the parts are joined, so ["A.B", "", "C"] gives
            // "A.B.C".
            return string.Join(".", ids.SelectMany(id => StringToIDs(id)));
        }

        public static string IDsToString(params string[] ids)
        {
            return IDsToString((IEnumerable<string>)ids);
        }

    }
}
