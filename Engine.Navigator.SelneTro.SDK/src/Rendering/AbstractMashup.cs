/*
 * Base type for the mashup renderers. It holds the connection string and gives each instance a
 * random Id; subclasses supply Render and Dispose.
 */
using Garvovex.JaldaRex.Common.Utils;
using Garvovex.Printing;
using System;

namespace Engine.Navigator.SelneTro.SDK.Rendering
{
    public abstract class AbstractMashup : IRender, IDisposable
    {
        private readonly SelneTroConnectionString _connectionString;
        /// <summary>
        /// A fresh GUID is made per instance, so two mashups built from the same connection string
        /// still have different Ids.
        /// </summary>
        public readonly Guid Id = Guid.NewGuid();
        public int ReferenceCount = 0;

        public AbstractMashup(SelneTroConnectionString connectionString)
        {
            _connectionString = connectionString;
        }

        public abstract byte[] Render(string appId, string identity, string typeId, string objId, int width, int height,
            int dpi, ImageType imageType, int timeout, out int queueTime, out int renderTime);

        public SelneTroConnectionString GetConnectionString()
        {
            return _connectionString;
        }

        public abstract void Dispose();
    }
}
