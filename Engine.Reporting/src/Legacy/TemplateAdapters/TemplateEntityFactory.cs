/*
 * Builds a template entity from the report, the node's settings and the settings of its contained
 * nodes.
 */
using System.Collections.Generic;
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    internal delegate ITemplateEntity TemplateEntityFactory(OfficeReport officeReport, TemplateNodeSettings templateNodeSettings,
        IEnumerable<TemplateContainedNodeSettings> childNodeSettingses);
}
