/*
 * Exception whose message is the given object serialized to JSON with Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace Garvovex.JaldaRex.Common.Task
{
    public class AbortException : Exception
    {
        public AbortException(object output)
            : base(JsonConvert.SerializeObject(output))
        {
        }
    }
}
