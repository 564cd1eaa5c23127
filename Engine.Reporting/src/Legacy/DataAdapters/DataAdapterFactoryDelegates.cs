/*
 * Declares how data adapters create one another: a document from content nodes and a composing
 * context, and objects or entities under a parent with their content nodes and template settings.
 */
namespace Engine.Reporting.Legacy.DataAdapters
{
    using System.Collections.Generic;
    using global::Engine.Reporting.Support;
    using JaldaRex.Reporting.Interfaces;
    using Garvovex.Reporting.Reports.Tree.Content;
    using Garvovex.Reporting.Reports.Tree.Template;

    // Autofac builds these from the registered types; the parameter names match the constructors'.

    internal delegate DataDoc DataDocFactory(IEnumerable<IContentNode> contentNodes, ComposingContext composingContext);

    internal delegate IDataObj DataObjFactory(IDataParent dataParent, IEnumerable<IContentNode> contentNodes, IEnumerable<TemplateNodeSettings> templateNodeSettingses);

    /// <summary>
    /// DataDoc.InitializeWith calls this once per object id, passing itself as parent and the
    /// distinct settings of that entity's nodes.
    /// </summary>
    internal delegate IDataEntity DataEntityFactory(IDataParent dataParent, IEnumerable<IContentNode> contentNodes, IEnumerable<TemplateNodeSettings> templateNodeSettingses);
}
