/*
 * Contract for one content resolver bound to an engine and connection string; it is started and
 * closed explicitly, reports buffer usage, navigator state and reload timestamps, and raises
 * ResolverDisconnecting.
 */
using System;

namespace Garvovex.JaldaRex.Engine.Consumer
{
    public interface IContentResolver
    {
        event EventHandler ResolverDisconnecting;

        Guid EngineId { get; }
        string ConnectionString { get; }
        int MaxBatchSize { get; set; }
        bool AllowBatchWorkStealing { get; set; }
        bool IsNavigatorCrashed { get; }
        void Start();
        void Close();
        int GetBufferCapacity();
        int GetBufferUsedSize();
        DateTime? NavigatorStartupTimestamp();
        DateTime? LastDocumentReloadTimestamp();
        DateTime? LastMetadataReloadTimestamp();
    }
}
