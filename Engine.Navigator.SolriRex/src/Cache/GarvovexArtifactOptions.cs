/*
 * Bit flags for cached artifacts; the value 3 sets both ThreadSafe and FilterSequenceIndependant.
 */
using System;

namespace Engine.Navigator.SolriRex.Cache
{
    [Flags]
    public enum GarvovexArtifactOptions
    {
        None = 0,
        ThreadSafe = 1 << 0,
        FilterSequenceIndependant = 1 << 1
    }
}
