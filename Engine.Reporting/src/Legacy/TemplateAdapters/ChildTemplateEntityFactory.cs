using Garvovex.Reporting.Reports.Tree.Template;

namespace Engine.Reporting.Legacy.TemplateAdapters
{
    /// <summary>
    /// Builds the template entity of a contained node under its parent entity; Autofac resolves it
    /// keyed by the settings type, the parameter names match the entities' general constructors.
    /// </summary>
    internal delegate ITemplateEntity<TTemplateNodeSettings> ChildTemplateEntityFactory<in TParent, TTemplateNodeSettings>(TParent parentTemplateEntity, TemplateNodeSettings templateNodeSettings)
        where TParent : ITemplateEntityEx
        where TTemplateNodeSettings : TemplateNodeSettings;
}
