/*
 * Base for settings of nodes held inside another node. TemplateParentId is compared with the
 * TemplateId of DatasetNode and of TableNodeSettings to find the owner.
 */
namespace Garvovex.Reporting.Reports.Tree.Template
{
    public abstract class TemplateContainedNodeSettings : TemplateObjectNodeSettings
    {
        private string _templateParentId;

        public string TemplateParentId
        {
            get { return _templateParentId; }
            set { _templateParentId = value; }
        }
    }
}
