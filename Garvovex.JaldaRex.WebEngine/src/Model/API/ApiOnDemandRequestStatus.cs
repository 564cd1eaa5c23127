/*
 * Describes an on-demand request's status as the API exposes it. Its string fields have allowed
 * values that Swagger enum attributes document rather than C# enums enforce.
 */
using System;
using Garvovex.JaldaRex.WebEngine.Swagger;

namespace Garvovex.JaldaRex.WebEngine.Model.API
{
    public class ApiOnDemandRequestStatus
    {
        public Guid Id { get; set; }

        [SwaggerEnum("queued", "running", "completed", "failed", "aborted", "warning")]
        public string Status { get; set; }

        /// <summary>
        /// Created is a NodaTime Instant, a point on the UTC timeline with no time zone attached.
        /// </summary>
        public NodaTime.Instant Created { get; set; }

        [SwaggerProperty("The request type. The \"task\" type is currently not supported.")]
        [SwaggerEnum("report", "task")]
        public string RequestType { get; set; }

        [SwaggerEnum("Excel", "Html", "PowerPoint", "GarvovexEntity", "Word", "PixelPerfect")]
        public string ReportType { get; set; }

        [SwaggerEnum("pdf", "doc", "ppt", "xls", "docx", "pptx", "xslx", "docm", "pptm", "xslm", "csv", "skv", "jpeg", "png", "tiff", "bmp")]
        public string OutputFormat { get; set; }

        public string Title { get; set; }
    }
}
