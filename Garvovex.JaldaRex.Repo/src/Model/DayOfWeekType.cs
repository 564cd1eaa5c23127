/*
 * Names day choices, from any day, weekday or weekend day to a single named day, each with a
 * number set explicitly in the code.
 */
using System;

namespace Garvovex.JaldaRex.Repo.Model
{
    [Flags]
    public enum DayOfWeekType
    {
        Day = 0,
        Weekday = 1,
        Weekendday = 2,
        Monday = 3,
        Tuesday = 4,
        Wednesday = 5,
        Thursday = 6,
        Friday = 7,
        Saturday = 8,
        Sunday = 10
    }
}
