/*
 * Orders filters ascending by the numeric value of their Matching.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.Repo.Model.ImportExport;

namespace Garvovex.JaldaRex.Repo.Service.ImportExport
{
    public class FilterMatchingComparer : IComparer<FilterWithMatching>
    {
        public int Compare(FilterWithMatching x, FilterWithMatching y)
        {
            if (x == null || y == null)
            {
                throw new ArgumentNullException();
            }

            // The difference's sign decides: Matching 2 against 0 returns 2, placing x after y.
            return (int)x.Matching - (int)y.Matching;
        }
    }
}
