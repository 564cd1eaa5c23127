/*
 * Ordinal position within a month, from First at 0 through Last at 5.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    [Flags]
    public enum OrdinalDayOfMonthType
    {
        First,
        Second,
        Third,
        Fourth,
        Fifth,
        Last
    }
}
