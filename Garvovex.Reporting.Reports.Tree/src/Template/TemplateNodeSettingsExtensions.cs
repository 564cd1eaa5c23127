/*
 * Copies set values between settings objects through JSON, and reads or writes a connection id
 * while keeping a node's field and its cached settings in step.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garvovex.Reporting.Reports.Tree.Template
{
    internal static class TemplateNodeSettingsExtensions
    {
        public static void MergeTo<TTemplateNodeSettings>(this TTemplateNodeSettings @this, TTemplateNodeSettings desitnation)
            where TTemplateNodeSettings : TemplateNodeSettings
        {
            // Null and default-valued members are left out, so only values set on the source
            // override the destination. For example, source A=5, B=null over destination A=1, B=2
            // gives A=5, B=2, and arrays are replaced whole.
            var jsonSettings = JsonSerializer.CreateDefault(new JsonSerializerSettings
            {
                DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
                NullValueHandling = NullValueHandling.Ignore,
            });

            var jsonDestination = JObject.FromObject(@this, jsonSettings);
            var jsonTarget = JObject.FromObject(desitnation, jsonSettings);
            jsonTarget.Merge(jsonDestination, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Replace,
            });
            JsonConvert.PopulateObject(jsonTarget.ToString(), desitnation, new JsonSerializerSettings
            {
                ObjectCreationHandling = ObjectCreationHandling.Replace,
            });
        }
        /// <summary>
        /// With a cached value, its ConnectionId is copied into the field and returned; otherwise
        /// the field is returned as is.
        /// </summary>
        public static Guid GetConnectionId<TTemplateNodeSettings>(this IReadProperty<TTemplateNodeSettings> @this, ref Guid connectionId)
            where TTemplateNodeSettings : TemplateNodeSettings
            => (@this == null || !@this.IsCached) ? connectionId : connectionId = @this.Value.ConnectionId;

        public static void SetConnectionId<TTemplateNodeSettings>(this IReadProperty<TTemplateNodeSettings> @this, out Guid connectionId, Guid value)
            where TTemplateNodeSettings : TemplateNodeSettings
            => connectionId = (@this == null || !@this.IsCached) ? value : @this.Value.ConnectionId = value;
    }
}
