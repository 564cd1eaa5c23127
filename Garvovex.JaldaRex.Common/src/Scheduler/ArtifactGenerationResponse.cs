/*
 * Returns the outcome of producing an artifact: composition metadata and file bytes on success, or
 * an error message on failure. The public constructor copies the three resolved file names from
 * either an ArtifactGenerationRequest or an ArtifactFailureRequest. From a failure request it also
 * copies the exception message, which is what lets IsCorrectGeneration tell the two cases apart.
 */
namespace Garvovex.JaldaRex.Common.Scheduler
{
    using Garvovex.Printing;
    using Garvovex.Printing.Producer;
    using Newtonsoft.Json;

    public class ArtifactGenerationResponse : BaseContentNodeResponse, IReportProductionResponse, IContentNodeResponse, IContentResponse
    {
        public CompositionMeta CompositionResult { get; set; }

        public byte[] FileContent { get; set; }

        public string GenerationException { get; set; }

        public string DynamicNamingResolvedFileName { get; set; }

        public string DynamicNamingResolvedZipFileName { get; set; }

        public string DynamicNamingResolvedCycledFileName { get; set; }

        /// <summary>
        /// Json.NET uses this constructor when deserializing; it skips the request copying, so
        /// every property comes only from the JSON.
        /// </summary>
        [JsonConstructor]
        protected ArtifactGenerationResponse()
        {
        }

        public ArtifactGenerationResponse(IContentNodeRequest request)
            : base(request)
        {
            // Any other request type leaves the names and GenerationException null, and a null
            // GenerationException counts as a correct generation.
            if (request is ArtifactGenerationRequest)
            {
                DynamicNamingResolvedFileName = (request as ArtifactGenerationRequest).DynamicNamingResolvedFileName;
                DynamicNamingResolvedZipFileName = (request as ArtifactGenerationRequest).DynamicNamingResolvedZipFileName;
                DynamicNamingResolvedCycledFileName = (request as ArtifactGenerationRequest).DynamicNamingResolvedCycledFileName;
            }
            else
            {
                if (request is ArtifactFailureRequest)
                {
                    // Only the message text is kept, so the stack trace and inner exceptions are
                    // not carried in the response.
                    GenerationException = (request as ArtifactFailureRequest).GenerationException.Message;

                    DynamicNamingResolvedFileName = (request as ArtifactFailureRequest).DynamicNamingResolvedFileName;
                    DynamicNamingResolvedZipFileName = (request as ArtifactFailureRequest).DynamicNamingResolvedZipFileName;
                    DynamicNamingResolvedCycledFileName = (request as ArtifactFailureRequest).DynamicNamingResolvedCycledFileName;
                }
            }
        }

        /// <summary>
        /// Success depends only on there being no error message; FileContent and CompositionResult
        /// are not inspected.
        /// </summary>
        public bool IsCorrectGeneration()
        {
            return GenerationException == null;
        }
    }
}
