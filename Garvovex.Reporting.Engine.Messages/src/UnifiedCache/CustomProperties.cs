/*
 * A collection of custom properties kept by their trimmed Id, plus two sort hints. It serializes
 * as a JSON object rather than an array, with the items under Properties and with Count and
 * IsReadOnly omitted. On the way back, the private constructor and the Properties setter rebuild
 * the items. Positional access, enumeration and the ICollection members all go straight to the
 * keyed collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvovex.Collections;
using JaldaRex.Reporting.Interfaces;
using Newtonsoft.Json;

namespace Garvovex.Reporting.Engine.Messages.UnifiedCache {
    [JsonObject]
    public sealed class CustomProperties : IReadOnlyList<CustomProperty>, ICollection<CustomProperty> {
        /// <summary>
        /// Lets a CustomProperty[] be used where CustomProperties is expected; a null array gives
        /// an empty collection.
        /// </summary>
        public static implicit operator CustomProperties(CustomProperty[] @this) {
            return new CustomProperties(@this);
        }

        /// <summary>
        /// Each item is keyed by its Id, read when the item is added.
        /// </summary>
        private readonly KeyedCollectionEx<string, CustomProperty> _properties =
                            new KeyedCollectionEx<string, CustomProperty>(prop => prop.Id);

        // Set by serializer in writable properties.
        [JsonConstructor]
        private CustomProperties(CustomProperty[] properties) {
            if (properties == null) {
                return;
            }

            Properties = properties;
        }

        public CustomProperties() {
        }

        public IEnumerator<CustomProperty> GetEnumerator() {
            return _properties.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        [JsonIgnore]
        public int Count {
            get { return ((ICollection<CustomProperty>)_properties).Count; }
        }

        /// <summary>
        /// Looks up by position, not by Id.
        /// </summary>
        public CustomProperty this[int index] {
            get { return _properties[index]; }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? SortPriority { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? DisableAlphabeticalSortOrder { get; set; }

        public void Add(CustomProperty item) {
            ((ICollection<CustomProperty>)_properties).Add(item);
        }

        public void Clear() {
            ((ICollection<CustomProperty>)_properties).Clear();
        }

        public bool Contains(CustomProperty item) {
            return ((ICollection<CustomProperty>)_properties).Contains(item);
        }

        public void CopyTo(CustomProperty[] array, int arrayIndex) {
            ((ICollection<CustomProperty>)_properties).CopyTo(array, arrayIndex);
        }

        public bool Remove(CustomProperty item) {
            return ((ICollection<CustomProperty>)_properties).Remove(item);
        }

        [JsonIgnore]
        public bool IsReadOnly {
            get { return false; }
        }

        /// <summary>
        /// Exposes the live inner collection, so adding through it changes this instance; assigning
        /// replaces all items, and null just clears them.
        /// </summary>
        public ICollection<CustomProperty> Properties {
            get { return _properties; }
            set {
                _properties.Clear();
                if (value == null) {
                    return;
                }

                foreach (CustomProperty property in value) {
                    _properties.Add(property);
                }
            }
        }

        /// <summary>
        /// Returns the JSON form with default serializer settings, so no $type or $id markers
        /// appear.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
