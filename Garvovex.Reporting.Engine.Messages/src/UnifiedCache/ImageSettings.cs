/*
 * Settings for an image entity: target size, limits on DPI and zoom, and resize flags. ObjectType
 * is left out of JSON when null.
 */
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public sealed class ImageSettings : Settings
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ImageObjectType? ObjectType { get; set; }

        public int? Width { get; set; }

        public int? Height { get; set; }

        public int? MaxDpi { get; set; }

        public double? MaxZoom { get; set; }

        public ResizeType ResizeType { get; set; }
    }
}
