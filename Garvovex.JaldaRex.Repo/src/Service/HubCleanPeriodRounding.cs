/*
 * Unit a hub clean period is rounded to, None at 0.
 */
namespace Garvovex.JaldaRex.Repo.Service
{
    public enum HubCleanPeriodRounding
    {
        None,
        Minute,
        Hour,
        Day,
        Month,
        Year
    }
}
