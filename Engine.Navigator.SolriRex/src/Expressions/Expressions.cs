/*
 * Modifiers for count and concat expressions; CountModifier is a flags enum whose Distinct is 0,
 * so it means All is not set.
 */
using System;

namespace Engine.Navigator.SolriRex.Expressions
{
    [Flags]
    public enum CountModifier
    {
        Distinct = 0,
        All = 1
    }

    public enum ConcatModifier
    {
        Distinct
    }
}
