/*
 * Bundles everything needed to produce one artifact: template, content tree, output settings,
 * variable values and cycle values. It also carries the dynamically resolved file names, which
 * ArtifactGenerationResponse copies into its result so the names carry through generation.
 */
namespace Garvovex.JaldaRex.Common.Scheduler
{
    using Garvovex.Printing;
    using Garvovex.Printing.Filters;
    using Garvovex.Printing.Producer;
    using Garvovex.Printing.Trees;
    using Garvovex.Printing.Trees.Template;
    using System;
    using System.Collections.Generic;

    public class ArtifactGenerationRequest : BaseContentNodeRequest, IReportProductionRequest, IContentNodeRequest, IContentRequest
    {
        /// <summary>
        /// Unlike ArtifactFailureRequest, this request requires an execution id; the base request
        /// gets an empty Guid and an empty string as its first two arguments.
        /// </summary>
        public ArtifactGenerationRequest(Guid executionId)
            : base(Guid.Empty, string.Empty, executionId)
        {
        }

        public Template Template { get; set; }

        public ContentTree ContentTree { get; set; }

        public OutputSettings OutputSettings { get; set; }

        public List<VariableBag> VariableValues { get; set; }

        public List<CycleValueBag> CycleValues { get; set; }

        public string DynamicNamingResolvedFileName { get; set; }

        public string DynamicNamingResolvedZipFileName { get; set; }

        public string DynamicNamingResolvedCycledFileName { get; set; }
    }
}
