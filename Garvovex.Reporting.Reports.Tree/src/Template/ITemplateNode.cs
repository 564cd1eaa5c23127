/*
 * Declares the public template node contract: connection id, template id, property values, parent
 * link and settings. Two internal interfaces, hidden from callers outside the assembly, cover
 * settings caching and wiring settings to a root node, where every settings object under that root
 * can be gathered.
 */
using System;
using System.Collections.Generic;
using Garvovex.Printing;
using Garvovex.Printing.Trees;
using Garvovex.Printing.Trees.Content;
using Garvovex.Printing.Trees.Template;
using Garvovex.Reporting.Reports.Tree.Content;
using Garvovex.Reporting.Reports.Tree.Template.Settings;
using Garvovex.Reporting.Engine.Messages.Responses;


namespace Garvovex.Reporting.Reports.Tree.Template
{
    public interface ITemplateNode
    {
        Guid ConnectionId { get; set; }

        string TemplateId { get; }

        Dictionary<string, object> PropertyValues { get; }

        bool HasChildren { get; }

        ITemplateNode Parent { get; }

        TemplateNodeSettings Settings { get; }
    }

    internal interface ITemplateNodeInternals
    {
        bool IsSettingsCached();

        void ResetSettingsCache(TemplateNodeSettings settingsForUnliknedNode);
    }

    internal interface ITemplateNodeSettingsInternals
    {
        void SetRootNode(TemplateNode rootNode);

        TemplateNodeSettings[] GetAllSettingses();
    }
}
