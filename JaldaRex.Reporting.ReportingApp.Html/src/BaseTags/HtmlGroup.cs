/*
 * Base for tags that contain other tags, such as table-row groups and datasets. The search in
 * HtmlFile fills Tags with the children found inside the group, and the ITagGroup post-prepare and
 * finalize calls are forwarded to the abstract methods each subclass implements.
 */
using JaldaRex.Reporting.Support;
using JaldaRex.Reporting.Interfaces;
namespace JaldaRex.Reporting.ReportingApp.Html.BaseTags
{
    abstract class HtmlGroup : HtmlTag, ITagGroup
    {
        private JaldaRex.Reporting.Interfaces.TagList _Tags;
        public JaldaRex.Reporting.Interfaces.TagList TagListTags { get; private set; }

        public HtmlGroup()
        {
            _Tags = new JaldaRex.Reporting.Support.TagList();
        }

        public JaldaRex.Reporting.Interfaces.TagList Tags
        {
            get { return _Tags; }
        }
        public HtmlTagEntity HtmlTagEntityEnd { get; set; }

        public string TextHtml { get; set; }

        JaldaRex.Reporting.Interfaces.TagList ITagGroup.Tags
        {
            get { return _Tags; }
        }

        void ITagGroup.PostPrepareOutput()
        {
            this.PostPrepareOutput();
        }

        void ITagGroup.FinalizeOutput()
        {
            this.FinalizeOutput();
        }

        protected abstract void PostPrepareOutput();
        protected abstract void FinalizeOutput();
    }
}
