/*
 * Whether a daily trigger fires once or periodically, Once at 0.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum TriggerDailyFrequencyType
    {
        Once,
        Periodic
    }
}
