/*
 * Serializes any object to JSON for this assembly, writing a $type on each object and $id/$ref
 * markers so derived types, shared objects and reference cycles survive.
 */
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages
{
    internal static class SerializationExtensions
    {
        public static string ToJson(this object @this)
        {
            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Objects,
                ReferenceLoopHandling = ReferenceLoopHandling.Serialize,
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            };

            return JsonConvert.SerializeObject(@this, settings);
        }
    }
}
