using System;

namespace Garvovex.Printing
{
    /// <summary>
    /// When the scheduler last saw the connection's document and its metadata reloaded, as stored
    /// with the connection; sent with requests that read the document's metadata or field values.
    /// </summary>
    public abstract partial class BaseContentRequest
    {
        public DateTime? LastDocumentReloadTimestamp { get; set; }

        public DateTime? LastMetadataReloadTimestamp { get; set; }
    }
}
