using System;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Newtonsoft.Json;

namespace Garvovex.Printing.Trees
{
    /// <summary>
    /// Placeholder in a content tree for the template node Target, whose content is still to be
    /// made.
    /// </summary>
    public partial class TemplateNodeRef : ContentNode
    {
        [JsonConstructor]
        public TemplateNodeRef(TemplateNode target)
            : base(null)
        {
            Target = target ?? throw new ArgumentNullException(nameof(target));
        }

        public TemplateNode Target { get; }
    }
}
