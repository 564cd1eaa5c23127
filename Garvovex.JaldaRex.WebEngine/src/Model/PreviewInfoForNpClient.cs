/*
 * Status record for a request: its Guid, a status string and error text.
 */
using System;

namespace Garvovex.JaldaRex.WebEngine.Model
{
    public class PreviewInfoForNpClient
    {
        public Guid RequestId { get; set; }

        public string Status { get; set; }

        public string Error { get; set; }
    }
}
