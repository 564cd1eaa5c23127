/*
 * Describes one custom property: its trimmed Id, optional value id, label and flags, and a single
 * settings object whose type sets the property's value type and editor kind. Each public typed
 * accessor reads that one slot and creates settings of its type only when the slot is empty, while
 * its setter replaces whatever was there. JSON goes through private per-kind properties instead,
 * so at most one settings block is written and whichever block is read last wins.
 */
using System;
using System.Threading;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {

    public class CustomProperty {
        /// <summary>
        /// Shared slot for every kind of settings; only one kind can be present at a time.
        /// </summary>
        private CustomPropertySettings _settings;

        /// <summary>
        /// Json.NET matches this parameter to the "ValueListSettings" JSON property by name, so
        /// value-list settings are set during construction; the other kinds come through the
        /// private setters below.
        /// </summary>
        [JsonConstructor]
        protected CustomProperty(CustomPropertyValueListSettings valueListSettings) {
            _settings = valueListSettings;
        }

        public CustomProperty(){}

        private string _id;

        public string Id {
            get {
                return _id;
            }
            set {
                // Trims surrounding whitespace, e.g. "  size " becomes "size", so CustomProperties
                // keys on the trimmed value; null stays null.
                _id = value == null ? null : value.Trim();
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ValueId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }

        private PropertyType _type;

        public PropertyType Type {
            // Settings win over the stored value: with StringValueSettings present, Type is String
            // whatever was assigned, and the stored value shows only when settings are absent or
            // report null.
            get { return _settings?.GetPropertyType() ?? _type; }
            set { _type = value; }
        }

        [JsonIgnore]
        public PropertyKind Kind {
            // Default when there are no settings or they report no kind; JaldaRex entity settings
            // give CustomEditor.
            get { return _settings?.GetPropertyKind() ?? PropertyKind.Default; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsWritable { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsGlobal { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? DisableAlphabeticalSortOrder { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? SortPriority { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public PropertyValueStore? ValueStore { get; set; }
        
        /// <summary>
        /// Returns the slot when it already holds TSettings. Otherwise CompareExchange installs a
        /// new TSettings only if the slot is null and returns that old null, so the last check
        /// reads the new object. If the slot holds another kind, nothing is replaced and the result
        /// is null; e.g. reading BoolValueSettings while string settings are set returns null.
        /// </summary>
        private TSettings GetOrNew<TSettings>() where TSettings : CustomPropertySettings, new() {
            return _settings as TSettings
                ?? Interlocked.CompareExchange(ref _settings, new TSettings(), null)
                   as TSettings
                ?? _settings as TSettings;
        }

        [JsonIgnore]
        public CustomPropertyBoolValueSettings BoolValueSettings {
            get { return GetOrNew<CustomPropertyBoolValueSettings>(); }
            set { _settings = value; }
        }

        [JsonIgnore]
        public CustomPropertyDoubleValueSettings DoubleValueSettings {
            get { return GetOrNew<CustomPropertyDoubleValueSettings>(); }
            set { _settings = value; }
        }

        [JsonIgnore]
        public CustomPropertyIntValueSettings IntValueSettings {
            get { return GetOrNew<CustomPropertyIntValueSettings>(); }
            set { _settings = value; }
        }

        [JsonIgnore]
        public CustomPropertyStringValueSettings StringValueSettings {
            get { return GetOrNew<CustomPropertyStringValueSettings>(); }
            set { _settings = value; }
        }

        [JsonIgnore]
        public CustomPropertyRegexSettings RegexValueSettings {
            get { return GetOrNew<CustomPropertyRegexSettings>(); }
            set { _settings = value; }
        }

        /// <summary>
        /// Serialization view that yields the slot only when it holds value-list settings, so any
        /// other kind leaves this entry out of the JSON.
        /// </summary>
        [JsonProperty("ValueListSettings", NullValueHandling = NullValueHandling.Ignore)]
        private CustomPropertyValueListSettings JsonValueListSettings {
            get { return _settings as CustomPropertyValueListSettings; }
            set {
                    _settings = value;
            }
        }

        [JsonIgnore]
        public CustomPropertyValueListSettings ValueListSettings {
            get { return GetOrNew<CustomPropertyValueListSettings>(); }
            set { _settings = value; }
        }

        [JsonIgnore]
        public CustomPropertyJaldaRexEntitySettings JaldaRexEntitySettings {
            get { return GetOrNew<CustomPropertyJaldaRexEntitySettings>(); }
            set { _settings = value; }
        }

        /// <summary>
        /// Same pattern for each kind below: reading never creates settings, and writing overwrites
        /// the slot regardless of its current kind.
        /// </summary>
        [JsonProperty("BoolValueSettings", NullValueHandling = NullValueHandling.Ignore)]
        private CustomPropertyBoolValueSettings JsonBoolValueSettings {
            get { return _settings as CustomPropertyBoolValueSettings; }
            set { _settings = value; }
        }

        [JsonProperty("DoubleValueSettings", NullValueHandling = NullValueHandling.Ignore)]
        private CustomPropertyDoubleValueSettings JsonDoubleValueSettings {
            get { return _settings as CustomPropertyDoubleValueSettings; }
            set { _settings = value; }
        }

        [JsonProperty("IntValueSettings", NullValueHandling = NullValueHandling.Ignore)]
        private CustomPropertyIntValueSettings JsonIntValueSettings {
            get { return _settings as CustomPropertyIntValueSettings; }
            set { _settings = value; }
        }

        [JsonProperty("StringValueSettings", NullValueHandling = NullValueHandling.Ignore)]
        private CustomPropertyStringValueSettings JsonStringValueSettings {
            get { return _settings as CustomPropertyStringValueSettings; }
            set { _settings = value; }
        }

        [JsonProperty("RegexValueSettings", NullValueHandling = NullValueHandling.Ignore)]
        private CustomPropertyRegexSettings JsonRegexValueSettings {
            get { return _settings as CustomPropertyRegexSettings; }
            set { _settings = value; }
        }

        [JsonProperty("JaldaRexEntitySettings", NullValueHandling = NullValueHandling.Ignore)]
        private CustomPropertyJaldaRexEntitySettings JsonJaldaRexEntitySettings {
            get { return _settings as CustomPropertyJaldaRexEntitySettings; }
            set { _settings = value; }
        }


        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public CustomPropertiesChangeSettings[] OnChangeSettings
        {
            get
            {
                return null;
            }
            set
            {
                throw new NotSupportedException("yet");
            }
        } 

        /// <summary>
        /// Raw slot, possibly null, without creating anything.
        /// </summary>
        public CustomPropertySettings GetPropertySettings() {
            return _settings;
        }
    }
}
