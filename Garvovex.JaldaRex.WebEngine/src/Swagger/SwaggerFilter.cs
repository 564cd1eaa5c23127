/*
 * Customises the generated Swagger document through three Swashbuckle hooks, a document filter, an
 * operation filter and a schema filter, all driven by the attribute classes declared below. The
 * operation filter copies summaries, descriptions, parameter details, response headers and an
 * experimental flag from action attributes. The schema filter copies required lists, descriptions,
 * defaults, enums and ranges from model attributes. SchemaIdStrategy gives a schema id prefixed
 * with "$" to any model that is not a Guid and whose name does not begin with "Api". The document
 * filter then deletes every definition carrying that prefix, along with routes marked internal.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.Http.Description;
using NHibernate.Util;
using Swashbuckle.Swagger;
using NodaTime;
using Garvovex.JaldaRex.WebEngine.Model;

namespace Garvovex.JaldaRex.WebEngine.Swagger
{
public class SwaggerFilter : IDocumentFilter, ISchemaFilter, IOperationFilter
    {
        /// <summary>
        /// Must stay in step between SchemaIdStrategy, which adds it, and the definition pruning in
        /// the document filter, which removes ids that start with it.
        /// </summary>
        private const string PrivateSchemaPrefix = "$";
        private const string SwaggerVersion = "1.0.3";
        private const string SwaggerDescription = "You can extend your reporting system by using the Garvovex JaldaRex API. This API provides endpoints to perform operations on apps, On-Demand requests and results, reports, filters, and so on.\n\n" +
            "For all requests, the data returned is filtered based on user permissions. That is, if a user is not authorized to access a certain object, that object is not returned in the reponse.\n\n" +
            "API Stability: Stable.\n\n" +
            "Deprecation period: 6 months.";

        public void Apply(SwaggerDocument swaggerDoc, SchemaRegistry schemaRegistry, IApiExplorer apiExplorer)
        {
            swaggerDoc.basePath = "/api/v1";
			swaggerDoc.host = "yourhost.com";
            swaggerDoc.produces = new[] { "application/json" };

            swaggerDoc.info.version = SwaggerVersion;
            swaggerDoc.info.description = SwaggerDescription;
            swaggerDoc.vendorExtensions.Add("x-garvovex-stability", "stable");
            swaggerDoc.vendorExtensions.Add("x-garvovex-visibility", "public");
            swaggerDoc.vendorExtensions.Add("x-garvovex-deprecated", false);

            // This query is deferred, so it is evaluated again for each path key tested below.
            // Trimming the slashes and adding one leading slash turns the route template
            // "api/v1/apps/{id}/" into "/api/v1/apps/{id}", the same form as the path keys.
            var pathsToIgnore = apiExplorer.ApiDescriptions
                .Where(d => d.ActionDescriptor.GetCustomAttributes<SwaggerInternalAttribute>().Any())
                .Select(d => "/" + d.Route.RouteTemplate.Trim('/'));

            // The filter compares against the full key before the base path is cut off, so an
            // internal route must include "/api/v1". A kept key such as "/api/v1/reports" becomes
            // "/reports", and keys outside the base path are dropped.
            swaggerDoc.paths = swaggerDoc.paths
                .Where(p => p.Key.StartsWith(swaggerDoc.basePath) && !pathsToIgnore.Contains(p.Key))
                .ToDictionary(p => p.Key.Substring(swaggerDoc.basePath.Length), p => p.Value);

            swaggerDoc.definitions = swaggerDoc.definitions
                .Where(d => !d.Key.StartsWith(PrivateSchemaPrefix))
                .ToDictionary(d => d.Key, d => d.Value);
        }

        /// <summary>
        /// Clearing produces and consumes leaves the document-level "application/json" in force.
        /// Clearing operationId drops the generated ids. Only the first summary and the first
        /// description attribute are used.
        /// </summary>
        public void Apply(Operation operation, SchemaRegistry schemaRegistry, ApiDescription apiDescription)
        {
            operation.operationId = null;
            operation.produces = null;
            operation.consumes = null;

            var descriptor = apiDescription.ActionDescriptor;

            var summary = descriptor
                .GetCustomAttributes<SwaggerSummaryAttribute>()
                .FirstOrDefault();

            if (summary != null)
                operation.summary = summary.Value;

            var description = descriptor
                .GetCustomAttributes<SwaggerDescriptionAttribute>()
                .FirstOrDefault();

            if (description != null)
                operation.description = description.Value;

            // Each attribute is matched to an operation parameter by exact name. Names that match
            // no parameter are silently ignored, and the attribute's Value becomes the parameter's
            // default.
            var parameters = descriptor
                .GetCustomAttributes<SwaggerParameterAttribute>();

            parameters.ForEach(a =>
            {
                var p = operation.parameters.FirstOrDefault(x => x.name == a.Name);

                if (p != null)
                {
                    p.description = a.Description;
                    p.@default = a.Value;
                }
            });

            var requiredParameters = descriptor
                .GetCustomAttributes<SwaggerParameterRequired>();

            requiredParameters.ForEach(a =>
            {
                var p = operation.parameters.FirstOrDefault(x => x.name == a.Name);

                if (p != null)
                    p.required = a.Value;
            });

            // Format is overwritten even when the attribute gives none, so an existing format
            // becomes null unless it is passed again.
            var types = descriptor
                .GetCustomAttributes<SwaggerParameterTypeAttribute>();

            types.ForEach(t =>
            {
                var p = operation.parameters.FirstOrDefault(x => x.name == t.Name);

                if (p != null)
                {
                    p.type = t.Type;
                    p.format = t.Format;
                }
            });

            var responseHeaders = descriptor
                .GetCustomAttributes<SwaggerResponseHeaderAttribute>();

            // Responses are keyed by the status code as text, so 200 looks up "200". A header for
            // a status the operation does not document is skipped. Adding the same header name
            // twice for one status throws, because Add rejects duplicate keys.
            responseHeaders.ForEach(h =>
            {
                Response response = null;
                operation.responses.TryGetValue(h.StatusCode.ToString(), out response);

                if (response != null)
                {
                    response.headers = response.headers ?? new System.Collections.Generic.Dictionary<string, Header>();
                    response.headers.Add(h.Name, new Header
                    {
                        description = h.Description,
                        type = "string"
                    });
                }
            });

            // Both the controller and the action are checked, so marking a controller class flags
            // every one of its actions as experimental.
            var isExperimental = apiDescription
                .GetControllerAndActionAttributes<SwaggerExperimentalAttribute>()
                .Any();

            if (isExperimental)
            {
                operation.vendorExtensions.Add("x-garvovex-stability", "experimental");
            }
        }

        /// <summary>
        /// Required names come from CLR property names and are camel-cased to match schema keys, so
        /// "FileId" becomes "fileId". Schemas without properties, such as primitives, stop after
        /// this step.
        /// </summary>
        public void Apply(Schema schema, SchemaRegistry schemaRegistry, System.Type type)
        {
            var requiredAttribute = type
                .GetCustomAttributes<SwaggerRequiredAttribute>()
                .FirstOrDefault();

            if (requiredAttribute != null)
                schema.required = requiredAttribute.Values.Select(ToCamelCase).ToList();

            if (schema.properties == null)
                return;

            schema.properties.ForEach(p =>
            {
                // A schema key is tied to a CLR property by camel-casing the property name. A key
                // produced under a different naming rule finds no property and keeps its generated
                // metadata.
                var property = type.GetProperties()
                    .FirstOrDefault(x => p.Key == ToCamelCase(x.Name));

                if (property == null)
                    return;

                var descriptions = property
                    .GetCustomAttributes<SwaggerPropertyAttribute>()
                    .FirstOrDefault();

                if (descriptions != null)
                    p.Value.description = descriptions.Description;

                var defaults = property
                    .GetCustomAttributes<SwaggerDefaultAttribute>()
                    .FirstOrDefault();

                if (defaults != null)
                    p.Value.@default = defaults.Value;

                var enums = property
                    .GetCustomAttributes<SwaggerEnumAttribute>()
                    .FirstOrDefault();

                if (enums != null)
                    p.Value.@enum = enums.Values;

                var range = property
                    .GetCustomAttributes<SwaggerRangeAttribute>()
                    .FirstOrDefault();

                // Both bounds are always written, and an unset bound is the int default of 0.
                if (range != null)
                {
                    p.Value.maximum = range.Maximum;
                    p.Value.minimum = range.Minimum;
                }
            });
        }

        /// <summary>
        /// Wrapper types recurse on their argument: ApiResponse&lt;ApiApp&gt; gives "AppResponse"
        /// and ApiPagedResponse&lt;ApiReport&gt; gives "ReportList". A model without the "Api"
        /// prefix gets "$", so TemplateFile becomes "$TemplateFile" and
        /// ApiResponse&lt;TemplateFile&gt; becomes "$TemplateFileResponse". The document filter
        /// prunes both.
        /// </summary>
        public static string SchemaIdStrategy(System.Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Controllers.API.ApiHttpHelper.ApiResponse<>))
                return $"{SchemaIdStrategy(type.GenericTypeArguments[0])}Response";

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ApiPagedResponse<>))
                return $"{SchemaIdStrategy(type.GenericTypeArguments[0])}List";

            // Without this exception a Guid would get the private prefix and its definition would
            // be pruned.
            if (type == typeof(System.Guid))
                return type.FriendlyId();

            if (type.FriendlyId().StartsWith("Api"))
                return type.FriendlyId().Substring(3);

            return PrivateSchemaPrefix + type.FriendlyId();
        }

        /// <summary>
        /// Lowercases the leading run of capitals but leaves the last capital before a lowercase
        /// letter. Null, empty or lowercase-first input is returned unchanged.
        /// </summary>
        private static string ToCamelCase(string s)
        {
            if (string.IsNullOrEmpty(s) || !char.IsUpper(s[0]))
            {
                return s;
            }

            var chars = s.ToCharArray();

            // Trace "URLValue": U, R and L are lowered, then the loop stops at V because 'a'
            // follows it, giving "urlValue". "FileId" stops at i=1, giving "fileId", and "ID"
            // gives "id".
            for (var i = 0; i < chars.Length; i++)
            {
                if (i == 1 && !char.IsUpper(chars[i]))
                {
                    break;
                }

                var hasNext = (i + 1 < chars.Length);
                if (i > 0 && hasNext && !char.IsUpper(chars[i + 1]))
                {
                    break;
                }

                // The invariant culture keeps the result the same on every machine, whatever the
                // current culture's casing rules.
                chars[i] = char.ToLower(chars[i], System.Globalization.CultureInfo.InvariantCulture);
            }

            return new string(chars);
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class SwaggerSummaryAttribute : System.Attribute
    {
        public string Value { get; set; }

        public SwaggerSummaryAttribute(string summary)
        {
            this.Value = summary;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Method)]
    public class SwaggerDescriptionAttribute : System.Attribute
    {
        public string Value { get; set; }

        public SwaggerDescriptionAttribute(string description)
        {
            this.Value = description;
        }
    }

    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class SwaggerPropertyAttribute : System.Attribute
    {
        public string Description { get; set; }

        public SwaggerPropertyAttribute(string description)
        {
            this.Description = description;
        }
    }

    /// <summary>
    /// Matched by parameter name in the operation filter, and Value becomes that parameter's
    /// default. The attribute may be repeated for several parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerParameterAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }

        public SwaggerParameterAttribute(string name, string description, object value = null)
        {
            Name = name;
            Description = description;
            Value = value;
        }
    }

    /// <summary>
    /// Passing false can clear a required flag that Swashbuckle set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerParameterRequired : Attribute
    {
        public string Name { get; set; }
        public bool Value { get; set; }

        public SwaggerParameterRequired(string name, bool value = true)
        {
            Name = name;
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerParameterTypeAttribute : Attribute
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Format { get; set; }

        public SwaggerParameterTypeAttribute(string name, string type, string format = null)
        {
            Name = name;
            Type = type;
            Format = format;
        }
    }

    /// <summary>
    /// List CLR property names here, not JSON names, because the schema filter camel-cases each of
    /// them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SwaggerRequiredAttribute : Attribute
    {
        public string[] Values { get; set; }

        public SwaggerRequiredAttribute(params string[] values)
        {
            Values = values;
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SwaggerEnumAttribute : Attribute
    {
        public string[] Values { get; set; }

        public SwaggerEnumAttribute(params string[] values)
        {
            Values = values;
        }
    }

    /// <summary>
    /// There is no constructor, so both bounds are set as named arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SwaggerRangeAttribute : Attribute
    {
        public int Maximum { get; set; }
        public int Minimum { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SwaggerDefaultAttribute : Attribute
    {
        public object Value { get; set; }

        public SwaggerDefaultAttribute(object value)
        {
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseHeaderAttribute : Attribute
    {
        public int StatusCode { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public SwaggerResponseHeaderAttribute(int statusCode, string name, string description = null)
        {
            StatusCode = statusCode;
            Name = name;
            Description = description;
        }

        /// <summary>
        /// Lets callers pass an HttpStatusCode. It is converted to its numeric value, so
        /// HttpStatusCode.OK is matched as "200".
        /// </summary>
        public SwaggerResponseHeaderAttribute(System.Net.HttpStatusCode statusCode, string name, string description = null)
            : this((int)statusCode, name, description)
        {
        }
    }

    /// <summary>
    /// On a class, this attribute marks every action of that controller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SwaggerExperimentalAttribute : Attribute
    {
    }

    /// <summary>
    /// The document filter drops the whole route of an action marked with this attribute, for every
    /// HTTP method on that route.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerInternalAttribute : Attribute
    {
    }
}
