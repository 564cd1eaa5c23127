/*
 * Describes an app as the public API returns it: a Guid id, a name, a description and NodaTime
 * Instant timestamps. Swagger descriptions cover every field except LastUpdate.
 */
using NodaTime;
using Garvovex.JaldaRex.WebEngine.Swagger;
using System;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiApp
    {
        [SwaggerProperty("The unique identifier of the app.")]
        public Guid Id { get; set; }

        [SwaggerProperty("The name of the JaldaRex app.")]
        public string Name { get; set; }

        [SwaggerProperty("The description of the app.")]
        public string Description { get; set; }

        [SwaggerProperty("The creation date in RFC 3339 format.")]
        public Instant Created { get; set; }
        
        public Instant LastUpdate { get; set; }
    }
}
