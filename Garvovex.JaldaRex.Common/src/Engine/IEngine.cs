/*
 * Contracts for an engine: a bus that publishes engine output messages (with an optional int
 * time-to-live overload), reports whether it is connected and carries a settable engine id, a task
 * result exposing an output status string, and a status query on the engine itself.
 */
using Garvovex.JaldaRex.Common.Messages;
using System;

namespace Garvovex.JaldaRex.Common.Engine
{
    public interface IEngineBus
    {
        void Publish<T>(T message) where T : EngineOutputMessage;

        void Publish<T>(T message, int ttl) where T : EngineOutputMessage;

        bool IsConnected { get; }

        Guid EngineId { get; set; }

    }

    public interface IEngineTaskResult
    {
        string OutputStatus { get; }
    }

    public interface IEngine
    {
        EngineStatus GetStatus();
    }
}
