/*
 * Base settings that hold ObjectId, the object id that node requests send along.
 */
namespace Garvovex.Reporting.Reports.Tree.Template
{
    public abstract class TemplateObjectNodeSettings : TemplateNodeSettings
    {
        private string _objectId;

        public string ObjectId
        {
            get { return _objectId; }
            set { _objectId = value; }
        }
    }
}
