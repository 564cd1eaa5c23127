/*
 * String settings: the generic base adds an optional correction and trim characters, the regex
 * kind adds match and replace patterns, and the plain kind adds nothing. Both concrete kinds
 * report String through CustomPropertyString. Regex settings do not derive from the plain kind, so
 * CustomProperty's type checks keep the two apart: asking for StringValueSettings while regex
 * settings are set yields null.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {

    public abstract class CustomPropertyStringValueSettings<TStringValueType> : CustomPropertyDefaultValueSettings<TStringValueType, string>
        where TStringValueType : CustomPropertyValue<string> {
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public StringValueCorrection? Correction { get; set; }

        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string TrimChars { get; set; }
    }

    public class CustomPropertyRegexSettings : CustomPropertyStringValueSettings<CustomPropertyString> {
            [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string MatchRegex { get; set; }

            [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
            public string ReplaceRegex { get; set; }
    }

    public class CustomPropertyStringValueSettings : CustomPropertyStringValueSettings<CustomPropertyString> {
    }
}
