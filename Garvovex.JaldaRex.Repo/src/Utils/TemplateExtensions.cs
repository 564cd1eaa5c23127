/*
 * Adds an extension that builds a new Template around a given tree and copies TemplateSourceBinary
 * over from the existing template, which it only reads.
 */
using Garvovex.Printing.Trees.Template;

namespace Garvovex.JaldaRex.Repo.Utils
{
    public static class TemplateExtensions
    {
        public static Garvovex.Printing.Trees.Template.Template CopyAndReplaceTree(this Garvovex.Printing.Trees.Template.Template @this, Garvovex.Printing.Trees.TemplateTree tree)
        {
            var result = new Garvovex.Printing.Trees.Template.Template(tree)
            {
                TemplateSourceBinary = @this.TemplateSourceBinary
            };

            return result;
        }
    }
}
