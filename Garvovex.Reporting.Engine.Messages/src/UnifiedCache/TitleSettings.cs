/*
 * Title entities add nothing beyond the base settings.
 */
namespace Garvovex.Reporting.Engine.Messages.UnifiedCache
{
    public sealed class TitleSettings : BaseSettings
    {
    }
}
