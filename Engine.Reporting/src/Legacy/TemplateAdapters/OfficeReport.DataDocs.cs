using JaldaRex.Reporting.Interfaces;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    internal partial class OfficeReport : ITemplateDataDocList
    {
        /// <summary>
        /// The report's data documents hold content already resolved in the content tree, so there
        /// is nothing to open or close around a production pass.
        /// </summary>
        ITemplateDataDocList ITemplate.GetDataDocs() => this;

        void ITemplateDataDocList.BeginProduce()
        {
        }

        void ITemplateDataDocList.EndProduce()
        {
        }
    }
}
