/*
 * Common base type for engine task exceptions; it adds no members.
 */
using System;

namespace Garvovex.JaldaRex.Common.Engine
{
    public class EngineTaskException : Exception
    {
    }
}
