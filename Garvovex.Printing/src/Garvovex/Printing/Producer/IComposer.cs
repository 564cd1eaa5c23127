using System.IO;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Template;

namespace Garvovex.Printing.Producer
{
    /// <summary>
    /// Writes the report file for a template and its resolved content tree to the output stream.
    /// </summary>
    public interface IComposer
    {
        CompositionMeta Compose(Stream outputStream, Template template, ContentTree contentTree, OutputSettings settings);
    }
}
