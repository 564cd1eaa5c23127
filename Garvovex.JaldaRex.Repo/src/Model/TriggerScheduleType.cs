/*
 * Kinds of trigger schedule, from OneShot at 0 through yearly, each by cardinal day or weekday.
 */
namespace Garvovex.JaldaRex.Repo.Model
{
    public enum TriggerScheduleType
    {
        OneShot,
        DailyCardinalDay,
        DailyWeekDay,
        Weekly,
        MonthlyCardinalDay,
        MonthlyWeekDay,
        YearlyCardinalDay,
        YearlyWeekDay
    }
}
