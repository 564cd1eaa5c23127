/*
 * Result returned for a preview, carrying only the request's Guid.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class PreviewResultForNpClient
    {
        /// <summary>
        /// Request ID
        /// </summary>
        public Guid RequestId { get; set; }
    }
}
