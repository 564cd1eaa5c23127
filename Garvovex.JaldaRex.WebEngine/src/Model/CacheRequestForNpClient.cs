/*
 * Request body carrying a set of Guid identifiers.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class CacheRequestForNpClient
    {
        public Guid[] Ids { get; set; }
    }
}
