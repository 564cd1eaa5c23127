/*
 * Describes a filter as the API exchanges it. An ApiFilter holds metadata and an array of
 * ApiFilterField entries. Each entry names a field, may be scoped to a connection, and holds an
 * array of ApiFilterFieldValue items that pair a value string with a type string. ApiFilterRequest
 * has the same shape, marked with the property names a request must supply. The classes hold no
 * checks of their own and only carry data between JSON and the rest of the engine.
 */
using NodaTime;
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiFilterField
    {
        private Guid? connectionId;
        private string name;
        /// <summary>
        /// Nullable, so a request can leave the flag out and the receiver sees null, which stays
        /// distinct from an explicit false.
        /// </summary>
        private bool? overrideValues;
        /// <summary>
        /// The array may be null or empty as received; this class does not check the non-empty rule
        /// given in the description.
        /// </summary>
        private ApiFilterFieldValue[] values;

        [SwaggerProperty("The unique identifier that represents a specific connection.")]
        public Guid? ConnectionId
        {
            get => connectionId;
            set => connectionId = value;
        }

        [SwaggerProperty("The name of the filter field.")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [SwaggerProperty("Indicates whether the values of this filter field should override the values of the filter fields (with same name and connectionId) previously applied in the filter chain, if any.")]
        public bool? OverrideValues
        {
            get => overrideValues;
            set => overrideValues = value;
        }

        [SwaggerProperty("The values of the filter field. If overrideValues flag is set to false the array must not be empty.")]
        public ApiFilterFieldValue[] Values
        {
            get => values;
            set => values = value;
        }
    }

    public class ApiFilterFieldValue
    {
        private string value;
        /// <summary>
        /// The property is a plain string, so JSON deserialization itself accepts any text here,
        /// not just the three listed names.
        /// </summary>
        private string type;

        [SwaggerProperty("A value of the filter field.")]
        public string Value
        {
            get => value;
            // The setter needs this.value because inside a setter the bare name value means the
            // incoming argument; the getter has no such parameter, so its bare value reads the
            // field.
            set => this.value = value;
        }

        [SwaggerEnum(new[] { "text", "number", "expression" })]
        [SwaggerProperty("The type of the filter field value.")]
        public string Type
        {
            get => type;
            set => type = value;
        }
    }

    public class ApiFilter
    {
        private Guid id;
        /// <summary>
        /// AppId is a nullable Guid here, whereas ApiDataConnection and ApiTask carry AppId as a
        /// string.
        /// </summary>
        private Guid? appId;
        private bool? enabled;
        private string name;
        private string description;
        private Instant created;
        private Instant lastUpdate;
        private ApiFilterField[] fields;

        [SwaggerProperty("The unique identifier of the filter.")]
        public Guid Id
        {
            get => id;
            set => id = value;
        }

        [SwaggerProperty("The unique identifier of the app.")]
        public Guid? AppId
        {
            get => appId;
            set => appId = value;
        }

        [SwaggerProperty("Indicates whether the filter is enabled.")]
        public bool? Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        [SwaggerProperty("The name of the filter.")]
        public string Name
        {
            get => name;
            set => name = value;
        }

        [SwaggerProperty("The description of the filter.")]
        public string Description
        {
            get => description;
            set => description = value;
        }

        [SwaggerProperty("The creation date in RFC 3339 format based on the UTC time standard.")]
        public Instant Created
        {
            get => created;
            set => created = value;
        }

        [SwaggerProperty("The date of the last update in RFC 3339 format based on the UTC time standard.")]
        public Instant LastUpdate
        {
            get => lastUpdate;
            set => lastUpdate = value;
        }

        [SwaggerProperty("The fields of the filter. It can be empty.")]
        public ApiFilterField[] Fields
        {
            get => fields;
            set => fields = value;
        }
    }

    /// <summary>
    /// The listed names are plain strings matched to property names, so renaming a property without
    /// updating this list leaves a stale entry. The subclass adds nothing else and inherits Id,
    /// Created and LastUpdate unchanged.
    /// </summary>
    [SwaggerRequired(new[] { "AppId", "Enabled", "Name", "Fields" })]
    public class ApiFilterRequest : ApiFilter
    {
    }
}
