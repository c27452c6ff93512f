/*
 * Sync modes, numbered by declaration order from 0.
 */
namespace Models.Enums
{
    public enum SyncType
    {
        normal,
        resync,
        hardResync
    }
}
