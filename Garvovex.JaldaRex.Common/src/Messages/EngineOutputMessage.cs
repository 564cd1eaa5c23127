/*
 * Abstract base for messages sent out by an engine; it adds nothing.
 */
namespace Garvovex.JaldaRex.Common.Messages
{
    public abstract class EngineOutputMessage : EngineMessage
    {
    }
}
