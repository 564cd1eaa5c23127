/*
 * Drives two scheduler plan nodes by handing them responses directly and checking what they
 * produce. The cycled artifact node gathers outputs into a zip for its publishing successor. The
 * filter verification node chooses its next nodes from a materialization reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.Printing;
using Garvovex.Printing.Filters;
using Garvovex.Reporting.Engine.Messages.Responses;
using Garvovex.Utils;
using Xunit;

namespace Garvovex.JaldaRex.Common.Tests
{
    public class PlanNodeTests
    {
        [Fact]
        public void Cycled_outputs_of_the_same_name_are_numbered_in_the_zip_also_when_the_name_has_braces()
        {
            // HasCycle makes the node gather every response's file for the successor rather than
            // handle each one alone.
            var node = new ArtifactGenerationPlanNode(Guid.NewGuid(), Guid.NewGuid()) { HasCycle = true };
            var destination = new DestinationPublishingPlanNode(node.PlanId, node.ExecutionId);
            node.AddSuccessor(destination);

            // Three outputs with the same resolved name, which contains braces.
            for (var i = 0; i < 3; i++)
                node.ApplyResponse(new ArtifactGenerationResponse(new ArtifactGenerationRequest(Guid.Empty) { DynamicNamingResolvedCycledFileName = "Sales {EU}.pdf" }) { FileContent = new byte[] { 1 } });

            var names = new List<string>();
            // Used only to list the entry names; the callback returns each name unchanged.
            ZipUtils.RenameZipEntries(new MemoryStream(destination.FileContent), name => { names.Add(name); return name; });
            // The first entry keeps its name; later ones get __(n) before the extension, starting
            // at 2.
            Assert.Equal(new[] { "Sales {EU}.pdf", "Sales {EU}__(2).pdf", "Sales {EU}__(3).pdf" }, names);
        }

        [Fact]
        public void Report_filter_verification_starts_generation_on_an_empty_reply_only_when_no_connection_is_awaited()
        {
            VerifyReportFiltersPlanNode Verify(FilterSequence filters, out ReportGenerationPlanNode generation)
            {
                // The node knows two connections, A and B, with their names.
                var node = new VerifyReportFiltersPlanNode(Guid.NewGuid(), null, new Dictionary<Guid, string> { { A, "a" }, { B, "b" } }) { Filters = filters };
                generation = new ReportGenerationPlanNode(node.PlanId, null, ContentNodeEmptyStrategy.Keep);
                node.AddSuccessor(generation);
                // A failure successor sits next to the generation one, so Next shows which of the
                // two is chosen.
                node.AddSuccessor(new ReportFailurePlanNode(node.PlanId, null));
                return node;
            }
            List<PlanNode> Next(VerifyReportFiltersPlanNode node) =>
                ((ExecuteNextStep)node.ApplyResponse(new FilterMaterializationResponse(node.GenerateRequests().First()) { FilterSequenceMaterialized = new FilterSequence((string)null) })).NodesToExecute;

            var unfiltered = Verify(new FilterSequence((string)null), out var unfilteredGeneration);
            // With no filters, one empty reply is enough to start generation.
            Assert.Equal(new PlanNode[] { unfilteredGeneration }, Next(unfiltered));

            var field = new Func<Guid, FilterField>(conn => new FilterField("Region", conn, false, new[] { new FilterFieldValue("EU", FilterFieldValueType.Text) }));
            // Filter fields on both connections: after one reply the other connection is still
            // awaited, so generation must not start.
            var twoConnections = Verify(new FilterSequence(new[] { new Filter(new[] { field(A), field(B) }) }, null), out var generation);
            Assert.DoesNotContain(generation, Next(twoConnections));
        }

        /// <summary>
        /// New ids on every run, shared by the local functions above.
        /// </summary>
        private static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid();
    }
}
