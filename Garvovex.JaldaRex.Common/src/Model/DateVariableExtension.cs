using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Common.Model
{
    public static class DateVariableExtension
    {
        /// <summary>
        /// The date formats a date variable can take; returns a new list on each call.
        /// </summary>
        public static IList<string> GetFormats()
        {
            var list = new[]
            {
                "YYYY-MM-DD", "YYYYMMDD", "YYYY MM DD",
                "YYYY-MM", "YYYYMM", "YYYY MM",
                "MM-DD-YYYY", "MM DD YYYY", "MMDDYYYY",
                "MM-YYYY", "MMYYYY", "MM YYYY",
                "DD-MM-YYYY", "DDMMYYYY", "DD MM YYYY"
            };
            return list.ToList();
        }
    }
}
