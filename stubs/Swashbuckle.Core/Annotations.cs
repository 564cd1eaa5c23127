// Stands in for Swashbuckle.Core's Swashbuckle.Swagger.Annotations: the operation and response
// attributes read by the document generator.
using System;
using System.Net;

namespace Swashbuckle.Swagger.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SwaggerOperationAttribute : Attribute
    {
        public SwaggerOperationAttribute(string operationId = null)
        {
            OperationId = operationId;
        }

        public string OperationId { get; set; }
        public string[] Tags { get; set; }
        /// <summary>
        /// Schemes, Produces and Consumes are set here but this stub's document builder reads only
        /// OperationId and Tags; Swashbuckle applies all five to the operation.
        /// </summary>
        public string[] Schemes { get; set; }
        public string[] Produces { get; set; }
        public string[] Consumes { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class SwaggerResponseAttribute : Attribute
    {
        public SwaggerResponseAttribute(int statusCode)
        {
            StatusCode = statusCode;
        }

        public SwaggerResponseAttribute(int statusCode, string description = null, Type type = null)
            : this(statusCode)
        {
            Description = description;
            Type = type;
        }

        public SwaggerResponseAttribute(HttpStatusCode statusCode)
            : this((int)statusCode)
        {
        }

        public SwaggerResponseAttribute(HttpStatusCode statusCode, string description = null, Type type = null)
            : this((int)statusCode, description, type)
        {
        }

        public int StatusCode { get; private set; }
        public string Description { get; set; }
        public Type Type { get; set; }
    }

    /// <summary>Leaves out the default 200 response that the generator would otherwise add.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class SwaggerResponseRemoveDefaultsAttribute : Attribute
    {
    }
}
