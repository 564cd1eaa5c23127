/*
 * Typed template node whose Settings property returns a concrete settings type, with checks that
 * compare its settings against a settings object or against another node's settings of any
 * settings type.
 */
namespace Garvovex.Reporting.Reports.Tree.Template
{
    public interface ITemplateNode<out TOfficeTemplateNodeSettings>
        : ITemplateNode
        where TOfficeTemplateNodeSettings : TemplateNodeSettings, new()
    {
        new TOfficeTemplateNodeSettings Settings { get; }

        bool HasSameSettingsOf<TOtherTemplateNodeSettings>(TOtherTemplateNodeSettings settings)
            where TOtherTemplateNodeSettings : TemplateNodeSettings;

        bool HasSameSettingsOf<TOtherTemplateNodeSettings>(ITemplateNode<TOtherTemplateNodeSettings> node)
            where TOtherTemplateNodeSettings : TemplateNodeSettings, new();
    }
}
