using System;
using System.Collections.Generic;
using System.IO;
using Garvovex.JaldaRex.Common.Scheduler;
using Garvovex.Utils;
using Xunit;

namespace Garvovex.JaldaRex.Common.Tests
{
    public class PlanNodeTests
    {
        [Fact]
        public void Cycled_outputs_of_the_same_name_are_numbered_in_the_zip_also_when_the_name_has_braces()
        {
            var node = new ArtifactGenerationPlanNode(Guid.NewGuid(), Guid.NewGuid()) { HasCycle = true };
            var destination = new DestinationPublishingPlanNode(node.PlanId, node.ExecutionId);
            node.AddSuccessor(destination);

            // Three cycled outputs share one name. The first keeps it and the later ones get __(n)
            // before the extension, counting from 2, with braces left intact.
            for (var i = 0; i < 3; i++)
                node.ApplyResponse(new ArtifactGenerationResponse(new ArtifactGenerationRequest(Guid.Empty) { DynamicNamingResolvedCycledFileName = "Sales {EU}.pdf" }) { FileContent = new byte[] { 1 } });

            var names = new List<string>();
            // The callback returns each name unchanged and only records the entry order.
            ZipUtils.RenameZipEntries(new MemoryStream(destination.FileContent), name => { names.Add(name); return name; });
            Assert.Equal(new[] { "Sales {EU}.pdf", "Sales {EU}__(2).pdf", "Sales {EU}__(3).pdf" }, names);
        }
    }
}
