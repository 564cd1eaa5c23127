/*
 * Settings for an entity-picking property: it always reports String as value type and CustomEditor
 * as kind, and holds a caption, an entity type and an UnknownValue.
 */
using JaldaRex.Reporting.Interfaces;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {

    public class CustomPropertyJaldaRexEntitySettings : CustomPropertySettings {

        public override PropertyType? GetPropertyType() {
            return PropertyType.String;
        }

        public override PropertyKind? GetPropertyKind() {
            return PropertyKind.CustomEditor;
        }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Caption { get; set; }

        /// <summary>
        /// Lacks a null-ignore setting, so EntityType is always written.
        /// </summary>
        public SelectableEntityType EntityType { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public CustomPropertyValue UnknownValue { get; set; }
    }
}
