/*
 * Message that carries what is needed to produce one report: template, content tree, output
 * settings, connection strings keyed by Guid, reload timestamps, cycle properties and variable
 * values. ReportGenerationPlanNode fills it. EmptyStrategy is not declared here, so it comes from
 * the base class or an interface; DefaultEmptyContentText is stored beside it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.JaldaRex.Common.Scheduler
{
    public class ReportGenerationRequest : BaseContentNodeRequest, IReportRequest, IReportProductionRequest
    {
        public Template Template { get; set; }
        public ContentTree ContentTree { get; set; }
        public OutputSettings OutputSettings { get; set; }
        public Dictionary<Guid, string> ConnectionStrings { get; set; }
        public Dictionary<Guid, DateTime?> DocumentReloadTimestamps { get; set; }

        public List<RootCycleProperties> RootCycleproperties { get; set; }

        public List<VariableBag> VariableValues { get; set; }

        public string DefaultEmptyContentText { get; set; }

        /// <summary>
        /// ReportGenerationPlanNode passes its plan id as executionId.
        /// </summary>
        public ReportGenerationRequest(Guid executionId, ContentNodeEmptyStrategy emptyStrategy, string defaultEmptyContentText)
            : base(Guid.Empty, string.Empty, executionId)
        {
            EmptyStrategy = emptyStrategy;
            DefaultEmptyContentText = defaultEmptyContentText;
        }
    }
}
