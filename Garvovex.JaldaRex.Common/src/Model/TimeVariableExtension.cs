/*
 * Supplies the four fixed time format patterns as a new list on each call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Garvovex.JaldaRex.Common.Model
{
    public static class TimeVariableExtension
    {
        public static IList<string> GetFormats()
        {
            var list = new[] {"hh-mm-ss", "hhmmss", "hh mm ss", "hh.mm.ss"};
            return list.ToList();
        }
    }
}
