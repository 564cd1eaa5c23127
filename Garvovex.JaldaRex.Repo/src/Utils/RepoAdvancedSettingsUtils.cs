/*
 * Converts report advanced settings between a JSON object string and a sorted dictionary;
 * "quality" is the only key the class reads or builds. All serialization and deserialization share
 * one settings object that uses a camel-case property contract resolver.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Garvovex.Reporting.Engine.Messages;

namespace Garvovex.JaldaRex.Repo.Utils
{

    public static class RepoAdvancedSettingsUtils
    {
        private static readonly JsonSerializerSettings JsonSerializerSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };
        /// <summary>
        /// The quality names offered; nothing in this class checks a value against them.
        /// </summary>
        public static readonly string[] QualityLevels = { "Normal", "High", "Veryhigh" };

        public static string GetQualityString(string serializedAdvacedSettings)
        {
            // The JSON must be an object containing "quality", e.g. {"quality":"High"} yields
            // "High". A missing key makes the indexer throw, and a null value makes ToString
            // throw.
            return JsonConvert.DeserializeObject<SortedDictionary<string, object>>(serializedAdvacedSettings, JsonSerializerSettings)["quality"].ToString();
        }

        public static SortedDictionary<string, object> GetAdvanceSettingsDictionary(string serializedAdvacedSettings)
        {
            return JsonConvert.DeserializeObject<SortedDictionary<string, object>>(serializedAdvacedSettings, JsonSerializerSettings);
        }

        public static int GetDpiFromAdvancedSettings(string serializedAdvancedSettings)
        {
            // The quality text, e.g. "High", is handed to the resource lookup, which maps it to a
            // DPI value.
            return AdvancedSettingsResources.GetDpiFromQualityString(GetQualityString(serializedAdvancedSettings));
        }

        public static string GetJsonForAdvancedSettings(SortedDictionary<string, object> properties)
        {
            return JsonConvert.SerializeObject(properties, JsonSerializerSettings);
        }

        public static string GetJsonForDefaultAdvancedSettings()
        {
            // The default settings hold only quality "Normal", the first entry of QualityLevels.
            return GetJsonForAdvancedSettings(new SortedDictionary<string, object>
            {
                {"quality", "Normal"}
            });
        }

        public static string GetJsonForAdvancedSettingsFromQuality(string quality)
        {
            // The quality is stored unchecked, so any string is written, including one outside
            // QualityLevels or null.
            return GetJsonForAdvancedSettings(new SortedDictionary<string, object>
            {
                {"quality", quality}
            });
        }
    }
}
