/*
 * Shapes a report as the API returns it: identity, timestamps, title, description, type and output
 * formats. Swagger attributes document each field and the allowed type values.
 */
using System;
using System.Collections.Generic;
using Garvovex.JaldaRex.WebEngine.Swagger;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiReport
    {
        [SwaggerProperty("The unique identifier of the report.")]
        public Guid Id { get; set; }

        [SwaggerProperty("The creation date in RFC 3339 format.")]
        public NodaTime.Instant Created { get; set; }

        [SwaggerProperty("The date of the last update in RFC 3339 format based on the UTC time standard.")]
        public NodaTime.Instant LastUpdate { get; set; }

        [SwaggerProperty("The name of the report.")]
        public string Title { get; set; }

        [SwaggerProperty("The description of the report.")]
        public string Description { get; set; }

        /// <summary>
        /// Type is a free string, so the listed values only document the API and nothing here
        /// rejects other values.
        /// </summary>
        [SwaggerEnum("Excel", "Html", "PowerPoint", "GarvovexEntity", "Word", "PixelPerfect"), SwaggerProperty("The type of the report.")]
        public string Type { get; set; }

        /// <summary>
        /// OutputFormats has no initializer and no Swagger description, so it stays null unless a
        /// caller assigns a list.
        /// </summary>
        public List<string> OutputFormats { get; set; }

        /// <summary>
        /// Empty or null for every report type other than "GarvovexEntity".
        /// </summary>
        [SwaggerProperty("The Garvovex entity ID. Specified only if the report type is \"GarvovexEntity\".")]
        public string EntityId { get; set; }
    }
}
