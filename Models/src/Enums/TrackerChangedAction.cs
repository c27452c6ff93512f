/*
 * Change kinds for a tracker: added or updated.
 */
namespace Models.Enums
{
    public enum TrackerChangedAction
    {
        added,
        updated
    }
}
