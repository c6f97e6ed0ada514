/*
 * Lists the choices for a time span: a quick pick, fixed lengths, end-of-day points and a custom
 * span.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    public enum TimeRange
    {
        QuickPick,
        Minutes30,
        OneHour,
        FourHours,
        EightHours,
        EndOfDay,
        Hours24,
        EndOfNextDay,
        OneWeek,
        OneMonth,
        EndOfDayLocal,
        EndOfNextDayLocal,
        Custom
    }
}
