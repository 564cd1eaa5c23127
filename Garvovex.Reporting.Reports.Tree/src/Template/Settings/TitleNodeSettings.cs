/*
 * Title node settings; it adds no members and carries only what TemplateObjectNodeSettings
 * provides.
 */
using Autofac;
using Autofac.Core;
using Garvovex.Reporting.Common;
using Garvovex.Reporting.Reports.Tree.Template.Settings;

namespace Garvovex.Reporting.Reports.Tree.Template.Settings
{
    public class TitleNodeSettings : TemplateObjectNodeSettings
    {
        public TitleNodeSettings()
            : base()
        {
        }
    }
}
