/*
 * Writes the display value of a single data value in place of a field tag. The value is not read
 * from the template here: ITagField exposes the template's DataObj, and the value only arrives
 * through Optimize, so Produce writes nothing until Optimize has been called.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;
using JaldaRex.Reporting.ReportingApp.Html.Commons;

namespace JaldaRex.Reporting.ReportingApp.Html.Tags
{
    class HtmlField : HtmlTag, ITagField, ITagTemplateEntity
    {
        private IDataSingleValue SingleValue = null;
        #region Methods

        override protected void Produce()
        {
            if (SingleValue == null)
            {//No data value, do nothing
                return;
            }

            // A null display value still writes an empty string, replacing the tag; otherwise the
            // text passes through Constants.HTMLEscapeCarrigeReturn before being written.
            string ToWrite = SingleValue.DisplayValue;
            if (ToWrite == null)
            {
                WriteHtml("");
                return;
            }

            WriteHtml(Constants.HTMLEscapeCarrigeReturn(ToWrite));
        }

        override protected void PrepareOutput()
        {
            //Do nothing
        }

        protected ITemplateEntity GetTemplateEntity()
        {
            return this.HtmlTagEntity.TemplateEntity;
        }

        protected IDataObj Get_DataObj()
        {
            return this.HtmlTagEntity.TemplateEntity.As<ITemplateDataObjEntity>().DataObj;
        }

        protected void Optimize(IDataSingleValue OptimizedSingleValue)
        {
            // Stores the value that Produce will write; passing null makes Produce write nothing.
            this.SingleValue = OptimizedSingleValue;
            return;
        }
        #endregion
        #region Properties

        public ITemplateEntity TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }
        #endregion

        #region ITagField Members
        IDataObj ITagField.DataObj
        {
            get { return Get_DataObj(); }
        }

        void ITagField.Optimize(IDataSingleValue OptimizedSingleValue)
        {
            Optimize(OptimizedSingleValue);
        }

        ITemplateEntity ITagField.TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }
        #endregion

        #region ITagTemplateEntity Members

        ITemplateEntity ITagTemplateEntity.TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }

        #endregion
    }
}
