// Stands in for Swashbuckle.Core's Swashbuckle.Swagger model (Swagger 2.0 document), its filter
// interfaces, the schema registry and the type-name helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Swashbuckle.Swagger
{
    public class SwaggerDocument
    {
        public readonly string swagger = "2.0";
        public Info info;
        public string host;
        public string basePath;
        public IList<string> schemes;
        public IList<string> consumes;
        public IList<string> produces;
        public IDictionary<string, PathItem> paths;
        public IDictionary<string, Schema> definitions;
        [JsonExtensionData]
        public Dictionary<string, object> vendorExtensions = new Dictionary<string, object>();
    }

    public class Info
    {
        public string version;
        public string title;
        public string description;
    }

    public class PathItem
    {
        public Operation get;
        public Operation put;
        public Operation post;
        public Operation delete;
        public Operation options;
        public Operation head;
        public Operation patch;
    }

    public class Operation
    {
        public IList<string> tags;
        public string summary;
        public string description;
        public string operationId;
        public IList<string> consumes;
        public IList<string> produces;
        public IList<Parameter> parameters;
        public IDictionary<string, Response> responses;
        public bool? deprecated;
        [JsonExtensionData]
        public Dictionary<string, object> vendorExtensions = new Dictionary<string, object>();
    }

    public class Parameter
    {
        [JsonProperty("$ref")] public string @ref;
        public string name;
        public string @in;
        public string description;
        public bool? required;
        public Schema schema;
        public string type;
        public string format;
        public object @default;
    }

    public class Response
    {
        public string description;
        public Schema schema;
        public Dictionary<string, Header> headers;
    }

    public class Header
    {
        public string description;
        public string type;
        public string format;
    }

    public class Schema
    {
        [JsonProperty("$ref")] public string @ref;
        public string format;
        public string title;
        public string description;
        public object @default;
        public int? maximum;
        public int? minimum;
        public IList<string> required;
        public IList<object> @enum;
        public string type;
        public Schema items;
        public IDictionary<string, Schema> properties;
        public Schema additionalProperties;
    }

    public interface IDocumentFilter
    {
        void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer);
    }

    public interface IOperationFilter
    {
        void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription);
    }

    public interface ISchemaFilter
    {
        void Apply(Schema schema, SchemaRegistry schemaRegistry, Type type);
    }

    public static class TypeExtensions
    {
        /// <summary>The type's name with its generic arguments folded in, e.g. "ListOfString".</summary>
        public static string FriendlyId(this Type type, bool fullyQualified = false)
        {
            var name = fullyQualified ? type.FullName?.Split('`')[0] ?? type.Name : type.Name;
            if (!type.IsGenericType)
                return name.Replace("[]", "Array");
            var args = type.GetGenericArguments().Select(t => t.FriendlyId(fullyQualified));
            return name.Split('`')[0] + "[" + string.Join(",", args) + "]";
        }
    }

    public static class ApiDescriptionExtensions
    {
        public static IEnumerable<T> GetControllerAndActionAttributes<T>(this ApiDescription apiDescription) where T : class
        {
            return apiDescription.ActionDescriptor.ControllerDescriptor.GetCustomAttributes<T>()
                .Concat(apiDescription.ActionDescriptor.GetCustomAttributes<T>());
        }
    }

    /// <summary>Builds JSON schemas for CLR types, registering object types under definitions.</summary>
    public class SchemaRegistry
    {
        private readonly IDictionary<Type, Func<Schema>> _customMappings;
        private readonly IEnumerable<ISchemaFilter> _schemaFilters;
        private readonly Func<Type, string> _schemaIdSelector;
        private readonly bool _describeAllEnumsAsStrings;
        private readonly JsonSerializerSettings _jsonSettings;

        public SchemaRegistry(JsonSerializerSettings jsonSettings, IDictionary<Type, Func<Schema>> customMappings,
            IEnumerable<ISchemaFilter> schemaFilters, Func<Type, string> schemaIdSelector, bool describeAllEnumsAsStrings)
        {
            _jsonSettings = jsonSettings ?? new JsonSerializerSettings();
            _customMappings = customMappings;
            _schemaFilters = schemaFilters;
            _schemaIdSelector = schemaIdSelector;
            _describeAllEnumsAsStrings = describeAllEnumsAsStrings;
            Definitions = new Dictionary<string, Schema>();
        }

        public IDictionary<string, Schema> Definitions { get; private set; }

        public Schema GetOrRegister(Type type)
        {
            if (_customMappings.TryGetValue(type, out var mapping))
                return mapping();
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            var primitive = Primitive(underlying);
            if (primitive != null)
                return primitive;
            // Only the global flag switches enums to names here; Swashbuckle also describes them
            // as strings when a StringEnumConverter is on the type's contract or in the serializer
            // settings.
            if (underlying.IsEnum)
                return _describeAllEnumsAsStrings
                    ? new Schema { type = "string", @enum = Enum.GetNames(underlying) }
                    : new Schema { type = "integer", format = "int32", @enum = Enum.GetValues(underlying).Cast<object>().Select(v => (object)Convert.ToInt64(v)).ToList() };
            var contract = JsonSerializer.Create(_jsonSettings).ContractResolver.ResolveContract(underlying);
            if (contract is JsonDictionaryContract dictionary)
                return new Schema { type = "object", additionalProperties = GetOrRegister(dictionary.DictionaryValueType ?? typeof(object)) };
            if (contract is JsonArrayContract array)
                return new Schema { type = "array", items = GetOrRegister(array.CollectionItemType ?? typeof(object)) };
            if (!(contract is JsonObjectContract objectContract))
                return new Schema { type = "object" };

            var id = _schemaIdSelector(underlying);
            if (!Definitions.ContainsKey(id))
            {
                var schema = new Schema { type = "object", properties = new Dictionary<string, Schema>() };
                Definitions[id] = schema;
                // Each kept property gets only its type schema and no required list is filled in,
                // whereas Swashbuckle lists the properties marked as required under the schema's
                // required.
                foreach (var property in objectContract.Properties.Where(p => !p.Ignored))
                    schema.properties[property.PropertyName] = GetOrRegister(property.PropertyType);
                foreach (var filter in _schemaFilters)
                    filter.Apply(schema, this, underlying);
            }
            return new Schema { @ref = "#/definitions/" + id };
        }

        private static Schema Primitive(Type type)
        {
            if (type == typeof(int) || type == typeof(short) || type == typeof(byte)) return new Schema { type = "integer", format = "int32" };
            if (type == typeof(long)) return new Schema { type = "integer", format = "int64" };
            if (type == typeof(float)) return new Schema { type = "number", format = "float" };
            if (type == typeof(double) || type == typeof(decimal)) return new Schema { type = "number", format = "double" };
            if (type == typeof(bool)) return new Schema { type = "boolean" };
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset)) return new Schema { type = "string", format = "date-time" };
            if (type == typeof(Guid)) return new Schema { type = "string", format = "uuid" };
            if (type == typeof(string) || type == typeof(char)) return new Schema { type = "string" };
            if (type == typeof(byte[])) return new Schema { type = "string", format = "byte" };
            // Integer types missing from this list, such as uint, ulong, ushort and sbyte, fall
            // through to the contract handling in GetOrRegister; Swashbuckle maps these to integer
            // schemas as well.
            return null;
        }
    }
}
