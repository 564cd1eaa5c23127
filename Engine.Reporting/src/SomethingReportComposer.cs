/*
 * Writes a report that already exists as bytes. The content tree's root is taken as a
 * SomethingReportNode, its raw bytes are copied to the output stream, and its report format
 * becomes the file extension in the returned metadata. The template and settings are not used.
 */
using System.IO;
using Garvovex.Printing;
using Garvovex.Printing.Producer;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Content;

namespace Engine.Reporting
{
    public class SomethingReportComposer : IComposer
    {
        public CompositionMeta Compose(Stream outputStream, Template template, ContentTree contentTree, OutputSettings settings)
        {
            var somethingReport = contentTree.Root as SomethingReportNode;

            // A new MemoryStream over the array starts at position zero, so CopyTo writes every
            // byte; the output stream itself is neither rewound nor disposed.
            using (var writer = new MemoryStream(somethingReport.RawBytes))
            {
                writer.CopyTo(outputStream);
            }

            return new CompositionMeta { FileExtension = somethingReport.ReportFormat, MediaType = ""};
        }
    }
}
