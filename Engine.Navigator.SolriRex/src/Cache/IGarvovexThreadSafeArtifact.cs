/*
 * A thread-safe artifact, as returned by GetOrAddThreadSafe, which adds direct reads through Value
 * on top of the callback access.
 */
using System.Collections.Concurrent;

namespace Engine.Navigator.SolriRex.Cache
{
    public interface IGarvovexThreadSafeArtifact<out TArtifactType> : IGarvovexArtifact<TArtifactType>
    {
        TArtifactType Value { get; }
    }
}
