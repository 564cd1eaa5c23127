// Stands in for Swashbuckle.Core's Swashbuckle.Application: EnableSwagger's configuration and the
// handler that serves the Swagger 2.0 document at swagger/docs/{apiVersion}, built from Web API's
// IApiExplorer. The bundled Swagger UI assets are not part of this replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using Swashbuckle.Swagger;
using Swashbuckle.Swagger.Annotations;

namespace Swashbuckle.Application
{
    public static class HttpConfigurationExtensions
    {
        public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure = null)
        {
            var config = new SwaggerDocsConfig();
            configure?.Invoke(config);
            httpConfig.Routes.MapHttpRoute("swagger_docs" + config.GetHashCode(), "swagger/docs/{apiVersion}", null, null,
                new SwaggerDocsHandler(httpConfig, config));
            return new SwaggerEnabledConfiguration();
        }
    }

    public class SwaggerEnabledConfiguration
    {
        /// <summary>The UI assets are not bundled; the document stays at swagger/docs/{apiVersion}.</summary>
        public void EnableSwaggerUi(Action<object> configure = null)
        {
        }
    }

    public class SwaggerDocsConfig
    {
        internal string Version = "v1";
        internal string Title = "API";
        internal readonly List<Func<IDocumentFilter>> DocumentFilters = new List<Func<IDocumentFilter>>();
        internal readonly List<Func<IOperationFilter>> OperationFilters = new List<Func<IOperationFilter>>();
        internal readonly List<Func<ISchemaFilter>> SchemaFilters = new List<Func<ISchemaFilter>>();
        internal Func<Type, string> SchemaIdSelector = t => t.FriendlyId();
        internal IList<string> SchemeList;
        internal bool EnumsAsStrings;
        internal bool Pretty;
        internal readonly Dictionary<Type, Func<Schema>> CustomMappings = new Dictionary<Type, Func<Schema>>();

        public void SingleApiVersion(string version, string title) { Version = version; Title = title; }
        public void DocumentFilter<T>() where T : IDocumentFilter, new() => DocumentFilters.Add(() => new T());
        public void OperationFilter<T>() where T : IOperationFilter, new() => OperationFilters.Add(() => new T());
        public void SchemaFilter<T>() where T : ISchemaFilter, new() => SchemaFilters.Add(() => new T());
        public void SchemaId(Func<Type, string> schemaIdStrategy) => SchemaIdSelector = schemaIdStrategy;
        public void Schemes(IEnumerable<string> schemes) => SchemeList = schemes.ToList();
        /// <summary>
        /// The camelCase argument is ignored, so enum names always keep their declared casing;
        /// Swashbuckle camel-cases them when it is true.
        /// </summary>
        public void DescribeAllEnumsAsStrings(bool camelCase = false) => EnumsAsStrings = true;
        public void PrettyPrint() => Pretty = true;
        public void MapType<T>(Func<Schema> factory) => CustomMappings[typeof(T)] = factory;
    }

    internal class SwaggerDocsHandler : HttpMessageHandler
    {
        private readonly HttpConfiguration _httpConfig;
        private readonly SwaggerDocsConfig _config;

        public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig config)
        {
            _httpConfig = httpConfig;
            _config = config;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var version = request.GetRouteData().Values["apiVersion"] as string;
            if (version != _config.Version)
                return Task.FromResult(request.CreateResponse(HttpStatusCode.NotFound));

            var document = Build(request);
            var json = JsonConvert.SerializeObject(document, _config.Pretty ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }

        private SwaggerDocument Build(HttpRequestMessage request)
        {
            var explorer = _httpConfig.Services.GetApiExplorer();
            var jsonSettings = _httpConfig.Formatters.JsonFormatter.SerializerSettings;
            var registry = new SchemaRegistry(jsonSettings, _config.CustomMappings,
                _config.SchemaFilters.Select(f => f()).ToList(), _config.SchemaIdSelector, _config.EnumsAsStrings);
            var operationFilters = _config.OperationFilters.Select(f => f()).ToList();

            var paths = new Dictionary<string, PathItem>();
            foreach (var group in explorer.ApiDescriptions.GroupBy(d => "/" + d.RelativePath.Split('?')[0].Trim('/')))
            {
                var item = new PathItem();
                foreach (var description in group)
                {
                    var operation = CreateOperation(description, registry);
                    foreach (var filter in operationFilters)
                        filter.Apply(operation, registry, description);
                    switch (description.HttpMethod.Method.ToUpperInvariant())
                    {
                        case "GET": item.get = operation; break;
                        case "PUT": item.put = operation; break;
                        case "POST": item.post = operation; break;
                        case "DELETE": item.delete = operation; break;
                        case "OPTIONS": item.options = operation; break;
                        case "HEAD": item.head = operation; break;
                        case "PATCH": item.patch = operation; break;
                    }
                }
                paths[group.Key] = item;
            }

            var document = new SwaggerDocument
            {
                info = new Info { version = _config.Version, title = _config.Title },
                host = request.RequestUri.Authority,
                basePath = "/",
                schemes = _config.SchemeList ?? new[] { request.RequestUri.Scheme },
                paths = paths,
                definitions = registry.Definitions
            };
            foreach (var filter in _config.DocumentFilters.Select(f => f()))
                filter.Apply(document, registry, explorer);
            return document;
        }

        private static Operation CreateOperation(ApiDescription description, SchemaRegistry registry)
        {
            var action = description.ActionDescriptor;
            var attribute = action.GetCustomAttributes<SwaggerOperationAttribute>().FirstOrDefault();
            var operation = new Operation
            {
                tags = attribute?.Tags ?? new[] { action.ControllerDescriptor.ControllerName },
                operationId = attribute?.OperationId ?? action.ControllerDescriptor.ControllerName + "_" + action.ActionName,
                description = description.Documentation,
                consumes = description.SupportedRequestBodyFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
                produces = description.SupportedResponseFormatters.SelectMany(f => f.SupportedMediaTypes).Select(m => m.MediaType).Distinct().ToList(),
                parameters = new List<Parameter>(),
                responses = new Dictionary<string, Response>()
            };

            var routeTemplate = description.RelativePath;
            foreach (var parameter in description.ParameterDescriptions.Where(p => p.ParameterDescriptor != null))
            {
                var type = parameter.ParameterDescriptor.ParameterType;
                var inPath = routeTemplate.Contains("{" + parameter.Name + "}") || routeTemplate.Contains("{" + parameter.Name + ":");
                var p = new Parameter
                {
                    name = parameter.Name,
                    description = parameter.Documentation,
                    required = inPath || !parameter.ParameterDescriptor.IsOptional
                };
                if (parameter.Source == ApiParameterSource.FromBody)
                {
                    p.@in = "body";
                    p.schema = registry.GetOrRegister(type);
                }
                else
                {
                    p.@in = inPath ? "path" : "query";
                    var schema = registry.GetOrRegister(type);
                    // Only type and format are copied from the type's schema, so a query or path
                    // parameter loses the enum values or array item schema that Swashbuckle
                    // carries over onto the parameter.
                    p.type = schema.type ?? "string";
                    p.format = schema.format;
                }
                operation.parameters.Add(p);
            }

            var responseAttributes = action.ControllerDescriptor.GetCustomAttributes<SwaggerResponseAttribute>()
                .Concat(action.GetCustomAttributes<SwaggerResponseAttribute>()).ToList();
            var removeDefaults = action.GetCustomAttributes<SwaggerResponseRemoveDefaultsAttribute>().Any()
                                 || action.ControllerDescriptor.GetCustomAttributes<SwaggerResponseRemoveDefaultsAttribute>().Any();
            if (!removeDefaults)
            {
                var responseType = description.ResponseDescription.ResponseType ?? description.ResponseDescription.DeclaredType;
                operation.responses["200"] = new Response
                {
                    description = "OK",
                    schema = responseType == null || responseType == typeof(void) ? null : registry.GetOrRegister(responseType)
                };
            }
            foreach (var response in responseAttributes)
            {
                operation.responses[response.StatusCode.ToString()] = new Response
                {
                    description = response.Description ?? ((HttpStatusCode)response.StatusCode).ToString(),
                    schema = response.Type == null ? null : registry.GetOrRegister(response.Type)
                };
            }
            return operation;
        }
    }
}
