/*
 * Exposes a cached artifact by running caller code on it and returning that code's result.
 */
using System;

namespace Engine.Navigator.SolriRex.Cache
{
    public interface IGarvovexArtifact<out TArtifactType>
    {
        T ExecuteOnArtifact<T>(Func<TArtifactType, T> code);
    }
}
