/*
 * Exposes an entity's node settings typed as a subtype; being covariant, it converts to the base
 * settings type.
 */
using JaldaRex.Reporting.Interfaces;
using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    internal interface ITemplateEntity<out TTemplateNodeSettings> : ITemplateEntityEx
        where TTemplateNodeSettings : TemplateNodeSettings
    {
        TTemplateNodeSettings TemplateNodeSettings { get; }
    }
}
