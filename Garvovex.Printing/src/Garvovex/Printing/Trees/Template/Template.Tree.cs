namespace Garvovex.Printing.Trees.Template
{
    public partial class Template
    {
        /// <summary>
        /// Leaves Tree null until it is set.
        /// </summary>
        public Template()
        {
        }

        public Template(TemplateTree tree)
        {
            Tree = tree;
        }
    }
}
