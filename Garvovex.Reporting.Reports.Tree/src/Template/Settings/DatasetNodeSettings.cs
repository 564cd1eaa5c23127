/*
 * Dataset node settings, adding no members beyond the object settings.
 */
namespace Garvovex.Reporting.Reports.Tree.Template.Settings
{
    public class DatasetNodeSettings : TemplateObjectNodeSettings
    {
        public DatasetNodeSettings()
            : base()
        {
        }
    }
}
