/*
 * Writes the display value of a template single value in place of its tag, after passing it
 * through Constants.HTMLEscapeCarrigeReturn.
 */
using JaldaRex.Reporting.Interfaces;
using JaldaRex.Reporting.ReportingApp.Html.BaseTags;
using JaldaRex.Reporting.ReportingApp.Html.Commons;

namespace JaldaRex.Reporting.ReportingApp.Html.Tags
{
    class HtmlSingleValue : HtmlTag, ITagTemplateEntity
    {
        protected ITemplateEntity GetTemplateEntity()
        {
            return this.HtmlTagEntity.TemplateEntity;
        }


        override protected void Produce()
        {
      IDataSingleValue tmpDataSingleValue = this.HtmlTagEntity.TemplateEntity.As<ITemplateSingleValue>().DataSingleValue;
            // Without a data single value nothing is written; otherwise DataSingleValue is read
            // again from the template for the write.
            if (tmpDataSingleValue == null)
            {//No data value, do nothing
                return;
            }

            WriteHtml(Constants.HTMLEscapeCarrigeReturn(this.HtmlTagEntity.TemplateEntity.As<ITemplateSingleValue>().DataSingleValue.DisplayValue));
        }

        override protected void PrepareOutput()
        {
            //Do nothing
        }

        public ITemplateEntity TemplateEntity
        {
            get { return GetTemplateEntity(); }
        }

    }
}
