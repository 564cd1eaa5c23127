namespace Garvovex.Printing.Trees.Template
{
    /// <summary>
    /// A report template: the source document and its template tree.
    /// </summary>
    public partial class Template
    {
        public byte[] TemplateSourceBinary { get; set; }
        public TemplateTree Tree { get; set; }
    }
}
