/*
 * Exposes the engine configuration; Engine is registered under this interface.
 */
using Garvovex.JaldaRex.Common.Engine;

namespace Garvovex.JaldaRex.Engine
{
    interface IHasEngineConfiguration
    {
        EngineConfiguration EngineConfiguration { get; }
    }
}
