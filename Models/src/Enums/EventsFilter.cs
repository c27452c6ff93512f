/*
 * Filters for selecting events by their stage, from open through outcome and payment.
 */
namespace Models.Enums
{
    public enum EventsFilter
    {
        All,
        History,
        ClosedNotStarted,
        StartedNotEnded,
        EndedNotEventOutcomeSet,
        EventOutcomeSet,
        Payable,
        Cancelled,
        LiveNow,
        Upcoming
    }
}
